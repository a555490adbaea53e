// The host that plays Unity's part for the built game: the battle arenas and the prefabs that
// Resources.Load asks for.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public static partial class host
{
    /// <summary>
    /// Walls and bushes are put on this layer, and the aim mark's two layer masks are built from
    /// it, so changing it moves both together.
    /// </summary>
    const int wall_layer = 8;

    /// <summary>
    /// Six spawn points, three at each end of the field (z near +14 and near -14), mirrored through
    /// the origin; build_arena turns them in order into born_pos_0 to born_pos_5.
    /// </summary>
    static readonly Vector3[] born = { new Vector3(-4, 0, 14), new Vector3(0, 0, 15), new Vector3(4, 0, 14),
        new Vector3(-4, 0, -14), new Vector3(0, 0, -15), new Vector3(4, 0, -14) };
    /// <summary>
    /// Wall spots; block turns each into a solid sphere of radius 0.5 that carries a navmesh tag.
    /// </summary>
    static readonly Vector3[] walls = { new Vector3(-3, 0, -6), new Vector3(-2, 0, -6), new Vector3(2, 0, 6), new Vector3(3, 0, 6),
        new Vector3(-7, 0, 1), new Vector3(7, 0, -1), new Vector3(-1, 0, 10), new Vector3(1, 0, -10) };
    /// <summary>
    /// Bush spots; like walls but with trigger colliders and no navmesh tag.
    /// </summary>
    static readonly Vector3[] bushes = { new Vector3(-6, 0, -10), new Vector3(6, 0, 10), new Vector3(-8, 0, 5), new Vector3(8, 0, -5) };
    /// <summary>
    /// Power box spots, used only when build_arena gets mode 2; box i gets id i + 1.
    /// </summary>
    static readonly Vector3[] boxes = { new Vector3(-5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5), new Vector3(5, 0, -5),
        new Vector3(0, 0, 8), new Vector3(0, 0, -8) };

    /// <summary>
    /// Adds a Renderer on a new child named name; concrete picks a non-abstract type that derives
    /// from Renderer, because AddComponent is called with a Type here.
    /// </summary>
    static Renderer renderer(GameObject parent, string name)
    {
        return (Renderer)child(parent, name).AddComponent(concrete(typeof(Renderer)));
    }

    // Colliders sit at the height bullets fly (0.8), except on the bullets themselves.
    static SphereCollider sphere(GameObject g, float radius, bool trigger, float y = 0.8f)
    {
        SphereCollider c = g.AddComponent<SphereCollider>();
        c.radius = radius;
        c.center = new Vector3(0, y, 0);
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Builds one battle scene in an order that matters: everything the scene_manager points at
    /// (field, blocks, defends, UI, in_game_con) exists before the manager is made at the end.
    /// register_all passes mode 0 for gem, 1 for star, 2 for fire and 3 for defend scenes, and only
    /// modes 2 and 3 add parts of their own.
    /// </summary>
    static void build_arena(int mode)
    {
        GameObject field = new GameObject("battle_field");
        renderer(field, "ground");
        GameObject edge = new GameObject("ground_edge");
        // The border is a ring of trigger spheres tagged outside: i runs from -11 to 11, which is
        // 23 turns of 4, so 92 spheres. The sides sit at x = ±12 every 2 units of z from -22 to
        // 22, and the ends sit at z = ±22 every unit of x from -11 to 11; for i = -11 that gives
        // (12, 0, -22), (-12, 0, -22), (-11, 0, 22) and (-11, 0, -22).
        for (int i = -11; i <= 11; i++)
        {
            foreach (Vector3 p in new[] { new Vector3(12, 0, i * 2), new Vector3(-12, 0, i * 2), new Vector3(i, 0, 22), new Vector3(i, 0, -22) })
            {
                GameObject g = child(edge, "outside", p);
                g.tag = "outside";
                sphere(g, 1f, true);
            }
        }

        // All walls and bushes are children of one blocks object, which carries the block_con.
        GameObject blocks = new GameObject("blocks");
        blocks.AddComponent<block_con>().do_cache = true;
        for (int i = 0; i < walls.Length; i++)
        {
            block(blocks, "wall_" + i, walls[i], false);
        }
        for (int i = 0; i < bushes.Length; i++)
        {
            block(blocks, "bush_" + i, bushes[i], true);
        }
        // Both entries stay null outside mode 3, and those nulls are what the scene_manager
        // receives.
        defend_con[] defend = new defend_con[2];
        if (mode == 3)
        {
            // Team 0 is placed at z = -17 and team 1 at z = 17.
            defend[0] = make_defend(0, new Vector3(0, 0, -17));
            defend[1] = make_defend(1, new Vector3(0, 0, 17));
        }
        if (mode == 2)
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                // Each box is a solid sphere of radius 0.6 at bullet height; fill then gives its
                // remaining engine-typed fields placeholders.
                GameObject g = new GameObject("powerbox_" + i);
                g.tag = "powerbox";
                g.transform.position = boxes[i];
                sphere(g, 0.6f, false);
                powerbox_con b = g.AddComponent<powerbox_con>();
                b.id = i + 1;
                fill(b);
            }
        }

        // The effect_manager gets its AudioSource by hand first, so fill leaves maudio alone and
        // creates the rest, including the particle systems below.
        GameObject fx = new GameObject("effect_manager");
        effect_manager em = fx.AddComponent<effect_manager>();
        em.maudio = fx.AddComponent<AudioSource>();
        fill(em);
        // These ten ParticleSystem fields are null until fill(em) above creates each one on its
        // own child named after the field, so this loop has to come after it; each system gets
        // effect_autodie and starts inactive.
        foreach (ParticleSystem ps in new[] { em.exp_small, em.ground_break, em.jump_smoke, em.big_smoke, em.punch_smoke, em.dead_mark,
            em.dead_mark_red, em.heal, em.toxic, em.slow })
        {
            ps.gameObject.AddComponent<effect_autodie>();
            ps.gameObject.SetActive(false);
        }

        // The aim mark's roots are made first, and put fills only the fields with the given
        // prefixes under each root; fill(aim) then places whatever is still null under the aim
        // object and skips what put already set.
        aim_mark_con aim = new GameObject("aim_mark").AddComponent<aim_mark_con>();
        aim.root_line = child(aim.gameObject, "root_line");
        aim.mark_render = renderer(aim.root_line, "mark_render");
        aim.root_fan = child(aim.gameObject, "root_fan");
        put(aim, aim.root_fan, "fan_bone_0", "fan_bone_1");
        aim.root_ball = child(aim.gameObject, "root_ball");
        put(aim, aim.root_ball, "ball_line", "ball_area");
        fill(aim);
        // With wall_layer at 8 the default mask is 256 | 512 = 768, which is walls plus layer 9;
        // the through mask is walls alone, 256.
        aim.defult_layer.value = (1 << wall_layer) | (1 << 9);
        aim.throgh_layer.value = 1 << wall_layer;
        aim.no_bullet_color = Color.red;
        aim.has_bullet_color = Color.white;
        aim.super_color = Color.yellow;

        fill(new GameObject("showfps").AddComponent<showfps>());

        // new_ui also stores this object as ui_root, which root_for falls back to when a typed
        // button has no handler anywhere else.
        GameObject ui = new_ui();
        cam_con cc = ui.AddComponent<cam_con>();
        in_game_con ig = ui.AddComponent<in_game_con>();
        cc.cam_pos = child(ui, "cam_pos").transform;
        // The camera is a child of cam_pos, so cam_con can move cam_pos while the camera keeps its
        // set offset: 27.4 up, 26.9 back, tilted 45 degrees down.
        GameObject cam = child(cc.cam_pos.gameObject, "main_camera");
        cam.tag = "MainCamera";
        cc.cam = cam.AddComponent<Camera>();
        cam.transform.localPosition = new Vector3(0, 27.4f, -26.9f);
        cam.transform.localEulerAngles = new Vector3(45, 0, 0);
        // The respawn mask and the timer label exist but start hidden, and the super button
        // likewise starts inactive.
        cc.reborn_mask = hidden(label(ui, "reborn_mask", "RESPAWNING").gameObject);
        cc.reborn_time_label = label(ui, "reborn_time_label", "");
        cc.reborn_time_label.gameObject.SetActive(false);
        cc.super_show = add<UISprite>(ui, "super_show");
        cc.super_button = add<UISprite>(ui, "super_button");
        // A null name puts the ui_button and its SUPER label on the super_button object itself,
        // with fun ui_super and value 0.
        button(cc.super_button.gameObject, null, "ui_super", 0, "SUPER");
        cc.super_button.gameObject.SetActive(false);
        cc.blood_owner = blood(ui, "blood_owner");
        cc.blood_enemy = blood(ui, "blood_enemy");
        cc.blood_heal = blood(ui, "blood_heal");
        // This runs after the named fields are set, so only the camera fields that are still null
        // get placeholders under the UI root.
        fill(cc);

        // Each mode panel gets its own score fields from put by prefix; for example team0_gem,
        // team1_gem and every field starting with gem_ land under gem_mode, while the fire panel
        // has only the fire_ prefix. Other fields of in_game_con are not filled here.
        ig.gem_mode = child(ui, "gem_mode");
        put(ig, ig.gem_mode, "team0_gem", "team1_gem", "gem_");
        ig.head_mode = child(ui, "head_mode");
        put(ig, ig.head_mode, "team0_head", "team1_head", "head_");
        ig.fire_mode = child(ui, "fire_mode");
        put(ig, ig.fire_mode, "fire_");
        ig.robo_mode = child(ui, "robo_mode");
        put(ig, ig.robo_mode, "team0_robo", "team1_robo", "robo_");

        GameObject smo = new GameObject("scene_manager");
        smo.AddComponent<AudioSource>();
        scene_manager sm = smo.AddComponent<scene_manager>();
        // Each spawn point is a child of the scene_manager object named born_pos_i and placed at
        // born[i]; child sets the world position, and the parent stays at the origin.
        sm.born_pos = born.Select((p, i) => child(smo, "born_pos_" + i, p).transform).ToArray();
        sm.battle_field = field;
        sm.need_reverse = true;
        sm.in_game_con = ig;
        sm.defend_con_team0 = defend[0];
        sm.defend_con_team1 = defend[1];
        // With no character names the manager gets an empty array rather than null.
        sm.cha_name = lanridex_client_manager.cha_name ?? new string[0];
        fill(sm);
        // The link runs both ways, so it can only be set once sm exists.
        ig.scene_manager = sm;
    }

    /// <summary>
    /// Makes one wall or bush under parent. Both go on wall_layer with a 0.5 sphere, which is solid
    /// for walls and a trigger for bushes.
    /// </summary>
    static void block(GameObject parent, string name, Vector3 pos, bool bush)
    {
        GameObject g = child(parent, name, pos);
        g.tag = bush ? "bush" : "wall";
        g.layer = wall_layer;
        sphere(g, 0.5f, bush);
        block_mark b = g.AddComponent<block_mark>();
        b.isbush = bush;
        GameObject r = child(g, "block_root");
        b.block_root = r.transform;
        if (bush)
        {
            // A bush has three renderers and a shadow, all under block_root.
            b.bush_render = new[] { renderer(r, "bush_0"), renderer(r, "bush_1"), renderer(r, "bush_2") };
            b.bush_shadow = renderer(r, "bush_shadow");
        }
        else
        {
            // Only walls carry NavMeshSourceTag; prop_render sits on the block itself rather than
            // under block_root, and it starts disabled.
            g.AddComponent<NavMeshSourceTag>();
            b.wall_render = renderer(r, "wall_render");
            b.prop_render = renderer(g, "prop_render");
            b.prop_render.enabled = false;
        }
    }

    /// <summary>
    /// Builds a team base: a solid sphere of radius 1.5 tagged defend, with an hp bar that has an
    /// owner side and an enemy side, each a root holding its bar transform.
    /// </summary>
    static defend_con make_defend(int team, Vector3 pos)
    {
        GameObject g = new GameObject("defend_" + team);
        g.tag = "defend";
        g.transform.position = pos;
        sphere(g, 1.5f, false);
        defend_con d = g.AddComponent<defend_con>();
        d.team_id = team;
        GameObject bar = child(g, "hp_bar_root");
        d.hp_bar_root = bar.transform;
        d.hp_owner_root = child(bar, "hp_owner_root");
        d.hp_owner = child(d.hp_owner_root, "hp_owner").transform;
        d.hp_enemy_root = child(bar, "hp_enemy_root");
        d.hp_enemy = child(d.hp_enemy_root, "hp_enemy").transform;
        // hp_white, hp_black and any fields starting with them go under the bar root; fields with
        // other names stay null, because no fill follows.
        put(d, bar, "hp_white", "hp_black");
        return d;
    }

    /// <summary>
    /// Puts two TextMesh children, bl and bl2, on a blood_show; the object it returns is already
    /// inactive.
    /// </summary>
    static GameObject blood(GameObject parent, string name)
    {
        GameObject g = child(parent, name);
        blood_show b = g.AddComponent<blood_show>();
        b.bl = add<TextMesh>(g, "bl");
        b.bl2 = add<TextMesh>(g, "bl2");
        return hidden(g);
    }

    // ---------------------------------------------------------------- prefabs

    static void make_cha(int id, string name)
    {
        // Builds one character prefab; id is the character's index in cha_name, and id % 3 picks
        // one of three variants.
        GameObject p = Engine.new_prefab(name);
        p.tag = "Player";
        p.AddComponent<Rigidbody>();
        sphere(p, 0.5f, false);
        p.AddComponent<NavMeshAgent>();
        p.AddComponent<AudioSource>();
        data_con d = p.AddComponent<data_con>();
        state_con s = p.AddComponent<state_con>();
        cha_con c = p.AddComponent<cha_con>();
        ani_con a = p.AddComponent<ani_con>();
        c.can_control = true;

        cha_data cd = d.cha_data;
        // For example, with four names id 1 gets a three-bullet 30-degree spread, range 6 and
        // damage 40; id 2 gets range 10, attack speed 12 and speed 1.7; ids 0 and 3 keep
        // cha_data's own values and instead get wall-breaking super bullets below.
        if (id % 3 == 1)
        {
            cd.attack_bullet_count = 3;
            cd.attack_bullet_angel = 30;
            cd.attack_dis = 6;
            cd.attack_damage = 40;
        }
        else if (id % 3 == 2)
        {
            cd.attack_dis = 10;
            cd.attack_speed = 12;
            cd.speed = 1.7f;
        }
        // Every variant fires a five-bullet, 40-degree super.
        cd.super_bullet_count = 5;
        cd.super_bullet_angel = 40;
        // Aim type 1 goes with multi-bullet attacks and 0 with single ones; variant 1 always gets
        // 1 here, while the others follow cha_data's own attack_bullet_count.
        d.attack_aim_data.type = cd.attack_bullet_count > 1 ? 1 : 0;
        d.attack_aim_data.width = 0.5f;
        d.super_aim_data.type = 1;
        d.super_aim_data.width = 1f;

        GameObject model = child(p, "model");
        Animator anim = model.AddComponent<Animator>();
        a.ani_ik_con = model.AddComponent<ani_ik_con>();
        a.animator = anim;
        a.renders = new[] { renderer(model, "body") };
        // The attack and super clips each get an event at 0.2 that names event_attack or
        // event_super.
        anim.add_event("attack", 0.2f, "event_attack", 0);
        anim.add_event("super", 0.2f, "event_super", 0);

        // The bullet prefabs are registered under cha/<name>_attack and cha/<name>_super as they
        // are made.
        a.attack_bullet_prefab = make_bullet(name + "_attack");
        a.super_bullet_prefab = make_bullet(name + "_super");
        a.super_bullet_prefab.GetComponent<bullet_con>().can_breakwall = id % 3 == 0;
        // The firing points sit 0.7 ahead at bullet height 0.8; the second point of each pair is
        // 0.2 to the side.
        a.attack_point1 = child(p, "attack_point1", new Vector3(0, 0.8f, 0.7f)).transform;
        a.attack_point2 = child(p, "attack_point2", new Vector3(0.2f, 0.8f, 0.7f)).transform;
        a.super_point1 = child(p, "super_point1", new Vector3(0, 0.8f, 0.7f)).transform;
        a.super_point2 = child(p, "super_point2", new Vector3(0.2f, 0.8f, 0.7f)).transform;
        a.attack_effect_point = new[] { a.attack_point1, a.attack_point2 };
        a.super_effect_point = new[] { a.super_point1, a.super_point2 };
        a.attack_effect_fun = "gf";
        a.super_effect_fun = "gf";
        a.rand_table = new[] { 0, 1, -1, 2, -2, 1, 0, -1, 2, -2, 1, -1 };
        a.super_ready_mark = child(p, "super_ready_mark");
        // Fields beginning with super_ready_ get placeholders under the super_ready_mark child.
        put(a, a.super_ready_mark, "super_ready_");
        // The skip names keep fill from giving those fields placeholders; renders is already set
        // just above.
        fill(a, null, "renders");
        fill(d, null, "bornpos");
        fill(s);
        fill(c);
        // The prefab is registered under cha/ plus the name.
        Engine.register_prefab("cha/" + name, p);
    }

    static GameObject make_bullet(string name)
    {
        // Bullets are trigger spheres of radius 0.3; the effect names bh and es are passed as they
        // stand.
        GameObject p = Engine.new_prefab(name);
        p.AddComponent<Rigidbody>();
        sphere(p, 0.3f, true, 0);
        bullet_con b = p.AddComponent<bullet_con>();
        b.prefab_name = name;
        b.effect_hit = "bh";
        b.effect_self_dead = "es";
        // fill leaves these three fields as it finds them.
        fill(b, null, "dead_born_prefab", "hard_collider", "coll");
        Engine.register_prefab("cha/" + name, p);
        return p;
    }

    static void make_netobj()
    {
        // The network object prefab, registered under cha/netobj with its fields filled.
        GameObject p = Engine.new_prefab("netobj");
        fill(p.AddComponent<netobj>());
        Engine.register_prefab("cha/netobj", p);
    }

    static void make_hp_bar()
    {
        // Registered as hp_bar at the top level, unlike the cha/ prefabs.
        GameObject p = Engine.new_prefab("hp_bar");
        fill(p.AddComponent<hp_bar_con>());
        Engine.register_prefab("hp_bar", p);
    }

    static void make_gem()
    {
        GameObject p = Engine.new_prefab("gem");
        // The gem's pickup trigger starts disabled and its gem child starts hidden; gem_con keeps
        // the collider in colliders.
        SphereCollider col = sphere(p, 0.5f, true);
        col.enabled = false;
        p.AddComponent<AudioSource>();
        gem_con g = p.AddComponent<gem_con>();
        g.colliders = col;
        g.gem = hidden(child(p, "gem"));
        fill(g);
        Engine.register_prefab("gem", p);
    }

    static void make_powerup()
    {
        // A trigger sphere of 0.5 with an AudioSource and a filled powerup_con, registered as
        // powerup.
        GameObject p = Engine.new_prefab("powerup");
        sphere(p, 0.5f, true);
        p.AddComponent<AudioSource>();
        fill(p.AddComponent<powerup_con>());
        Engine.register_prefab("powerup", p);
    }
}

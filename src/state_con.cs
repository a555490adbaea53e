using UnityEngine;

/// <summary>
/// A character's hp, death and respawn, gems carried, poison, slow and regeneration. The own
/// character decides its own death; other characters follow their owner's sync.
/// </summary>
public class state_con : MonoBehaviour
{
    public lanridex_client_manager manager;
    public int player_id;
    public int team_id;
    public string player_name;
    public int hp;
    public bool is_dead;
    public int gem_count;
    public netobj netobj;
    public ani_con ani_con;
    public data_con data_con;
    public cha_con cha_con;
    public Vector3 pos;
    public float slowtime;
    public float reborn_time;
    public float dead_time;
    public float damage_time;
    public int toxic_damage;
    public float toxic_time;
    public ani_con toxic_owner;
    void Awake()
    {
        ani_con = GetComponent<ani_con>();
        data_con = GetComponent<data_con>();
        cha_con = GetComponent<cha_con>();
    }
    void Start()
    {
        hp = data_con.cha_data.max_hp;
        reborn_time = Time.time;
        pos = transform.position;
        // Poison ticks and regeneration both run once a second.
        InvokeRepeating("check_state", 1, 1);
    }
    void Update()
    {
        pos = transform.position;
        if (slowtime > 0)
        {
            slowtime -= Time.deltaTime;
        }
        // Only the own character respawns by itself; fire mode has no respawn.
        if (is_dead && netobj && netobj.ismine && scene_manager.game_mode != (int)GameMode.fire_mode && Time.time - dead_time > scene_manager.reborn_time)
        {
            state_get_reborn();
        }
    }
    void check_state()
    {
        if (toxic_time > 0 && is_dead == false)
        {
            toxic_time -= 1;
            state_get_damage(toxic_damage, 0, toxic_owner.isreal, toxic_owner.state_con);
            effect_manager.e.do_effect("po", transform.position, transform.forward, 0);
        }
        // Heals a share of max hp each second once no damage came for heal_time seconds.
        if (is_dead == false && hp < data_con.cha_data.max_hp && Time.time - damage_time > data_con.cha_data.heal_time)
        {
            hp = Mathf.Min(hp + (int)(data_con.cha_data.max_hp * data_con.cha_data.heal_amount), data_con.cha_data.max_hp);
        }
    }
    public void state_get_damage(int dmg, int atid, bool isreal, state_con attacker)
    {
        if (is_dead == false && hp > 0)
        {
            hp -= dmg;
            damage_time = Time.time;
            ani_con.ani_damage();
            cam_con.cc.show_blood(dmg, transform.position, team_id == cam_con.team_id ? 1 : 0);
            if (player_id == lanridex_client.player_id || attacker.player_id == lanridex_client.player_id)
            {
                effect_manager.e.play_sound("hit");
            }
            if (hp <= 0)
            {
                hp = 0;
                // The owner decides its character's death. A character without a network object
                // is reported by the client whose real bullet killed it; the server answers
                // "chadead" to everyone.
                if (netobj && netobj.ismine)
                {
                    state_dead(2);
                }
                else if (!netobj && isreal)
                {
                    manager.lanridex_client.battle_data_cha(player_id);
                }
            }
        }
    }
    /// <summary>
    /// t 2 is the own death, 3 a death from the network.
    /// </summary>
    public void state_dead(int t)
    {
        is_dead = true;
        hp = 0;
        dead_time = Time.time;
        toxic_time = 0;
        cha_con.cha_dead();
        ani_con.ani_dead();
        if (netobj && netobj.ismine)
        {
            // Gems are dropped where the character fell, in 0.05 units.
            if (gem_count > 0)
            {
                manager.lanridex_client.battle_born_gem(gem_count, (int)(transform.position.x / 0.05f), (int)(transform.position.z / 0.05f));
            }
            if (scene_manager.game_mode == (int)GameMode.head_mode)
            {
                manager.lanridex_client.battle_head_killed(team_id == 0 ? 1 : 0, 1);
            }
        }
        gem_count = 0;
    }
    public void state_get_reborn()
    {
        is_dead = false;
        hp = data_con.cha_data.max_hp;
        reborn_time = Time.time;
        transform.position = data_con.bornpos.position;
        cha_con.cha_reborn();
        ani_con.ani_reborn();
    }
    public void state_get_healed(int amount, int atid, int pid)
    {
        if (is_dead == false)
        {
            hp = Mathf.Min(hp + amount, data_con.cha_data.max_hp);
            cam_con.cc.show_blood(amount, transform.position, 2);
            effect_manager.e.do_effect("hl", transform.position, transform.forward, 0);
        }
    }
    public void state_get_toxic(int dmg, float time, ani_con owner)
    {
        // A new poison replaces any running one instead of stacking.
        toxic_damage = dmg;
        toxic_time = time;
        toxic_owner = owner;
    }
    public void state_get_slow()
    {
        slowtime = 0.5f;
        effect_manager.e.do_effect("sl", transform.position, transform.forward, 0);
    }
    public void state_super_charge(int am)
    {
        if (netobj && netobj.ismine)
        {
            cha_con.cha_super_charge(am);
        }
    }
    public void state_inbush()
    {
        ani_con.ani_inbush();
    }
    public void state_hide()
    {
        ani_con.ani_hide();
    }
}

// The host that plays Unity's part for the built game: the scenes and prefabs, built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;

public static partial class host
{
    /// <summary>
    /// The UI root of the scene built last, set by new_ui; root_for reads it.
    /// </summary>
    static GameObject ui_root;

    /// <summary>
    /// Four modes in the order gem, head, fire and robo, matched entry for entry by mode_info.
    /// </summary>
    static readonly string[] mode_names = { "GEM MODE", "HEAD MODE", "FIRE MODE", "ROBO MODE" };
    static readonly string[] mode_info = { "Hold the most gems.", "Take the most heads.", "Be the last one standing.", "Break the other robot." };

    public static void register_all()
    {
        // Each name maps to a builder that Engine calls when that scene loads.
        Engine.register_scene("manager", build_manager);
        Engine.register_scene("start", build_start);
        Engine.register_scene("login", build_login);
        Engine.register_scene("loading", build_loading);
        Engine.register_scene("busy", build_busy);
        Engine.register_scene("setname", build_setname);
        Engine.register_scene("mainbar", build_mainbar);
        Engine.register_scene("matchup", build_matchup);
        Engine.register_scene("battle_end", build_battle_end);
        // Only one fire arena is registered, and it uses mode 2; the gem, star and defend arenas
        // each come as ten names, _0 to _9, built the same way with modes 0, 1 and 3.
        Engine.register_scene("bf_fire_0", () => build_arena(2));
        for (int i = 0; i < 10; i++)
        {
            Engine.register_scene("bf_gem_" + i, () => build_arena(0));
            Engine.register_scene("bf_star_" + i, () => build_arena(1));
            Engine.register_scene("bf_defend_" + i, () => build_arena(3));
        }
        // Characters are built in cha_name order, so a character's index there also picks its
        // variant in make_cha.
        string[] names = lanridex_client_manager.cha_name ?? new string[0];
        for (int i = 0; i < names.Length; i++)
        {
            make_cha(i, names[i]);
        }
        make_netobj();
        make_hp_bar();
        make_gem();
        make_powerup();
    }

    // ---------------------------------------------------------------- blank inspector values

    static bool is_engine(Type t)
    {
        // Counts UnityEngine objects from the engine's own assembly, plus any whose type name
        // starts with UI; for example UILabel passes, while a game script such as bullet_con does
        // not.
        return typeof(UnityEngine.Object).IsAssignableFrom(t) && (t.Assembly == typeof(GameObject).Assembly || t.Name.StartsWith("UI"));
    }

    static bool is_physics(Type t)
    {
        // Physics parts are never given placeholders, so filling never adds a collider, a body or
        // an agent to an object.
        return typeof(Collider).IsAssignableFrom(t) || t == typeof(Rigidbody) || t == typeof(NavMeshAgent);
    }

    static Type concrete(Type t)
    {
        // For an abstract type this returns the first non-abstract type in the same assembly that
        // derives from it, in GetTypes order, or null when there is none.
        return !t.IsAbstract ? t : t.Assembly.GetTypes().FirstOrDefault(s => t.IsAssignableFrom(s) && !s.IsAbstract);
    }

    /// <summary>
    /// Unity objects compare equal to null after they are destroyed, and that test needs the cast,
    /// because comparing as object only checks the reference.
    /// </summary>
    static bool is_null(object v) => v == null || (v is UnityEngine.Object o && o == null);

    // A blank value for a field of an engine type: the component on the object itself when it has
    // one, else a child named after the field carrying that component, or a plain new asset.
    static object blank(Component c, Type t, string name, Transform under)
    {
        // GameObject and Transform fields get a fresh child named after the field.
        if (t == typeof(GameObject) || t == typeof(Transform))
        {
            GameObject g = child(under, name);
            return t == typeof(GameObject) ? (object)g : g.transform;
        }
        if (typeof(Component).IsAssignableFrom(t))
        {
            // A component already on the filled object's own GameObject is reused before any child
            // is made, so for array fields all ten entries can be the same component.
            Component self = c.gameObject.GetComponent(t);
            if (self != null)
            {
                return self;
            }
            return is_physics(t) || concrete(t) == null ? null : child(under, name).AddComponent(concrete(t));
        }
        // Other types, such as a Texture2D, use a public parameterless constructor, or else a
        // width-and-height constructor called with 2 and 2; with neither, the field stays null.
        ConstructorInfo ci = t.GetConstructor(Type.EmptyTypes);
        return ci != null ? ci.Invoke(null) : t.GetConstructor(new[] { typeof(int), typeof(int) })?.Invoke(new object[] { 2, 2 });
    }

    // Gives each public null field of an engine or NGUI type a blank placeholder under `under`
    // (default: the component's object); empty arrays of those types get 10 entries.
    public static void fill(Component c, Transform under = null, params string[] skip)
    {
        // Only null single fields and null or empty arrays are written, so fields a builder set
        // before fill stay as they are; this is why builders set their fields first and call fill
        // last.
        fill_fields(c, under ?? c.transform, null, skip);
    }

    // The same for the fields whose names start with one of the prefixes.
    static void put(Component c, GameObject under, params string[] prefixes)
    {
        // Works on the component's public fields as well, with an empty skip list.
        fill_fields(c, under.transform, prefixes, new string[0]);
    }

    static void fill_fields(Component c, Transform under, string[] prefixes, string[] skip)
    {
        // Public instance fields only; an array field is judged by its element type.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            if (!is_engine(t) || skip.Contains(f.Name) || (prefixes != null && !prefixes.Any(p => f.Name.StartsWith(p))))
            {
                continue;
            }
            object v = f.GetValue(c);
            if (f.FieldType.IsArray && (v == null || ((Array)v).Length == 0))
            {
                // The entries are named after the field with _0 to _9.
                Array arr = Array.CreateInstance(t, 10);
                for (int i = 0; i < 10; i++)
                {
                    arr.SetValue(blank(c, t, f.Name + "_" + i, under), i);
                }
                f.SetValue(c, arr);
            }
            else if (!f.FieldType.IsArray && is_null(v))
            {
                f.SetValue(c, blank(c, t, f.Name, under));
            }
        }
    }

    // ---------------------------------------------------------------- small builders

    static GameObject child(Transform parent, string name)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
        {
            // A null parent leaves the new object at the scene root.
            g.transform.parent = parent;
        }
        return g;
    }

    static GameObject child(GameObject parent, string name)
    {
        return child(parent == null ? null : parent.transform, name);
    }

    static GameObject child(GameObject parent, string name, Vector3 pos)
    {
        GameObject g = child(parent, name);
        // The position is set after parenting, so it is a world position.
        g.transform.position = pos;
        return g;
    }

    static T add<T>(GameObject parent, string name) where T : Component => child(parent, name).AddComponent<T>();

    static GameObject hidden(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    static GameObject[] children(GameObject parent, string name, int count)
    {
        // Makes children named name_0 to name_(count - 1).
        return Enumerable.Range(0, count).Select(i => child(parent, name + "_" + i)).ToArray();
    }

    static GameObject new_ui() => ui_root = new GameObject("ui_root");

    // A label on a new child, or on the object itself when name is null.
    static UILabel label(GameObject parent, string name, string text)
    {
        // A null name puts the label on parent itself.
        UILabel l = (name == null ? parent : child(parent, name)).AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    static GameObject button(GameObject parent, string name, string fun, int value, string text)
    {
        // A null name turns parent itself into the button, and null text adds no label.
        GameObject g = name == null ? parent : child(parent, name);
        ui_button b = g.AddComponent<ui_button>();
        b.fun = fun;
        b.values = value;
        if (text != null)
        {
            label(g, null, text);
        }
        return g;
    }

    static string[] cha_names()
    {
        // Names are shown in capitals, with an empty array when cha_name is null.
        return (lanridex_client_manager.cha_name ?? new string[0]).Select(n => n.ToUpperInvariant()).ToArray();
    }

    // ---------------------------------------------------------------- scenes

    static void build_manager()
    {
        // The manager object is kept across scene loads; the fix_load object is not.
        GameObject m = new GameObject("manager");
        m.AddComponent<lanridex_client_manager>();
        fill(m.AddComponent<audio_con>());
        UnityEngine.Object.DontDestroyOnLoad(m);
        fix_load f = new GameObject("fix_load").AddComponent<fix_load>();
        // fix_load gets an empty scene name and a 0.5 s wait here, while build_battle_end gives it
        // login and 3 s.
        f.scenename = string.Empty;
        f.waittime = 0.5f;
    }

    static void build_start()
    {
        GameObject ui = new_ui();
        start_con s = ui.AddComponent<start_con>();
        s.connecting_label = label(ui, "connecting_label", "CONNECTING...").gameObject;
        s.account_bar = child(ui, "account_bar");
        // The account fields, such as account_label and those starting with password_, go under
        // account_bar, so hiding the bar hides them too.
        put(s, s.account_bar, "account_label", "password_");
        s.login_button = button(s.account_bar, "login_button", "ui_login", 0, "LOGIN");
        s.playasnew_button = button(s.account_bar, "playasnew_button", "ui_playasnew", 0, "PLAY AS NEW");
        s.loading_mark = child(s.account_bar, "loading_mark");
        s.wrong_mark = label(s.account_bar, "wrong_mark", "WRONG ACCOUNT OR PASSWORD").gameObject;
        // The bar asking to play as new starts hidden, with its yes and no buttons inside.
        s.suernew_bar = hidden(label(ui, "suernew_bar", "START AGAIN AS A NEW PLAYER?").gameObject);
        button(s.suernew_bar, "yes_button", "ui_newyes", 0, "YES");
        button(s.suernew_bar, "no_button", "ui_newno", 0, "NO");
        s.update_bar = label(ui, "update_bar", "A NEW VERSION IS OUT").gameObject;
        button(s.update_bar, "update_button", "ui_update", 0, "UPDATE");
        // Runs last, so only the fields that are still null get placeholders.
        fill(s);
    }

    static void build_login()
    {
        GameObject ui = new_ui();
        ui.AddComponent<logo_con>();
        label(ui, "login_label", "LOGGING IN...");
    }

    static void build_loading()
    {
        GameObject ui = new_ui();
        ui.AddComponent<loading>();
        label(ui, "loading_label", "LOADING...");
    }

    static void build_busy()
    {
        GameObject ui = new_ui();
        server_busy b = ui.AddComponent<server_busy>();
        label(ui, "busy_label", "SERVER IS BUSY");
        b.tryagain_button = button(ui, "tryagain_button", "ui_try_again", 0, "TRY AGAIN");
    }

    static void build_setname()
    {
        GameObject ui = new_ui();
        setname_con s = ui.AddComponent<setname_con>();
        label(ui, "title_label", "ENTER YOUR NAME");
        put(s, ui, "name_label");
        // The name field goes straight under the UI root.
        s.confirmbutton = button(ui, "confirmbutton", "ui_set_name", 0, "OK");
    }

    static void build_matchup()
    {
        GameObject ui = new_ui();
        match_up_con m = ui.AddComponent<match_up_con>();
        label(ui, "title_label", "FINDING PLAYERS");
        // Fields starting with found_uilabel go under the root.
        put(m, ui, "found_uilabel");
        m.cancel_button = button(ui, "cancel_button", "ui_cancel", 0, "CANCEL");
    }

    static void build_battle_end()
    {
        GameObject ui = new_ui();
        fix_load f = ui.AddComponent<fix_load>();
        f.scenename = "login";
        f.waittime = 3f;
    }

    static void build_mainbar()
    {
        // Builds the main menu: seven panels, each filled through put with its own prefixes,
        // before the final fill(mb) gives the rest placeholders under the UI root.
        string[] names = cha_names();
        GameObject ui = new_ui();
        mainbar mb = ui.AddComponent<mainbar>();
        mb.mainbar_net = ui.AddComponent<mainbar_net>();
        mb.room_con = ui.AddComponent<room_con>();
        shop_bar shop = ui.AddComponent<shop_bar>();
        player_info_con info = ui.AddComponent<player_info_con>();
        news_con news = ui.AddComponent<news_con>();
        fill(ui.AddComponent<bad_wifi_con>());
        shop.mainbar = mb;
        mb.event_mark_str = new[] { "mark_gem", "mark_head", "mark_fire", "mark_robo" };
        mb.event_color = new[] { Color.magenta, Color.yellow, Color.red, Color.cyan };
        mb.event_mode_str = mode_names;
        // Ten entries that cycle through the four texts; entry 5 is mode_info[1] and entry 6 is
        // mode_info[2].
        mb.event_info_str = Enumerable.Range(0, 10).Select(i => mode_info[i % 4]).ToArray();
        mb.cha_rank_color = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow, Color.red };
        // ToArray gives the shop its own copy, so changing one array does not change the other.
        shop.shock_rank_color = mb.cha_rank_color.ToArray();
        mb.cha_name_all = names;
        mb.setting_control_title_all = new[] { "TWO STICKS", "TAP", "ONE STICK" };
        // Three 2x2 textures, one for each control scheme.
        mb.setting_all_control_tex = new[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };

        GameObject top = child(ui, "top");
        mb.main_button_glow = children(child(ui, "menu"), "main_button_glow", 5);
        // all_bar holds the seven panels in this order, and the lines below take them by index: 0
        // event, 1 cha, 2 shop, 3 daily, 4 settings, 5 news, 6 rank.
        mb.all_bar = new[] { "event", "cha", "shop", "daily", "settings", "news", "rank" }.Select(p => child(ui, "panel_" + p)).ToArray();
        GameObject p_event = mb.all_bar[0], p_cha = mb.all_bar[1], p_shop = mb.all_bar[2], p_daily = mb.all_bar[3];

        GameObject pick = child(p_event, "select_cha_bar");
        event_cha_con ec = pick.AddComponent<event_cha_con>();
        ec.uigrid = pick.AddComponent<UIGrid>();
        // One button per character, named cha_00, cha_01 and so on, with fun select_event_cha and
        // the character's index as value.
        ec.cha_all = names.Select((n, i) => button(pick, "cha_" + i.ToString("00"), "select_event_cha", i, n)).ToArray();
        mb.select_cha_bar = pick;
        put(mb, p_event, "arena_", "progressbar", "event_");
        // The room panel shares pick, the same character bar that the event panel uses.
        build_room(mb.room_con, child(p_event, "room"), pick);

        mb.upgrade_button = button(p_cha, "upgrade_button", "refresh_cha_upgrade", 0, "UPGRADE");
        // Four buttons with values 0 to 3, all calling refresh_cha_upgrade_buy.
        mb.cha_up_upgrade_button = Enumerable.Range(0, 4).Select(i => button(p_cha, "cha_up_upgrade_button_" + i, "refresh_cha_upgrade_buy", i, "UPGRADE")).ToArray();
        mb.point_con_hp = points(p_cha, "point_con_hp");
        mb.point_con_atk = points(p_cha, "point_con_atk");
        mb.point_con_super = points(p_cha, "point_con_super");
        mb.point_con_frag = points(p_cha, "point_con_frag");
        mb.cha_buy_coin_icon = new[] { add<UISprite>(p_cha, "cha_buy_coin_icon_0"), add<UISprite>(p_cha, "cha_buy_coin_icon_1") };
        mb.cha_buy_coin_tex = new[] { add<UITexture>(p_cha, "cha_buy_coin_tex_0"), add<UITexture>(p_cha, "cha_buy_coin_tex_1") };
        mb.cha_up_trophy_lock = children(p_cha, "cha_up_trophy_lock", 3);
        mb.cha_collector = child(p_cha, "cha_collector");
        // At least one model slot is made, even when no character names are known.
        mb.cha_model_all = children(mb.cha_collector, "cha_model", Math.Max(names.Length, 1));
        // Fields starting with cha_, unlock_info or player_bar_ land under the cha panel; fields
        // already set above are skipped.
        put(mb, p_cha, "cha_", "unlock_info", "player_bar_");

        shop.ui_to_hide = child(p_shop, "ui_to_hide");
        shop.maudio = p_shop.AddComponent<AudioSource>();
        shop.mask = hidden(child(p_shop, "mask"));
        shop.chest_gem = hidden(child(p_shop, "chest_gem"));
        shop.chest_coin = hidden(child(p_shop, "chest_coin"));
        // Animation 0 sits under the coin chest and animation 1 under the gem chest.
        shop.open_ani = new[] { add<Animation>(shop.chest_coin, "open_ani_0"), add<Animation>(shop.chest_gem, "open_ani_1") };
        shop.chest_button = hidden(button(p_shop, "chest_button", "play_open_chest_ani", 0, "OPEN"));
        shop.skip_button = hidden(button(p_shop, "skip_button", "skip_10chest", 0, "SKIP"));
        shop.item_info_bar = add<UISprite>(p_shop, "item_info_bar");
        shop.amount_item = child(shop.item_info_bar.gameObject, "amount_item");
        shop.cha_item = child(shop.item_info_bar.gameObject, "cha_item");
        put(shop, shop.amount_item, "amount_label", "icon_item");
        put(shop, shop.cha_item, "cha_");
        // The info bar is hidden only after its children are placed.
        hidden(shop.item_info_bar.gameObject);
        // Leftover shop fields go under the shop panel rather than under the shop's own object.
        fill(shop, p_shop.transform);

        // The three daily rewards share one fun and differ only by value: 0, 1 and 2.
        mb.daily_winten_button = button(p_daily, "daily_winten_button", "ui_collect_daily_reward", 0, "COLLECT");
        mb.daily_starplayer_button = button(p_daily, "daily_starplayer_button", "ui_collect_daily_reward", 1, "COLLECT");
        mb.daily_recharge_any_button = button(p_daily, "daily_recharge_any_button", "ui_collect_daily_reward", 2, "COLLECT");
        put(mb, p_daily, "daily_");
        GameObject items = child(p_daily, "daily_items");
        // Six item buttons with values 0 to 5, each also carrying a daily_item_button, which is
        // filled on the next line.
        mb.daily_item_all = Enumerable.Range(0, 6).Select(i => button(items, "daily_item_" + i, "ui_buy_daily_item", i, null).AddComponent<daily_item_button>()).ToArray();
        Array.ForEach(mb.daily_item_all, d => fill(d));

        mb.login_button = button(mb.all_bar[4], "login_button", "ui_login_other_account", 0, "LOGIN");
        put(mb, mb.all_bar[4], "setting_");
        // The put just above has created this label, since the field was null, so its text can be
        // set here.
        mb.setting_show_password_uilabel.text = "SHOW";
        build_news(news, mb.all_bar[5]);
        build_rank(mb, mb.all_bar[6]);
        build_player_info(info, child(ui, "player_info"));
        // The quit bar starts hidden, with its quit button inside.
        mb.quit_bar = hidden(label(ui, "quit_bar", "QUIT THE GAME?").gameObject);
        button(mb.quit_bar, "quit_button", "ui_quitgame", 0, "QUIT");
        put(mb, top, "player_");
        // Comes last, so it only reaches fields that no put above has already set.
        fill(mb);
    }

    static point_con points(GameObject parent, string name)
    {
        point_con p = add<point_con>(parent, name);
        // Twenty children named point_0 to point_19.
        p.points = children(p.gameObject, "point", 20);
        return p;
    }

    static void build_room(room_con r, GameObject room, GameObject pick)
    {
        r.join_room_bar = child(room, "join_room_bar");
        // Fields beginning with join_room_rid_label go under the join bar.
        put(r, r.join_room_bar, "join_room_rid_label");
        button(r.join_room_bar, "join_button", "ui_join_room", 0, "JOIN");
        button(r.join_room_bar, "create_button", "ui_creat_room", 0, "CREATE ROOM");
        // The game's scripts never show the join bar again after a room; an NGUI button does.
        label(room, "friend_room_button", "FRIEND ROOM").gameObject.AddComponent<UIButtonActivate>().target = r.join_room_bar;
        put(r, room, "join_warning");
        // The room bar starts hidden.
        r.room_bar = hidden(child(room, "room_bar"));
        put(r, r.room_bar, "room_id_label");
        r.cha_button_all = new cha_button[6];
        r.kick_button_all = new GameObject[6];
        r.ready_mark_all = new GameObject[6];
        r.notready_mark_all = new GameObject[6];
        // Six slots; each slot button and its kick button both carry the slot index as value, so
        // "button ui_room_kick 2" picks slot 2's kick button.
        for (int i = 0; i < 6; i++)
        {
            GameObject slot = button(r.room_bar, "slot_" + i, "ui_change_room_cha", i, null);
            r.cha_button_all[i] = slot.AddComponent<cha_button>();
            fill(r.cha_button_all[i]);
            r.kick_button_all[i] = button(slot, "kick_button", "ui_room_kick", i, "KICK");
            r.ready_mark_all[i] = label(slot, "ready_mark", "READY").gameObject;
            r.notready_mark_all[i] = label(slot, "notready_mark", "NOT READY").gameObject;
        }
        r.ready_button = button(r.room_bar, "ready_button", "ui_ready", 0, "READY");
        r.cancel_ready_button = button(r.room_bar, "cancel_ready_button", "ui_cancel_ready", 0, "CANCEL");
        r.change_event_button = button(r.room_bar, "change_event_button", "ui_change_event", 0, "CHANGE EVENT");
        button(r.room_bar, "quit_room_button", "ui_quit_room", 0, "LEAVE");
        r.event_button = add<event_button>(r.room_bar, "event_button");
        fill(r.event_button);
        r.event_bar = hidden(child(room, "event_bar"));
        // Four event choices with values 0 to 3, labelled EVENT 1 to EVENT 4.
        for (int i = 0; i < 4; i++)
        {
            button(r.event_bar, "event_" + i, "ui_room_select_event", i, "EVENT " + (i + 1));
        }
        r.cha_select_bar = pick;
    }

    static void build_news(news_con n, GameObject panel)
    {
        n.news_bar = child(panel, "news_bar").transform;
        n.news_uigrid = n.news_bar.gameObject.AddComponent<UIGrid>();
        // A single row that serves as the template news_button_con_org; its title_tex is left
        // unfilled.
        GameObject row = button(n.news_bar.gameObject, "news_row", "ui_show_news_info", 0, null);
        n.news_button_con_org = row.AddComponent<news_button_con>();
        fill(n.news_button_con_org, null, "title_tex");
        n.news_info_bar = hidden(child(panel, "news_info_bar"));
        put(n, n.news_info_bar, "news_info_t", "news_info_label");
        n.news_info_link_button = button(n.news_info_bar, "news_info_link_button", "ui_open_news_link", 0, "OPEN LINK");
        // news_tex_cache is left as it is, and other leftovers go under the panel.
        fill(n, panel.transform, "news_tex_cache");
    }

    static void build_rank(mainbar mb, GameObject panel)
    {
        rank_bar r = add<rank_bar>(panel, "rank_bar");
        mb.rank_bar = r;
        // The label fields go directly on the rank_bar's own object.
        put(r, r.gameObject, "rank_label", "name_label", "trophy_label");
        GameObject grid = child(r.gameObject, "rank_grid");
        r.uigrid = grid.AddComponent<UIGrid>();
        // A single row, kept in rank_button_org as the template.
        GameObject row = child(grid, "rank_row");
        rank_button rb = row.AddComponent<rank_button>();
        fill(rb);
        r.rank_button_org = row;
    }

    static void build_player_info(player_info_con p, GameObject root)
    {
        // The mask and the info bar both start hidden.
        p.mask = hidden(child(root, "mask"));
        p.player_info_bar = hidden(child(root, "player_info_bar"));
        p.close_button = label(p.player_info_bar, "close_button", "CLOSE").gameObject;
        put(p, p.player_info_bar, "player_", "total_", "high_", "cha_count");
        GameObject grid = child(p.player_info_bar, "cha_grid");
        p.uigrid = grid.AddComponent<UIGrid>();
        // Ten character buttons, cha_00 to cha_09, each filled on its own.
        p.cha_button_all = new cha_button[10];
        for (int i = 0; i < 10; i++)
        {
            p.cha_button_all[i] = add<cha_button>(grid, "cha_" + i.ToString("00"));
            fill(p.cha_button_all[i]);
        }
    }
}

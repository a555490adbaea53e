// The host that plays Unity's part for the built game: the scenes and prefabs, built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;

public static partial class host
{
    static bool registered;
    static GameObject ui_root;

    static readonly string[] mode_names = { "GEM MODE", "HEAD MODE", "FIRE MODE", "ROBO MODE" };
    static readonly string[] mode_info =
    {
        "Grab the gems and hold them until the count ends.",
        "Knock out players of the other team.",
        "Every player for himself inside a closing ring of fire.",
        "Bring down the robot of the other team."
    };

    public static void register_all()
    {
        if (registered)
        {
            return;
        }
        registered = true;
        Engine.register_scene("manager", build_manager);
        Engine.register_scene("start", build_start);
        Engine.register_scene("login", build_login);
        Engine.register_scene("loading", build_loading);
        Engine.register_scene("busy", build_busy);
        Engine.register_scene("setname", build_setname);
        Engine.register_scene("mainbar", build_mainbar);
        Engine.register_scene("matchup", build_matchup);
        Engine.register_scene("battle_end", build_battle_end);
        Engine.register_scene("bf_fire_0", () => build_arena(2));
        for (int i = 0; i < 10; i++)
        {
            Engine.register_scene("bf_gem_" + i, () => build_arena(0));
            Engine.register_scene("bf_star_" + i, () => build_arena(1));
            Engine.register_scene("bf_defend_" + i, () => build_arena(3));
        }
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
        return typeof(UnityEngine.Object).IsAssignableFrom(t) && (t.Assembly == typeof(GameObject).Assembly || t.Name.StartsWith("UI"));
    }

    static bool is_physics(Type t)
    {
        return typeof(Collider).IsAssignableFrom(t) || t == typeof(Rigidbody) || t == typeof(NavMeshAgent);
    }

    public static Component add(GameObject g, Type t)
    {
        return g.AddComponent(t);
    }

    static Component own(GameObject g, Type t)
    {
        Component c = g.GetComponent(t);
        return c == null ? null : c;
    }

    static Type concrete(Type t)
    {
        return !t.IsAbstract ? t : t.Assembly.GetTypes().FirstOrDefault(s => t.IsAssignableFrom(s) && !s.IsAbstract);
    }

    static bool is_null(object v)
    {
        return v == null || (v is UnityEngine.Object o && o == null);
    }

    // A blank value for a field of an engine type: a child named after the field carrying that
    // component, the component on the object itself when it has one, or a plain new asset.
    static object blank(Component c, Type t, string name, Transform under)
    {
        if (t == typeof(GameObject))
        {
            return child(under, name);
        }
        if (t == typeof(Transform))
        {
            return child(under, name).transform;
        }
        if (typeof(Component).IsAssignableFrom(t))
        {
            Component self = own(c.gameObject, t);
            if (self != null)
            {
                return self;
            }
            if (is_physics(t) || concrete(t) == null)
            {
                return null;
            }
            return add(child(under, name), concrete(t));
        }
        try
        {
            return Activator.CreateInstance(t);
        }
        catch
        {
            ConstructorInfo ci = t.GetConstructor(new[] { typeof(int), typeof(int) });
            return ci == null ? null : ci.Invoke(new object[] { 2, 2 });
        }
    }

    // Gives each public null field of an engine or NGUI type a blank placeholder under `under`
    // (default: the component's object); empty arrays of those types get 10 entries.
    public static void fill(Component c, Transform under = null, params string[] skip)
    {
        fill_fields(c, under, null, skip);
    }

    // Places the blanks of the named fields under `under`.
    static void put(Component c, GameObject under, params string[] only)
    {
        fill_fields(c, under.transform, only, new string[0]);
    }

    static void fill_fields(Component c, Transform under, string[] only, string[] skip)
    {
        if (under == null)
        {
            under = c.transform;
        }
        IEnumerable<FieldInfo> fields = c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        if (only != null)
        {
            fields = only.Select(n => c.GetType().GetField(n) ?? throw new ArgumentException(c.GetType().Name + " has no field " + n));
        }
        foreach (FieldInfo f in fields)
        {
            if (skip.Contains(f.Name))
            {
                continue;
            }
            Type t = f.FieldType;
            if (t.IsArray && is_engine(t.GetElementType()))
            {
                Array cur = f.GetValue(c) as Array;
                if (cur != null && cur.Length > 0)
                {
                    continue;
                }
                Array arr = Array.CreateInstance(t.GetElementType(), 10);
                for (int i = 0; i < 10; i++)
                {
                    arr.SetValue(blank(c, t.GetElementType(), f.Name + "_" + i, under), i);
                }
                f.SetValue(c, arr);
            }
            else if (is_engine(t) && is_null(f.GetValue(c)))
            {
                object v = blank(c, t, f.Name, under);
                if (v != null)
                {
                    f.SetValue(c, v);
                }
            }
        }
    }

    // ---------------------------------------------------------------- small builders

    static GameObject child(Transform parent, string name)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
        {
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
        g.transform.position = pos;
        return g;
    }

    static T add<T>(GameObject parent, string name) where T : Component
    {
        return child(parent, name).AddComponent<T>();
    }

    static UILabel label(GameObject parent, string name, string text)
    {
        UILabel l = add<UILabel>(parent, name);
        l.text = text;
        return l;
    }

    static UILabel label(GameObject g, string text)
    {
        UILabel l = g.AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    static GameObject button(GameObject parent, string name, string fun, int value, string text)
    {
        GameObject g = child(parent, name);
        make_button(g, fun, value, text);
        return g;
    }

    static void make_button(GameObject g, string fun, int value, string text)
    {
        ui_button b = g.AddComponent<ui_button>();
        b.fun = fun;
        b.values = value;
        if (text != null)
        {
            label(g, text);
        }
    }

    static GameObject hidden(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    static GameObject[] children(GameObject parent, string name, int count)
    {
        GameObject[] all = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            all[i] = child(parent, name + "_" + i);
        }
        return all;
    }

    static GameObject new_ui(string name)
    {
        ui_root = new GameObject(name);
        return ui_root;
    }

    static string[] cha_names()
    {
        return (lanridex_client_manager.cha_name ?? new string[0]).Select(n => n.ToUpperInvariant()).ToArray();
    }

    // ---------------------------------------------------------------- scenes

    static void build_manager()
    {
        GameObject m = new GameObject("manager");
        m.AddComponent<lanridex_client_manager>();
        fill(m.AddComponent<audio_con>());
        UnityEngine.Object.DontDestroyOnLoad(m);
        fix_load f = new GameObject("fix_load").AddComponent<fix_load>();
        f.scenename = string.Empty;
        f.waittime = 0.5f;
    }

    static void build_start()
    {
        GameObject ui = new_ui("ui_root");
        start_con s = ui.AddComponent<start_con>();
        s.connecting_label = child(ui, "connecting_label");
        label(s.connecting_label, "CONNECTING...");
        s.account_bar = child(ui, "account_bar");
        s.account_label = label(s.account_bar, "account_label", "");
        s.password_label = label(s.account_bar, "password_label", "");
        s.password_input = add<UIInput>(s.account_bar, "password_input");
        s.login_button = button(s.account_bar, "login_button", "ui_login", 0, "LOGIN");
        s.playasnew_button = button(s.account_bar, "playasnew_button", "ui_playasnew", 0, "PLAY AS NEW");
        s.loading_mark = child(s.account_bar, "loading_mark");
        s.wrong_mark = child(s.account_bar, "wrong_mark");
        label(s.wrong_mark, "WRONG ACCOUNT OR PASSWORD");
        s.suernew_bar = hidden(child(ui, "suernew_bar"));
        label(s.suernew_bar, "START AGAIN AS A NEW PLAYER?");
        button(s.suernew_bar, "yes_button", "ui_newyes", 0, "YES");
        button(s.suernew_bar, "no_button", "ui_newno", 0, "NO");
        s.update_bar = child(ui, "update_bar");
        label(s.update_bar, "A NEW VERSION IS OUT");
        button(s.update_bar, "update_button", "ui_update", 0, "UPDATE");
        fill(s);
    }

    static void build_login()
    {
        GameObject ui = new_ui("ui_root");
        ui.AddComponent<logo_con>();
        label(ui, "login_label", "LOGGING IN...");
    }

    static void build_loading()
    {
        GameObject ui = new_ui("ui_root");
        ui.AddComponent<loading>();
        label(ui, "loading_label", "LOADING...");
    }

    static void build_busy()
    {
        GameObject ui = new_ui("ui_root");
        server_busy b = ui.AddComponent<server_busy>();
        label(ui, "busy_label", "SERVER IS BUSY");
        b.tryagain_button = button(ui, "tryagain_button", "ui_try_again", 0, "TRY AGAIN");
    }

    static void build_setname()
    {
        GameObject ui = new_ui("ui_root");
        setname_con s = ui.AddComponent<setname_con>();
        label(ui, "title_label", "ENTER YOUR NAME");
        s.name_label = label(ui, "name_label", "");
        s.confirmbutton = button(ui, "confirmbutton", "ui_set_name", 0, "OK");
    }

    static void build_matchup()
    {
        GameObject ui = new_ui("ui_root");
        match_up_con m = ui.AddComponent<match_up_con>();
        label(ui, "title_label", "FINDING PLAYERS");
        m.found_uilabel = label(ui, "found_uilabel", "");
        m.cancel_button = button(ui, "cancel_button", "ui_cancel", 0, "CANCEL");
    }

    static void build_battle_end()
    {
        GameObject ui = new_ui("ui_root");
        fix_load f = ui.AddComponent<fix_load>();
        f.scenename = "mainbar";
        f.waittime = 3f;
        string result = end_manager.winner_team == 999 ? "DRAW" : end_manager.winner_team == cam_con.team_id ? "VICTORY" : "DEFEAT";
        label(ui, "result_label", result);
    }

    static void build_mainbar()
    {
        string[] names = cha_names();
        GameObject ui = new_ui("ui_root");
        mainbar mb = ui.AddComponent<mainbar>();
        mb.mainbar_net = ui.AddComponent<mainbar_net>();
        mb.room_con = ui.AddComponent<room_con>();
        shop_bar shop = ui.AddComponent<shop_bar>();
        player_info_con info = ui.AddComponent<player_info_con>();
        news_con news = ui.AddComponent<news_con>();
        bad_wifi_con wifi = ui.AddComponent<bad_wifi_con>();
        shop.mainbar = mb;

        mb.event_mark_str = new[] { "mark_gem", "mark_head", "mark_fire", "mark_robo" };
        mb.event_color = new[] { Color.magenta, Color.yellow, Color.red, Color.cyan };
        mb.event_mode_str = mode_names;
        mb.event_info_str = Enumerable.Range(0, 10).Select(i => mode_info[i % 4]).ToArray();
        mb.cha_rank_color = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow, Color.red };
        shop.shock_rank_color = mb.cha_rank_color.ToArray();
        mb.cha_name_all = names;
        mb.setting_control_title_all = new[] { "TWO STICKS", "TAP", "ONE STICK" };

        GameObject top = child(ui, "top");
        put(mb, top, "player_lv_label", "player_trophy_label", "player_coin_label", "player_gem_label", "player_soul_label");
        GameObject menu = child(ui, "menu");
        mb.main_button_glow = children(menu, "main_button_glow", 5);
        string[] panels = { "event", "cha", "shop", "daily", "settings", "news", "rank" };
        mb.all_bar = panels.Select(p => child(ui, "panel_" + p)).ToArray();

        GameObject p_event = mb.all_bar[0];
        put(mb, p_event, "arena_rank_label", "arena_tex", "arena_trophy_label", "progressbar", "event_detail_mark", "event_detail_mode",
            "event_detail_time", "event_detail_coin", "event_detail_info", "event_detail_texture", "event_detail_coin_progress");
        GameObject pick = child(p_event, "select_cha_bar");
        event_cha_con ec = pick.AddComponent<event_cha_con>();
        ec.uigrid = pick.AddComponent<UIGrid>();
        ec.cha_all = Enumerable.Range(0, names.Length).Select(i => button(pick, "cha_" + i.ToString("00"), "select_event_cha", i, names[i])).ToArray();
        mb.select_cha_bar = pick;
        build_room(mb.room_con, child(p_event, "room"), pick);

        GameObject p_cha = mb.all_bar[1];
        put(mb, p_cha, "cha_list_label", "cha_d_name_label", "cha_d_trophy_label", "cha_d_up_lv_label", "cha_d_hp_label", "cha_d_atk_label",
            "cha_d_super_label", "cha_d_color_bar", "unlock_info", "cha_light", "player_bar_detail", "player_bar_upgrade", "player_bar_buy",
            "cha_up_name_label", "cha_up_trophy_label", "cha_up_up_lv_label", "cha_up_hp_label", "cha_up_atk_label", "cha_up_super_label",
            "cha_up_color_bar", "cha_up_texture");
        mb.upgrade_button = button(p_cha, "upgrade_button", "refresh_cha_upgrade", 0, "UPGRADE");
        mb.point_con_hp = points(p_cha, "point_con_hp");
        mb.point_con_atk = points(p_cha, "point_con_atk");
        mb.point_con_super = points(p_cha, "point_con_super");
        mb.point_con_frag = points(p_cha, "point_con_frag");
        mb.cha_up_trophy_lock = children(p_cha, "cha_up_trophy_lock", 3);
        mb.cha_up_upgrade_button = Enumerable.Range(0, 4).Select(i => button(p_cha, "cha_up_upgrade_button_" + i, "refresh_cha_upgrade_buy", i, "UPGRADE")).ToArray();
        mb.cha_buy_bar = child(p_cha, "cha_buy_bar");
        put(mb, p_cha, "cha_buy_name_label", "cha_buy_up_lv_add_label", "cha_buy_hp_add_label", "cha_buy_atk_add_label", "cha_buy_super_add_label",
            "cha_buy_owned_coin_label", "cha_buy_price_label", "cha_buy_head_tex");
        mb.cha_buy_coin_icon = new[] { add<UISprite>(p_cha, "cha_buy_coin_icon_0"), add<UISprite>(p_cha, "cha_buy_coin_icon_1") };
        mb.cha_buy_coin_tex = new[] { add<UITexture>(p_cha, "cha_buy_coin_tex_0"), add<UITexture>(p_cha, "cha_buy_coin_tex_1") };
        mb.cha_collector = child(p_cha, "cha_collector");
        mb.cha_model_all = children(mb.cha_collector, "cha_model", Math.Max(names.Length, 1));

        GameObject p_shop = mb.all_bar[2];
        shop.ui_to_hide = child(p_shop, "ui_to_hide");
        shop.maudio = p_shop.AddComponent<AudioSource>();
        shop.mask = hidden(child(p_shop, "mask"));
        shop.chest_gem = hidden(child(p_shop, "chest_gem"));
        shop.chest_coin = hidden(child(p_shop, "chest_coin"));
        shop.open_ani = new[] { add<Animation>(shop.chest_coin, "open_ani_0"), add<Animation>(shop.chest_gem, "open_ani_1") };
        shop.chest_button = hidden(button(p_shop, "chest_button", "play_open_chest_ani", 0, "OPEN"));
        shop.skip_button = hidden(button(p_shop, "skip_button", "skip_10chest", 0, "SKIP"));
        shop.item_info_bar = add<UISprite>(p_shop, "item_info_bar");
        shop.amount_item = child(shop.item_info_bar.gameObject, "amount_item");
        shop.amount_label = label(shop.amount_item, "amount_label", "");
        shop.icon_item = add<UISprite>(shop.amount_item, "icon_item");
        shop.cha_item = child(shop.item_info_bar.gameObject, "cha_item");
        shop.cha_name_label = label(shop.cha_item, "cha_name_label", "");
        shop.cha_tex = add<UITexture>(shop.cha_item, "cha_tex");
        shop.cha_coin_tex = add<UITexture>(shop.cha_item, "cha_coin_tex");
        hidden(shop.item_info_bar.gameObject);
        fill(shop, p_shop.transform);

        GameObject p_daily = mb.all_bar[3];
        put(mb, p_daily, "daily_mission_time_label", "daily_winten_label", "daily_winten_progress", "daily_winten_collected_mark",
            "daily_starplayer_label", "daily_starplayer_progress", "daily_starplayer_collected_mark",
            "daily_recharge_any_label", "daily_recharge_progress", "daily_recharge_any_collected_mark",
            "daily_shop_time_label", "daily_shop_coin_label", "daily_shop_soul_label", "daily_shop_gem_label");
        mb.daily_winten_button = button(p_daily, "daily_winten_button", "ui_collect_daily_reward", 0, "COLLECT");
        mb.daily_starplayer_button = button(p_daily, "daily_starplayer_button", "ui_collect_daily_reward", 1, "COLLECT");
        mb.daily_recharge_any_button = button(p_daily, "daily_recharge_any_button", "ui_collect_daily_reward", 2, "COLLECT");
        GameObject items = child(p_daily, "daily_items");
        mb.daily_item_all = new daily_item_button[6];
        for (int i = 0; i < 6; i++)
        {
            GameObject g = button(items, "daily_item_" + i, "ui_buy_daily_item", i, null);
            mb.daily_item_all[i] = g.AddComponent<daily_item_button>();
            fill(mb.daily_item_all[i]);
        }

        GameObject p_settings = mb.all_bar[4];
        put(mb, p_settings, "setting_music_uilabel", "setting_sound_uilabel", "setting_graphic_uilabel", "setting_reslution_uilabel",
            "setting_control_uilabel", "setting_control_texture", "setting_name_uilabel", "setting_account_uilabel", "setting_password_uilabel",
            "setting_show_password_uilabel", "setting_change_name_bar", "setting_change_name_input_uilabel", "setting_change_password_bar",
            "setting_change_password_input_uilabel", "setting_change_password_reenter_uilabel", "setting_change_password_warning_uilabel",
            "setting_change_account_bar", "setting_login_account_uilabel", "setting_login_password_uilabel", "setting_change_account_info_uilabel");
        mb.login_button = button(p_settings, "login_button", "ui_login_other_account", 0, "LOGIN");
        mb.setting_all_control_tex = new[] { new Texture2D(2, 2), new Texture2D(2, 2), new Texture2D(2, 2) };

        build_news(news, mb.all_bar[5]);
        build_rank(mb, mb.all_bar[6]);
        build_player_info(info, child(ui, "player_info"));

        mb.quit_bar = hidden(child(ui, "quit_bar"));
        label(mb.quit_bar, "QUIT THE GAME?");
        button(mb.quit_bar, "quit_button", "ui_quitgame", 0, "QUIT");
        fill(mb);
        fill(mb.mainbar_net);
        fill(wifi);
    }

    static point_con points(GameObject parent, string name)
    {
        point_con p = add<point_con>(parent, name);
        p.points = children(p.gameObject, "point", 20);
        return p;
    }

    static void build_room(room_con r, GameObject room, GameObject pick)
    {
        r.join_room_bar = child(room, "join_room_bar");
        r.join_room_rid_label = label(r.join_room_bar, "join_room_rid_label", "");
        button(r.join_room_bar, "join_button", "ui_join_room", 0, "JOIN");
        button(r.join_room_bar, "create_button", "ui_creat_room", 0, "CREATE ROOM");
        r.join_warning = label(room, "join_warning", "");
        r.room_bar = hidden(child(room, "room_bar"));
        r.room_id_label = label(r.room_bar, "room_id_label", "");
        r.cha_button_all = new cha_button[6];
        r.kick_button_all = new GameObject[6];
        r.ready_mark_all = new GameObject[6];
        r.notready_mark_all = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            GameObject slot = button(r.room_bar, "slot_" + i, "ui_change_room_cha", i, null);
            r.cha_button_all[i] = slot.AddComponent<cha_button>();
            fill(r.cha_button_all[i]);
            r.kick_button_all[i] = button(slot, "kick_button", "ui_room_kick", i, "KICK");
            r.ready_mark_all[i] = child(slot, "ready_mark");
            label(r.ready_mark_all[i], "READY");
            r.notready_mark_all[i] = child(slot, "notready_mark");
            label(r.notready_mark_all[i], "NOT READY");
        }
        r.ready_button = button(r.room_bar, "ready_button", "ui_ready", 0, "READY");
        r.cancel_ready_button = button(r.room_bar, "cancel_ready_button", "ui_cancel_ready", 0, "CANCEL");
        r.change_event_button = button(r.room_bar, "change_event_button", "ui_change_event", 0, "CHANGE EVENT");
        button(r.room_bar, "quit_room_button", "ui_quit_room", 0, "LEAVE");
        r.event_button = add<event_button>(r.room_bar, "event_button");
        fill(r.event_button);
        r.event_bar = hidden(child(room, "event_bar"));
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
        GameObject row = button(n.news_bar.gameObject, "news_row", "ui_show_news_info", 0, null);
        n.news_button_con_org = row.AddComponent<news_button_con>();
        n.news_button_con_org.title_uilabel = label(row, "title_uilabel", "");
        n.news_button_con_org.time_uilabel = label(row, "time_uilabel", "");
        n.news_button_con_org.title_pic = add<UITexture>(row, "title_pic");
        n.news_info_bar = hidden(child(panel, "news_info_bar"));
        n.news_info_title_label = label(n.news_info_bar, "news_info_title_label", "");
        n.news_info_label = label(n.news_info_bar, "news_info_label", "");
        n.news_info_tex = add<UITexture>(n.news_info_bar, "news_info_tex");
        n.news_info_link_button = button(n.news_info_bar, "news_info_link_button", "ui_open_news_link", 0, "OPEN LINK");
        fill(n, panel.transform, "news_tex_cache");
    }

    static void build_rank(mainbar mb, GameObject panel)
    {
        rank_bar r = add<rank_bar>(panel, "rank_bar");
        mb.rank_bar = r;
        r.rank_label = label(r.gameObject, "rank_label", "");
        r.name_label = label(r.gameObject, "name_label", "");
        r.trophy_label = label(r.gameObject, "trophy_label", "");
        GameObject grid = child(r.gameObject, "rank_grid");
        r.uigrid = grid.AddComponent<UIGrid>();
        GameObject row = child(grid, "rank_row");
        rank_button rb = row.AddComponent<rank_button>();
        rb.rank_label = label(row, "rank", "");
        rb.name_label = label(row, "name", "");
        rb.trophy_label = label(row, "trophy", "");
        r.rank_button_org = row;
    }

    static void build_player_info(player_info_con p, GameObject root)
    {
        p.mask = hidden(child(root, "mask"));
        p.player_info_bar = hidden(child(root, "player_info_bar"));
        p.close_button = child(p.player_info_bar, "close_button");
        label(p.close_button, "CLOSE");
        put(p, p.player_info_bar, "player_name_label", "player_lv_label", "player_exp_label", "player_exp_bar", "total_trophy_label",
            "high_trophy_label", "total_win_label", "total_fire_label", "total_star_label", "cha_count_label");
        GameObject grid = child(p.player_info_bar, "cha_grid");
        p.uigrid = grid.AddComponent<UIGrid>();
        p.cha_button_all = new cha_button[10];
        for (int i = 0; i < 10; i++)
        {
            p.cha_button_all[i] = add<cha_button>(grid, "cha_" + i.ToString("00"));
            fill(p.cha_button_all[i]);
        }
    }
}

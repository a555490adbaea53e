/*
 * Drives the main-menu scene. It switches between the event, character, shop, daily, settings and
 * news panels, fills their labels from the shared bs_class data, and hands purchases, upgrades and
 * account changes to mainbar_net coroutines. Most actions first check and subtract the balance
 * held in bs_class, then start the network request; mainbar_refresh_net is the public entry that
 * redraws the panels afterwards. The character panels share selected_cha and selected_type, so
 * select_cha must run before the upgrade and buy panels open. Timers started in Start refresh the
 * countdowns every second and return to the login scene once bs_class.day_end_time has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class mainbar : MonoBehaviour
{
    /// <summary>
    /// Network helper whose coroutines are started by this class for every server-side action:
    /// saving settings, upgrades, daily rewards, shop purchases, renames, password changes, logins
    /// and rank requests.
    /// </summary>
    public mainbar_net mainbar_net;
    /// <summary>
    /// Room controller; select_event_cha checks its in_room flag to choose between starting
    /// matchmaking and changing the character inside the current room.
    /// </summary>
    public room_con room_con;
    /// <summary>
    /// Shared game-data object that every refresh method reads from and that purchase methods write
    /// to before the server confirms.
    /// </summary>
    public bs_class bs_class;

    /// <summary>
    /// Highlight for each tab button, indexed like all_bar. Only the first five tabs have one, so
    /// open_bar never touches an index of 5 or more here.
    /// </summary>
    public GameObject[] main_button_glow;
    /// <summary>
    /// One root object per tab; open_bar hides all of them and shows only the chosen one, so every
    /// id passed to select_bar must exist here.
    /// </summary>
    public GameObject[] all_bar;
    public UILabel arena_rank_label;
    public UITexture arena_tex;
    /// <summary>
    /// Arena textures indexed by the rank from get_arena_rank, so the array needs at least ten
    /// entries for ranks 0 to 9.
    /// </summary>
    public Texture2D[] arena_tex_all;
    public UILabel arena_trophy_label;
    public UIProgressBar progressbar;

    /// <summary>
    /// event_mark_str, event_mode_str and event_tex are indexed by a map's mode value;
    /// event_info_str is indexed by the event id itself.
    /// </summary>
    public string[] event_mark_str;
    public Color[] event_color;
    public string[] event_mode_str;
    public Texture2D[] event_tex;
    public string[] event_info_str;

    public UISprite event_detail_mark;
    public UILabel event_detail_mode;
    public UILabel event_detail_time;
    public UILabel event_detail_coin;
    public UILabel event_detail_info;
    public UITexture event_detail_texture;
    public UIProgressBar event_detail_coin_progress;

    public UILabel daily_mission_time_label;
    public UILabel daily_shop_time_label;

    /// <summary>
    /// Native screen size captured once per process. Being static, it survives scene reloads, so
    /// the resolution presets always scale from the first measured size and not from a size already
    /// reduced by Screen.SetResolution.
    /// </summary>
    public static int d_width;
    public static int d_height;
    /// <summary>
    /// Set in the inspector, then replaced at the end of Start with the instance found in the
    /// scene.
    /// </summary>
    public lanridex_client_manager lanridex_client_manager;
    //公用
    public GameObject quit_bar;
    public GameObject player_bar_detail;
    public GameObject player_bar_upgrade;
    public GameObject player_bar_buy;
    public UILabel player_lv_label;
    public UILabel player_trophy_label;
    public UILabel player_coin_label;
    public UILabel player_gem_label;
    public UILabel player_soul_label;

    public UILabel daily_shop_coin_label;
    public UILabel daily_shop_soul_label;
    public UILabel daily_shop_gem_label;

    /// <summary>
    /// Event chosen in refresh_event_detail; select_event_cha reads it to fill the scene_manager
    /// statics before matchmaking.
    /// </summary>
    public int selected_event_id;
    /// <summary>
    /// Catalogue index of the character shown in the detail panel; the upgrade, buy and refresh
    /// methods read it instead of their own parameter.
    /// </summary>
    public int selected_cha;
    /// <summary>
    /// Upgrade kind picked on the buy panel: 0 hp, 1 attack, 2 super, 3 fragment. buy_cha_upgrade
    /// and mainbar_refresh_net read it.
    /// </summary>
    public int selected_type;

    public UILabel cha_list_label;
    public UILabel cha_d_name_label;
    public UILabel cha_d_trophy_label;
    public UILabel cha_d_up_lv_label;
    public UILabel cha_d_hp_label;
    public UILabel cha_d_atk_label;
    public UILabel cha_d_super_label;
    public UISprite cha_d_color_bar;
    public GameObject upgrade_button;
    public GameObject unlock_info;
    public Light cha_light;
    /// <summary>
    /// Colors indexed by a character's rank in cha_base_data, used for the detail bar and the stage
    /// light.
    /// </summary>
    public Color[] cha_rank_color;
    public string[] cha_name_all;
    public Texture2D[] cha_tex_all;
    /// <summary>
    /// Fragment textures indexed by catalogue id; the buy panel shows them in place of the soul
    /// stone icon for fragment upgrades.
    /// </summary>
    public Texture2D[] cha_coin_tex_all;
    /// <summary>
    /// One model per catalogue id; refresh_cha turns on only the selected one.
    /// </summary>
    public GameObject[] cha_model_all;

    public GameObject cha_collector;



    public UILabel cha_up_name_label;
    public UILabel cha_up_trophy_label;
    public UILabel cha_up_up_lv_label;
    public UILabel cha_up_hp_label;
    public UILabel cha_up_atk_label;
    public UILabel cha_up_super_label;
    public UISprite cha_up_color_bar;
    public UITexture cha_up_texture;
    /// <summary>
    /// Level-pip displays; each receives the raw level of its stat in refresh_cha_upgrade.
    /// </summary>
    public point_con point_con_hp;
    public point_con point_con_atk;
    public point_con point_con_super;
    public point_con point_con_frag;
    /// <summary>
    /// Three lock overlays, hidden one by one as the character's best trophy count reaches 100, 250
    /// and 500.
    /// </summary>
    public GameObject[] cha_up_trophy_lock;
    /// <summary>
    /// Four upgrade buttons in the order hp, attack, super, fragment, matching the type numbers
    /// used by the buy panel.
    /// </summary>
    public GameObject[] cha_up_upgrade_button;



    public UILabel cha_buy_name_label;
    public UILabel cha_buy_up_lv_add_label;
    public UILabel cha_buy_hp_add_label;
    public UILabel cha_buy_atk_add_label;
    public UILabel cha_buy_super_add_label;
    public UILabel cha_buy_owned_coin_label;
    public UILabel cha_buy_price_label;
    public UITexture cha_buy_head_tex;
    /// <summary>
    /// Two soul stone icons and two fragment textures; refresh_cha_upgrade_buy shows one pair or
    /// the other depending on the upgrade type.
    /// </summary>
    public UISprite[] cha_buy_coin_icon;
    public UITexture[] cha_buy_coin_tex;
    public GameObject cha_buy_bar;


    public GameObject select_cha_bar;

    public GameObject daily_winten_button;
    public GameObject daily_winten_collected_mark;
    public UILabel daily_winten_label;
    public UIProgressBar daily_winten_progress;

    public GameObject daily_starplayer_button;
    public GameObject daily_starplayer_collected_mark;
    public UILabel daily_starplayer_label;
    public UIProgressBar daily_starplayer_progress;


    public GameObject daily_recharge_any_button;
    public GameObject daily_recharge_any_collected_mark;
    public UILabel daily_recharge_any_label;
    public UIProgressBar daily_recharge_progress;

    /// <summary>
    /// Daily shop slots; refresh_daily_shop always walks six of them, so at least six must be
    /// assigned.
    /// </summary>
    public daily_item_button[] daily_item_all;

    public UILabel setting_music_uilabel;
    public UILabel setting_sound_uilabel;
    public UILabel setting_graphic_uilabel;
    public UILabel setting_reslution_uilabel;
    public UILabel setting_control_uilabel;
    public UITexture setting_control_texture;
    public Texture2D[] setting_all_control_tex;
    public string[] setting_control_title_all;
    public UILabel setting_name_uilabel;
    public UILabel setting_account_uilabel;
    public UILabel setting_password_uilabel;
    public UILabel setting_show_password_uilabel;

    //设置界面的临时数据
    //显示或隐藏密码
    public int show_password;
    //改名字的新数据
    public UILabel setting_change_name_input_uilabel;
    //密码+确认密码
    public UILabel setting_change_password_input_uilabel;
    public UILabel setting_change_password_reenter_uilabel;
    public UILabel setting_change_password_warning_uilabel;
    //重新登陆
    public UILabel setting_login_account_uilabel;
    public UILabel setting_login_password_uilabel;
    //通用 显示账号操作错误信息
    public UILabel setting_change_account_info_uilabel;

    public GameObject setting_change_name_bar;
    public GameObject setting_change_password_bar;
    public GameObject setting_change_account_bar;


    //有改动的话 保存数据 
    private int setting_changed;
    public GameObject login_button;



    public rank_bar rank_bar;
    void Start()
    {

        // Runs before the field is reassigned at the end of Start, so this write goes to the
        // inspector-assigned manager.
        lanridex_client_manager.unity_scene_id = 2;
        // Only the first main-menu load measures the screen; later loads keep the native size even
        // after a lower resolution was applied.
        if (d_width == 0)
        {
            d_width = Screen.width;
            d_height = Screen.height;
        }

        // The first time this scene runs after logo_con flags a new start, graphic and resolution
        // both default to 1 and the change is marked for saving.
        if(logo_con.isnew)
        {
            logo_con.isnew = false;
            bs_class.player_data.player_settings.graphic = 1;
            bs_class.player_data.player_settings.reslution = 1;
            setting_changed = 1;
        }
        // Settings are applied before select_bar(0), so the save check inside select_bar sees the
        // flag raised above and sends it straight away.
        refresh_settings();
        select_bar(0);
        refresh_player();
        // Countdown labels update once a second starting after one second; the day-end check runs
        // every five seconds starting now.
        InvokeRepeating("refresh_all_time", 1, 1);
        InvokeRepeating("check_need_update_time", 0, 5);

        // Later calls such as select_event_cha use whichever instance FindObjectOfType returns; it
        // is null if the scene has none.
        lanridex_client_manager = FindObjectOfType<lanridex_client_manager>();
    }


    void Update()
    {
        //回到确认退出界面
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape toggles the quit prompt and also closes the character detail view, so the
            // prompt is not drawn over the model.
            quit_bar.SetActive(!quit_bar.activeSelf);
            mainbar_cha_off();
        }
    }

    //-----------------------------------按键-----------------------------------

    void ui_quitgame()
    {
        Application.Quit();
    }



    //-----------------------------------按键-----------------------------------


    private void select_bar(int id)
    {

        // Tab switching: the chosen panel is shown, the character model is hidden, then the
        // panel's own refresh runs.
        open_bar(id);
        cha_collector.SetActive(false);
        if (id == 0)
        {
            refresh_event();
        }
        else if (id == 1)
        {
            // cha_count ends as the smaller of the two array lengths; with 12 catalogue entries
            // and 4 owned, the label reads "4/12".
            int cha_count = 0;
            for (int i = 0; i < bs_class.cha_base_data.Length; i++)
            {
                if (i < bs_class.cha_player_data.Length)
                {
                    cha_count++;
                }
            }
            cha_list_label.text = cha_count.ToString() + "/" + bs_class.cha_base_data.Length.ToString();
            cha_collector.SetActive(false);
            player_bar_buy.SetActive(false);
            player_bar_detail.SetActive(false);
            player_bar_upgrade.SetActive(false);
        }
        else if (id == 2)
        {
            refresh_shop();
        }
        else if (id == 3)
        {
            refresh_daily();
        }
        else if (id == 4)
        {
            refresh_settings();
        }
        else if (id == 5)
        {
            refresh_news();
        }
        // Pending settings are saved whenever any tab is opened, so leaving the settings tab is
        // what sends them.
        if (setting_changed == 1)
        {
            setting_changed = 0;
            StartCoroutine(mainbar_net.net_save_setting());
        }
    }

    /// <summary>
    /// Hides every panel and glow, then shows the one for id; tab ids of 5 or higher get no glow.
    /// </summary>
    void open_bar(int id)
    {
        for (int i = 0; i < all_bar.Length; i++)
        {
            if (i < 5)
            {
                main_button_glow[i].SetActive(false);
            }
            all_bar[i].SetActive(false);
        }
        all_bar[id].SetActive(true);
        if (id < 5)
        {
            main_button_glow[id].SetActive(true);
        }
    }

    /// <summary>
    /// Copies the level, trophies and the three currencies into the top bar and mirrors the
    /// currencies into the daily shop header.
    /// </summary>
    public void refresh_player()
    {
        player_lv_label.text = "LV." + bs_class.player_data.lv.ToString();
        player_trophy_label.text = bs_class.player_data.total_trophy.ToString();
        player_coin_label.text = bs_class.player_data.coin.ToString();
        player_gem_label.text = bs_class.player_data.gem.ToString();
        player_soul_label.text = bs_class.player_data.soul_stone.ToString();

        daily_shop_coin_label.text = bs_class.player_data.coin.ToString();
        daily_shop_gem_label.text = bs_class.player_data.gem.ToString();
        daily_shop_soul_label.text = bs_class.player_data.soul_stone.ToString();


    }

    //---------------------------------EVENT---------------------------------

    private void refresh_event()
    {
        // The label is one-based: rank 0 reads "ARENA RANK 1".
        int arena_rank = get_arena_rank(bs_class.player_data.total_trophy);
        arena_rank_label.text = "ARENA RANK " + (arena_rank + 1).ToString();
        arena_tex.mainTexture = arena_tex_all[arena_rank];
        // Below the top rank, progress is measured against the next threshold: with 250 trophies,
        // rank 1 and arena_step[2] equal to 300, it shows "250 / 300" and about 0.83.
        if (arena_rank < 9)
        {
            arena_trophy_label.text = bs_class.player_data.total_trophy.ToString() + " / " + bs_class.player_base_data.arena_step[arena_rank + 1].ToString();
            progressbar.value = bs_class.player_data.total_trophy / (float)bs_class.player_base_data.arena_step[arena_rank + 1];

        }
        else
        {
            // At rank 9 the bar compares against the rank's own threshold, so it can reach or pass
            // 1.
            arena_trophy_label.text = bs_class.player_data.total_trophy.ToString() + " / " + bs_class.player_base_data.arena_step[9].ToString();
            progressbar.value = bs_class.player_data.total_trophy / (float)bs_class.player_base_data.arena_step[9];
        }
    }

    /// <summary>
    /// Scans every threshold and keeps the last index whose value tro reaches, which is the highest
    /// rank reached when arena_step ascends. Below every threshold it returns 0; the result is
    /// capped at 9 to stay within the ten arena textures.
    /// </summary>
    public int get_arena_rank(int tro)
    {
        int rank = 0;
        for (int i = 0; i < bs_class.player_base_data.arena_step.Length; i++)
        {
            if (tro >= bs_class.player_base_data.arena_step[i])
            {
                rank = i;
            }
        }
        if (rank > 9)
        {
            rank = 9;
        }
        return rank;
    }

    /// <summary>
    /// All three countdowns point at the same day end, parsed from the string in bs_class on every
    /// tick.
    /// </summary>
    void refresh_all_time()
    {
        event_detail_time.text = get_time_left_string(System.DateTime.Parse(bs_class.day_end_time));
        daily_mission_time_label.text = get_time_left_string(System.DateTime.Parse(bs_class.day_end_time));
        daily_shop_time_label.text = get_time_left_string(System.DateTime.Parse(bs_class.day_end_time));
    }

    /// <summary>
    /// Splits the remaining time into hours, minutes and seconds and zero-pads each below 10: 3725
    /// seconds gives "01 : 02 : 05". Hours are not wrapped at 24, so 100 hours print as "100".
    /// </summary>
    public string get_time_left_string(DateTime dt)
    {

        TimeSpan ts = dt - System.DateTime.Now;

        int ts_h = (int)(ts.TotalSeconds / 3600);
        int ts_m = (int)((ts.TotalSeconds - ts_h * 3600) / 60);
        int ts_s = (int)(ts.TotalSeconds - ts_h * 3600 - ts_m * 60);

        string re = string.Empty;
        //h
        if (ts_h < 10)
        {
            re += "0" + ts_h.ToString();
        }
        else
        {
            re += ts_h.ToString();
        }
        //:
        re += " : ";
        //m
        if (ts_m < 10)
        {
            re += "0" + ts_m.ToString();
        }
        else
        {
            re += ts_m.ToString();
        }
        //:
        re += " : ";
        //s
        if (ts_s < 10)
        {
            re += "0" + ts_s.ToString();
        }
        else
        {
            re += ts_s.ToString();
        }

		return re;
    }

    /// <summary>
    /// Once the day end has passed, the whole menu reloads through the login scene so new daily
    /// data is fetched.
    /// </summary>
    public void check_need_update_time()
    {
        TimeSpan ts = DateTime.Parse(bs_class.day_end_time) - System.DateTime.Now;
        if (ts.TotalSeconds <= 0)
        {
            mainbar_need_restart();
        }
    }

    /// <summary>
    /// Shows one event and writes its mode, id and map scene id into the scene_manager statics, so
    /// a battle started next uses this map.
    /// </summary>
    private void refresh_event_detail(int id)
    {
        selected_event_id = id;

        event_detail_mark.spriteName = event_mark_str[bs_class.map_base_data[id].mode];

        event_detail_mode.text = event_mode_str[bs_class.map_base_data[id].mode];

        event_detail_time.text = get_time_left_string(System.DateTime.Parse(bs_class.day_end_time));

        event_detail_coin.text = bs_class.map_player_data[id].collected_coin.ToString() + "/" + bs_class.map_base_data[id].max_coin.ToString();
        // The cast to float keeps integer division from rounding the fraction to 0; 3 of 12 coins
        // gives 0.25.
        event_detail_coin_progress.value = bs_class.map_player_data[id].collected_coin / (float)bs_class.map_base_data[id].max_coin;

        event_detail_info.text = event_info_str[id];

        event_detail_texture.mainTexture = event_tex[bs_class.map_base_data[id].mode];
        scene_manager.game_mode = bs_class.map_base_data[selected_event_id].mode;
        scene_manager.event_id = selected_event_id;
        scene_manager.scene_id = bs_class.map_base_data[selected_event_id].id;
    }
    /// <summary>
    /// id is the catalogue id. Nothing is sent unless the player owns that character and a client
    /// manager exists; the print runs in every case.
    /// </summary>
    private void select_event_cha(int id)
    {
        int cha_all_id = get_cha_id(id);
        if (cha_all_id != 99)
        {
            if (lanridex_client_manager != null)
            {
                // Builds the network description of the chosen character from the player's own
                // levels and trophies, with team 0 and state 0.
                net_cha_data cha_data_net = new net_cha_data();
                cha_data_net.player_id = bs_class.player_id;
                cha_data_net.cha_id = id;
                cha_data_net.cha_trophy = bs_class.cha_player_data[cha_all_id].trophy;
                cha_data_net.cha_hp_lv = bs_class.cha_player_data[cha_all_id].hp_lv;
                cha_data_net.cha_atk_lv = bs_class.cha_player_data[cha_all_id].atk_lv;
                cha_data_net.cha_super_lv = bs_class.cha_player_data[cha_all_id].super_lv;
                cha_data_net.cha_frag_lv = bs_class.cha_player_data[cha_all_id].frag_lv;
                cha_data_net.cha_trophy_lv = bs_class.cha_player_data[cha_all_id].trophy_lv;

                cha_data_net.team_id = 0;
                cha_data_net.player_name = bs_class.player_name;
                cha_data_net.state = 0;
                // Outside a room, the character is stored and matchmaking starts, but only while
                // the lobby connection is up; inside a room, the room is told about the change
                // instead.
                if (!room_con.in_room)
                {
                    lanridex_client_manager.player_cha = cha_data_net;
                    room_con.player_self = cha_data_net;


                    scene_manager.game_mode = bs_class.map_base_data[selected_event_id].mode;
                    scene_manager.event_id = selected_event_id;
                    scene_manager.scene_id = bs_class.map_base_data[selected_event_id].id;

                    if (lanridex_client.is_lobby_connected)
                    {
                        match_up_con.is_friend_room = false;
                        load_scene("matchup");
                    }

                }
                else
                {
                    lanridex_client_manager.player_cha = cha_data_net;
                    room_con.player_self = cha_data_net;

                    room_con.room_con_change_cha();
                }
               
            }
        }
        print("go battle with " + cha_name_all[id]);
    }

    //-----------------------------------CHA-----------------------------------

    public void mainbar_cha_off()
    {
        player_bar_detail.SetActive(false);
        cha_collector.SetActive(false);
    }

    /// <summary>
    /// Records the selection first, because the upgrade and buy panels read selected_cha rather
    /// than a parameter.
    /// </summary>
    void select_cha(int id)
    {
        selected_cha = id;
        refresh_cha(id);
        cha_collector.SetActive(true);
    }


    /// <summary>
    /// id indexes the catalogue arrays (names, base data, models); id_n indexes the owned list and
    /// is 99 when the character is not owned.
    /// </summary>
    void refresh_cha(int id)
    {
        int id_n = get_cha_id(id);

        cha_d_name_label.text = cha_name_all[id];
        cha_d_color_bar.color = cha_rank_color[bs_class.cha_base_data[id].rank];
        cha_light.color = cha_rank_color[bs_class.cha_base_data[id].rank];

        cha_d_hp_label.text = get_cha_data(id, 0);
        cha_d_atk_label.text = get_cha_data(id, 1);
        cha_d_super_label.text = get_cha_data(id, 2);
        if (id_n != 99)
        {
            cha_d_trophy_label.text = bs_class.cha_player_data[id_n].trophy.ToString();
            // The upgrade level counts each fragment level twice: hp 3, atk 2, super 1 and frag 2
            // give 10.
            cha_d_up_lv_label.text = (bs_class.cha_player_data[id_n].hp_lv
                                + bs_class.cha_player_data[id_n].atk_lv
                                + bs_class.cha_player_data[id_n].super_lv
                                + bs_class.cha_player_data[id_n].frag_lv * 2).ToString();
            upgrade_button.SetActive(true);
            unlock_info.SetActive(false);
        }
        else
        {
            cha_d_trophy_label.text = "0";
            cha_d_up_lv_label.text = "0";
            upgrade_button.SetActive(false);
            unlock_info.SetActive(true);
        }

        // Only the selected catalogue model stays visible.
        for (int i = 0; i < cha_model_all.Length; i++)
        {
            cha_model_all[i].SetActive(false);
        }
        cha_model_all[id].SetActive(true);
    }

    /// <summary>
    /// Returns one stat as text, where type 0 is hp, 1 is attack and 2 is super. An owned character
    /// adds its level bonus and its fragment bonus to the base, so base hp 1000 with 3 hp levels at
    /// step 10 and 1 fragment level at step 50 gives 1080. Others get the base alone, and any other
    /// type gives "0".
    /// </summary>
    string get_cha_data(int id, int type)
    {
        int id_n = get_cha_id(id);

        int num = 0;
        if (id_n != 99)
        {
            if (type == 0)
            {
                num += bs_class.cha_base_data[id].hp;
                num += get_cha_point(bs_class.cha_base_data[id].hp_step, bs_class.cha_player_data[id_n].hp_lv);
                num += get_cha_point(bs_class.cha_base_data[id].frag_step_hp, bs_class.cha_player_data[id_n].frag_lv);
            }
            else if (type == 1)
            {
                num += bs_class.cha_base_data[id].atk;
                num += get_cha_point(bs_class.cha_base_data[id].atk_step, bs_class.cha_player_data[id_n].atk_lv);
                num += get_cha_point(bs_class.cha_base_data[id].frag_step_atk, bs_class.cha_player_data[id_n].frag_lv);
            }
            else if (type == 2)
            {
                num += bs_class.cha_base_data[id].super;
                num += get_cha_point(bs_class.cha_base_data[id].super_step, bs_class.cha_player_data[id_n].super_lv);
                num += get_cha_point(bs_class.cha_base_data[id].frag_step_super, bs_class.cha_player_data[id_n].frag_lv);
            }
        }
        else
        {
            if (type == 0)
            {
                num += bs_class.cha_base_data[id].hp;
            }
            else if (type == 1)
            {
                num += bs_class.cha_base_data[id].atk;
            }
            else if (type == 2)
            {
                num += bs_class.cha_base_data[id].super;
            }
        }

        return num.ToString();
    }

    /// <summary>
    /// Total bonus for lv levels: levels 0-4 add step[0], 5-9 add step[1], 10-14 add step[2] and
    /// 15-21 add step[3]. With steps of 10 and 20, lv 7 gives 5×10 + 2×20 = 90. Levels beyond 22
    /// add nothing more.
    /// </summary>
    public int get_cha_point(int[] step, int lv)
    {
        int num = 0;
        for (int i = 0; i < lv; i++)
        {
            if (i < 5)
            {
                num += step[0];
            }
            else if (i < 10)
            {
                num += step[1];
            }
            else if (i < 15)
            {
                num += step[2];
            }
            else if (i <= 21)
            {
                num += step[3];
            }
        }
        return num;
    }

    /// <summary>
    /// The parameter is ignored in favour of selected_cha, and the name and trophy are copied from
    /// the detail labels, so refresh_cha for the same character should have run first.
    /// </summary>
    void refresh_cha_upgrade(int id)
    {
        cha_collector.SetActive(false);

        id = selected_cha;
        int id_n = get_cha_id(id);

        cha_up_name_label.text = cha_d_name_label.text;
        cha_up_trophy_label.text = cha_d_trophy_label.text;
        cha_up_up_lv_label.text = "0";
        cha_up_hp_label.text = get_cha_data(id, 0);
        cha_up_atk_label.text = get_cha_data(id, 1);
        cha_up_super_label.text = get_cha_data(id, 2);

        if (id_n != 99)
        {
            cha_up_up_lv_label.text = (bs_class.cha_player_data[id_n].hp_lv
                                + bs_class.cha_player_data[id_n].atk_lv
                                + bs_class.cha_player_data[id_n].super_lv
                                + bs_class.cha_player_data[id_n].frag_lv * 2).ToString();

            cha_up_texture.mainTexture = cha_tex_all[id];

            point_con_hp.refresh_point(bs_class.cha_player_data[id_n].hp_lv);
            point_con_atk.refresh_point(bs_class.cha_player_data[id_n].atk_lv);
            point_con_super.refresh_point(bs_class.cha_player_data[id_n].super_lv);
            point_con_frag.refresh_point(bs_class.cha_player_data[id_n].frag_lv);


            // All three locks start visible, then unlock in order at 100, 250 and 500 best
            // trophies; the nesting means a higher lock never opens before a lower one.
            cha_up_trophy_lock[0].SetActive(true);
            cha_up_trophy_lock[1].SetActive(true);
            cha_up_trophy_lock[2].SetActive(true);

            if (bs_class.cha_player_data[id_n].high_trophy >= 100)
            {
                cha_up_trophy_lock[0].SetActive(false);
                if (bs_class.cha_player_data[id_n].high_trophy >= 250)
                {
                    cha_up_trophy_lock[1].SetActive(false);
                    if (bs_class.cha_player_data[id_n].high_trophy >= 500)
                    {
                        cha_up_trophy_lock[2].SetActive(false);
                    }
                }
            }

            // Each stat's level cap follows the best trophy count: below 100 it is 5, below 250 it
            // is 10, below 500 it is 15, otherwise 20. A button shows only while that stat is
            // below its cap, so at 180 trophies and hp level 10 the hp button stays hidden.
            cha_up_upgrade_button[0].SetActive(false);
            cha_up_upgrade_button[1].SetActive(false);
            cha_up_upgrade_button[2].SetActive(false);
            cha_up_upgrade_button[3].SetActive(false);


            if (bs_class.cha_player_data[id_n].high_trophy >= 100)
            {
                if (bs_class.cha_player_data[id_n].high_trophy >= 250)
                {
                    if (bs_class.cha_player_data[id_n].high_trophy >= 500)
                    {
                        if (bs_class.cha_player_data[id_n].hp_lv < 20)
                        {
                            cha_up_upgrade_button[0].SetActive(true);
                        }
                    }
                    else
                    {
                        if (bs_class.cha_player_data[id_n].hp_lv < 15)
                        {
                            cha_up_upgrade_button[0].SetActive(true);
                        }
                    }
                }
                else
                {
                    if (bs_class.cha_player_data[id_n].hp_lv < 10)
                    {
                        cha_up_upgrade_button[0].SetActive(true);
                    }
                }
            }
            else
            {
                if (bs_class.cha_player_data[id_n].hp_lv < 5)
                {
                    cha_up_upgrade_button[0].SetActive(true);
                }
            }
            if (bs_class.cha_player_data[id_n].high_trophy >= 100)
            {
                if (bs_class.cha_player_data[id_n].high_trophy >= 250)
                {
                    if (bs_class.cha_player_data[id_n].high_trophy >= 500)
                    {
                        if (bs_class.cha_player_data[id_n].atk_lv < 20)
                        {
                            cha_up_upgrade_button[1].SetActive(true);
                        }
                    }
                    else
                    {
                        if (bs_class.cha_player_data[id_n].atk_lv < 15)
                        {
                            cha_up_upgrade_button[1].SetActive(true);
                        }
                    }
                }
                else
                {
                    if (bs_class.cha_player_data[id_n].atk_lv < 10)
                    {
                        cha_up_upgrade_button[1].SetActive(true);
                    }
                }
            }
            else
            {
                if (bs_class.cha_player_data[id_n].atk_lv < 5)
                {
                    cha_up_upgrade_button[1].SetActive(true);
                }
            }



            if (bs_class.cha_player_data[id_n].high_trophy >= 100)
            {
                if (bs_class.cha_player_data[id_n].high_trophy >= 250)
                {
                    if (bs_class.cha_player_data[id_n].high_trophy >= 500)
                    {
                        if (bs_class.cha_player_data[id_n].super_lv < 20)
                        {
                            cha_up_upgrade_button[2].SetActive(true);
                        }
                    }
                    else
                    {
                        if (bs_class.cha_player_data[id_n].super_lv < 15)
                        {
                            cha_up_upgrade_button[2].SetActive(true);
                        }
                    }
                }
                else
                {
                    if (bs_class.cha_player_data[id_n].super_lv < 10)
                    {
                        cha_up_upgrade_button[2].SetActive(true);
                    }
                }
            }
            else
            {
                if (bs_class.cha_player_data[id_n].super_lv < 5)
                {
                    cha_up_upgrade_button[2].SetActive(true);
                }
            }

            if (bs_class.cha_player_data[id_n].high_trophy >= 100)
            {
                if (bs_class.cha_player_data[id_n].high_trophy >= 250)
                {
                    if (bs_class.cha_player_data[id_n].high_trophy >= 500)
                    {
                        if (bs_class.cha_player_data[id_n].frag_lv < 20)
                        {
                            cha_up_upgrade_button[3].SetActive(true);
                        }
                    }
                    else
                    {
                        if (bs_class.cha_player_data[id_n].frag_lv < 15)
                        {
                            cha_up_upgrade_button[3].SetActive(true);
                        }
                    }
                }
                else
                {
                    if (bs_class.cha_player_data[id_n].frag_lv < 10)
                    {
                        cha_up_upgrade_button[3].SetActive(true);
                    }
                }
            }
            else
            {
                if (bs_class.cha_player_data[id_n].frag_lv < 5)
                {
                    cha_up_upgrade_button[3].SetActive(true);
                }
            }
        }

    }

    /// <summary>
    /// Fills the confirmation panel for one upgrade type and stores it in selected_type for
    /// buy_cha_upgrade. Labels first reset to soul stone pricing with zero gains, so a stat at
    /// level 20 shows "0" for both gain and price.
    /// </summary>
    private void refresh_cha_upgrade_buy(int type)
    {

        int id = selected_cha;
        selected_type = type;

        int id_n = get_cha_id(id);

        cha_buy_name_label.text = cha_up_name_label.text;
        cha_buy_coin_icon[0].spriteName = "icon_soulstone";
        cha_buy_coin_icon[1].spriteName = "icon_soulstone";
        cha_buy_up_lv_add_label.text = "+1";
        cha_buy_hp_add_label.text = "0";
        cha_buy_atk_add_label.text = "0";
        cha_buy_super_add_label.text = "0";
        cha_buy_price_label.text = "0";
        cha_buy_owned_coin_label.text = bs_class.player_data.soul_stone.ToString();

        cha_buy_head_tex.mainTexture = cha_tex_all[id];
        cha_buy_coin_tex[0].gameObject.SetActive(false);
        cha_buy_coin_tex[1].gameObject.SetActive(false);

        cha_buy_coin_icon[0].gameObject.SetActive(true);
        cha_buy_coin_icon[1].gameObject.SetActive(true);



        if (id_n != 99)
        {
            if (type == 0)
            {
                if (bs_class.cha_player_data[id_n].hp_lv < 20)
                {
                    // The gain shown is the next level's step and the price is read at the current
                    // level, so level 7 shows the step[1] gain and price entry 7.
                    cha_buy_hp_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].hp_step, bs_class.cha_player_data[id_n].hp_lv).ToString();
                    cha_buy_price_label.text = bs_class.player_base_data.cha_hp_price[bs_class.cha_player_data[id_n].hp_lv].ToString();
                }
            }
            else if (type == 1)
            {
                if (bs_class.cha_player_data[id_n].atk_lv < 20)
                {
                    cha_buy_atk_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].atk_step, bs_class.cha_player_data[id_n].atk_lv).ToString();
                    cha_buy_price_label.text = bs_class.player_base_data.cha_atk_price[bs_class.cha_player_data[id_n].atk_lv].ToString();
                }
            }
            else if (type == 2)
            {
                if (bs_class.cha_player_data[id_n].super_lv < 20)
                {
                    cha_buy_super_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].super_step, bs_class.cha_player_data[id_n].super_lv).ToString();
                    cha_buy_price_label.text = bs_class.player_base_data.cha_super_price[bs_class.cha_player_data[id_n].super_lv].ToString();
                }
            }
            else if (type == 3)
            {
                if (bs_class.cha_player_data[id_n].frag_lv < 20)
                {
                    cha_buy_hp_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].frag_step_hp, bs_class.cha_player_data[id_n].frag_lv).ToString();
                    cha_buy_atk_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].frag_step_atk, bs_class.cha_player_data[id_n].frag_lv).ToString();
                    cha_buy_super_add_label.text = "+" + get_step_point(bs_class.cha_base_data[id].frag_step_super, bs_class.cha_player_data[id_n].frag_lv).ToString();
                    cha_buy_price_label.text = bs_class.player_base_data.cha_frag_price[bs_class.cha_player_data[id_n].frag_lv].ToString();


                }
                // The icon swap and fragment balance are applied for type 3 even when the fragment
                // level is already 20.
                cha_buy_coin_icon[0].gameObject.SetActive(false);
                cha_buy_coin_icon[1].gameObject.SetActive(false);
                cha_buy_coin_tex[0].gameObject.SetActive(true);
                cha_buy_coin_tex[1].gameObject.SetActive(true);
                cha_buy_coin_tex[0].mainTexture = cha_coin_tex_all[id];
                cha_buy_coin_tex[1].mainTexture = cha_coin_tex_all[id];
                cha_buy_up_lv_add_label.text = "+2";
                cha_buy_owned_coin_label.text = bs_class.cha_player_data[id_n].frag_count.ToString();

            }
        }
    }

    /// <summary>
    /// Bonus of the next level from lv, in the same bands as get_cha_point: below 5 uses step[0],
    /// below 10 step[1], below 15 step[2], below 20 step[3], and 20 or more gives 0. For lv below
    /// 20 it equals get_cha_point(step, lv + 1) minus get_cha_point(step, lv).
    /// </summary>
    public int get_step_point(int[] step, int lv)
    {
        int num = 0;
        if (lv < 5)
        {
            num = step[0];
        }
        else if (lv < 10)
        {
            num = step[1];
        }
        else if (lv < 15)
        {
            num = step[2];
        }
        else if (lv < 20)
        {
            num = step[3];
        }
        return num;
    }

    /// <summary>
    /// The only limits checked here are a level below 20 and enough currency. The price is read at
    /// the level before the increment, subtracted locally, and then the level rises by one.
    /// </summary>
    private void buy_cha_upgrade()
    {
        int id = selected_cha;
        bool is_value_ok = false;
        int id_n = get_cha_id(id);

        if (id_n != 99)
        {
            if (selected_type == 0)
            {
                if (bs_class.cha_player_data[id_n].hp_lv < 20)
                {
                    if (bs_class.player_data.soul_stone >= bs_class.player_base_data.cha_hp_price[bs_class.cha_player_data[id_n].hp_lv])
                    {
                        bs_class.player_data.soul_stone -= bs_class.player_base_data.cha_hp_price[bs_class.cha_player_data[id_n].hp_lv];
                        bs_class.cha_player_data[id_n].hp_lv += 1;
                        is_value_ok = true;
                    }
                }
            }
            else if (selected_type == 1)
            {
                if (bs_class.cha_player_data[id_n].atk_lv < 20)
                {
                    if (bs_class.player_data.soul_stone >= bs_class.player_base_data.cha_atk_price[bs_class.cha_player_data[id_n].atk_lv])
                    {
                        bs_class.player_data.soul_stone -= bs_class.player_base_data.cha_atk_price[bs_class.cha_player_data[id_n].atk_lv];
                        bs_class.cha_player_data[id_n].atk_lv += 1;
                        is_value_ok = true;
                    }
                }
            }
            else if (selected_type == 2)
            {
                if (bs_class.cha_player_data[id_n].super_lv < 20)
                {
                    if (bs_class.player_data.soul_stone >= bs_class.player_base_data.cha_super_price[bs_class.cha_player_data[id_n].super_lv])
                    {
                        bs_class.player_data.soul_stone -= bs_class.player_base_data.cha_super_price[bs_class.cha_player_data[id_n].super_lv];
                        bs_class.cha_player_data[id_n].super_lv += 1;
                        is_value_ok = true;
                    }
                }
            }
            else if (selected_type == 3)
            {
                if (bs_class.cha_player_data[id_n].frag_lv < 20)
                {
                    if (bs_class.cha_player_data[id_n].frag_count >= bs_class.player_base_data.cha_frag_price[bs_class.cha_player_data[id_n].frag_lv])
                    {
                        bs_class.cha_player_data[id_n].frag_count -= bs_class.player_base_data.cha_frag_price[bs_class.cha_player_data[id_n].frag_lv];
                        bs_class.cha_player_data[id_n].frag_lv += 1;
                        is_value_ok = true;
                    }
                }
            }
            // Only a successful local purchase closes the panel and reports it; the server call
            // numbers types from 1, so hp is sent as 1 and fragment as 4.
            if (is_value_ok)
            {
                cha_buy_bar.SetActive(false);
                StartCoroutine(mainbar_net.net_cha_upgrade(selected_type + 1, id));
            }
        }
    }

    //-----------------------------------DAILY-----------------------------------

    public void refresh_daily()
    {
        if (bs_class.player_data.daily_mission != null)
        {
            daily_winten_label.text = bs_class.player_data.daily_mission.winner.ToString() + " / 10";
            daily_starplayer_label.text = bs_class.player_data.daily_mission.starplayer.ToString() + " / 10";
            daily_recharge_any_label.text = bs_class.player_data.daily_mission.recharge.ToString() + " / 1";

            daily_winten_progress.value = bs_class.player_data.daily_mission.winner / 10f;
            daily_starplayer_progress.value = bs_class.player_data.daily_mission.starplayer / 10f;
            daily_recharge_progress.value = bs_class.player_data.daily_mission.recharge / 1f;

            daily_winten_button.SetActive(false);
            daily_winten_collected_mark.SetActive(false);
            daily_starplayer_button.SetActive(false);
            daily_starplayer_collected_mark.SetActive(false);
            daily_recharge_any_button.SetActive(false);
            daily_recharge_any_collected_mark.SetActive(false);

            if (bs_class.player_data.daily_mission.winner >= 10)
            {
                if (bs_class.player_data.daily_mission.winner_collected > 0)
                {
                    daily_winten_collected_mark.SetActive(true);
                }
                else
                {
                    daily_winten_button.SetActive(true);
                }
            }
            if (bs_class.player_data.daily_mission.starplayer >= 10)
            {
                if (bs_class.player_data.daily_mission.starplayer_collected > 0)
                {
                    daily_starplayer_collected_mark.SetActive(true);
                }
                else
                {
                    daily_starplayer_button.SetActive(true);
                }
            }
            if (bs_class.player_data.daily_mission.recharge >= 1)
            {
                if (bs_class.player_data.daily_mission.recharge_collected > 0)
                {
                    daily_recharge_any_collected_mark.SetActive(true);
                }
                else
                {
                    daily_recharge_any_button.SetActive(true);
                }
            }
        }

        // The shop refresh runs even when mission data is missing.
        refresh_daily_shop();
    }

    public void refresh_daily_shop()
    {
        if (bs_class.player_data.daily_shop != null)
        {
            // Six slots are always walked: slots past the item count are hidden, and items already
            // bought are set up but hidden.
            for (int i = 0; i < 6; i++)
            {
                if (bs_class.player_data.daily_shop.item_all.Length > i)
                {
                    daily_item_all[i].setup_daily_item(bs_class.player_data.daily_shop.item_all[i]);
                    if (bs_class.player_data.daily_shop.item_all[i].bought > 0)
                    {
                        daily_item_all[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        daily_item_all[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    daily_item_all[i].gameObject.SetActive(false);
                }

            }
        }
    }

    /// <summary>
    /// Each reward id (0 winner, 1 star player, 2 recharge) is requested only when its target is
    /// reached and it is not yet collected; other ids do nothing.
    /// </summary>
    public void ui_collect_daily_reward(int id)
    {
        //winner
        if (id == 0)
        {
            if (bs_class.player_data.daily_mission.winner >= 10 && bs_class.player_data.daily_mission.winner_collected == 0)
            {
                StartCoroutine(mainbar_net.net_get_daily_reward(id));
            }
        }
        else if (id == 1)
        {
            if (bs_class.player_data.daily_mission.starplayer >= 10 && bs_class.player_data.daily_mission.starplayer_collected == 0)
            {
                StartCoroutine(mainbar_net.net_get_daily_reward(id));
            }
        }
        else if (id == 2)
        {
            if (bs_class.player_data.daily_mission.recharge >= 1 && bs_class.player_data.daily_mission.recharge_collected == 0)
            {
                StartCoroutine(mainbar_net.net_get_daily_reward(id));
            }
        }
    }

    public void ui_refresh_new_daily_shop()
    {
        // A shop refresh costs 15 gems, subtracted locally before the request starts; with fewer
        // gems nothing happens.
        if (bs_class.player_data.gem >= 15)
        {
            bs_class.player_data.gem -= 15;
            StartCoroutine(mainbar_net.net_refresh_daily_shop());
        }
    }

    public void ui_buy_daily_item(int id)
    {
        // coin_type picks the currency: 0 coins, 1 soul stones, 2 gems. The price is subtracted
        // locally and the request starts only if the balance covered it; any other type buys
        // nothing.
        int can_buy = 0;
        if (bs_class.player_data.daily_shop.item_all[id].coin_type == 0)
        {
            if (bs_class.player_data.coin >= bs_class.player_data.daily_shop.item_all[id].price)
            {
                bs_class.player_data.coin -= bs_class.player_data.daily_shop.item_all[id].price;
                can_buy = 1;
            }
        }
        else if (bs_class.player_data.daily_shop.item_all[id].coin_type == 1)
        {
            if (bs_class.player_data.soul_stone >= bs_class.player_data.daily_shop.item_all[id].price)
            {
                bs_class.player_data.soul_stone -= bs_class.player_data.daily_shop.item_all[id].price;
                can_buy = 1;
            }
        }
        else if (bs_class.player_data.daily_shop.item_all[id].coin_type == 2)
        {
            if (bs_class.player_data.gem >= bs_class.player_data.daily_shop.item_all[id].price)
            {
                bs_class.player_data.gem -= bs_class.player_data.daily_shop.item_all[id].price;
                can_buy = 1;
            }
        }

        if (can_buy > 0)
        {
            StartCoroutine(mainbar_net.net_buy_daily_item(id));
        }
    }
    //-----------------------------------设置-----------------------------------
    private void refresh_settings()
    {
        // The account error label is cleared on each refresh so an old message does not stay on
        // screen.
        setting_change_account_info_uilabel.text = string.Empty;

        // Missing settings are replaced with a new player_settings object before any field is
        // read.
        if (bs_class.player_data.player_settings == null)
        {
            bs_class.player_data.player_settings = new player_settings();
        }
        // For music and sound, 0 means ON and any other value OFF.
        if (bs_class.player_data.player_settings.music == 0)
        {
            setting_music_uilabel.text = "ON";
        }
        else
        {
            setting_music_uilabel.text = "OFF";
        }
        if (bs_class.player_data.player_settings.sound == 0)
        {
            setting_sound_uilabel.text = "ON";
        }
        else
        {
            setting_sound_uilabel.text = "OFF";
        }

        if (bs_class.player_data.player_settings.graphic == 0)
        {
            setting_graphic_uilabel.text = "ULTRA";
        }
        else if (bs_class.player_data.player_settings.graphic == 1)
        {
            setting_graphic_uilabel.text = "HIGH";
        }
        else if (bs_class.player_data.player_settings.graphic == 2)
        {
            setting_graphic_uilabel.text = "MIDDLE";
        }
        else if (bs_class.player_data.player_settings.graphic == 3)
        {
            setting_graphic_uilabel.text = "LOW";
        }
        else if (bs_class.player_data.player_settings.graphic == 4)
        {
            setting_graphic_uilabel.text = "VERYLOW";
        }

        // Each refresh reapplies fullscreen resolution from the native size: HIGH uses it as is,
        // MIDDLE 75% and LOW 50%, so 1920×1080 becomes 1440×810 at MIDDLE. A value outside 0-2
        // changes neither label nor resolution.
        if (bs_class.player_data.player_settings.reslution == 0)
        {
            setting_reslution_uilabel.text = "HIGH";
            Screen.SetResolution(d_width, d_height, true);
        }
        else if (bs_class.player_data.player_settings.reslution == 1)
        {
            setting_reslution_uilabel.text = "MIDDLE";
            Screen.SetResolution((int)Mathf.Round(d_width * 0.75f),
                (int)Mathf.Round(d_height * 0.75f), true);
        }
        else if (bs_class.player_data.player_settings.reslution == 2)
        {
            setting_reslution_uilabel.text = "LOW";
            Screen.SetResolution((int)Mathf.Round(d_width * 0.5f),
                (int)Mathf.Round(d_height * 0.5f), true);
        }
        // control indexes both the texture and the title arrays; ui_switch_control keeps it at 0
        // or 1.
        setting_control_texture.mainTexture = setting_all_control_tex[bs_class.player_data.player_settings.control];
        setting_control_uilabel.text = setting_control_title_all[bs_class.player_data.player_settings.control];

        setting_account_uilabel.text = bs_class.player_id.ToString();

        if (show_password == 0)
        {
            setting_password_uilabel.text = "******";
        }
        else
        {
            setting_password_uilabel.text = bs_class.player_password;
        }
        setting_name_uilabel.text = bs_class.player_name;

    }

    /// <summary>
    /// Type 0 toggles music and notifies the audio controller at once; any other type toggles sound
    /// effects. Either change waits for the next tab switch to be saved.
    /// </summary>
    void ui_switch_soundmusic(int type)
    {
        if (type == 0)
        {
            if (bs_class.player_data.player_settings.music == 0)
            {
                bs_class.player_data.player_settings.music = 1;
            }
            else
            {
                bs_class.player_data.player_settings.music = 0;
            }
            audio_con.a.change_music();
        }
        else
        {
            if (bs_class.player_data.player_settings.sound == 0)
            {
                bs_class.player_data.player_settings.sound = 1;
            }
            else
            {
                bs_class.player_data.player_settings.sound = 0;
            }
        }
        setting_changed = 1;
        refresh_settings();
    }

    /// <summary>
    /// Cycles through the five graphic levels 0 to 4, wrapping back to 0.
    /// </summary>
    void ui_switch_graphic()
    {

        bs_class.player_data.player_settings.graphic += 1;
        if (bs_class.player_data.player_settings.graphic >= 5)
        {
            bs_class.player_data.player_settings.graphic = 0;
        }
        refresh_settings();
        setting_changed = 1;

    }

    /// <summary>
    /// Cycles through the three resolution presets 0 to 2; refresh_settings applies the new size
    /// straight away.
    /// </summary>
    void ui_switch_reslution()
    {
        bs_class.player_data.player_settings.reslution += 1;
        if (bs_class.player_data.player_settings.reslution >= 3)
        {
            bs_class.player_data.player_settings.reslution = 0;
        }
        refresh_settings();
        setting_changed = 1;
    }

    /// <summary>
    /// Flips between control schemes 0 and 1; any value of 1 or more returns to 0.
    /// </summary>
    void ui_switch_control()
    {
        if (bs_class.player_data.player_settings.control < 1)
        {
            bs_class.player_data.player_settings.control += 1;
        }
        else
        {
            bs_class.player_data.player_settings.control = 0;
        }
        refresh_settings();
        setting_changed = 1;
    }

    /// <summary>
    /// The button reads HIDE while the password is visible and SHOW while it is masked.
    /// </summary>
    void ui_showoff_password()
    {
        if (show_password == 0)
        {
            show_password = 1;
            setting_show_password_uilabel.text = "HIDE";
        }
        else
        {
            show_password = 0;
            setting_show_password_uilabel.text = "SHOW";
        }
        refresh_settings();
    }

    /// <summary>
    /// Requires at least 50 gems and a non-empty name; the panel closes and the input clears once
    /// the request has started.
    /// </summary>
    void ui_change_name()
    {
        if (bs_class.player_data.gem >= 50)
        {
            if (setting_change_name_input_uilabel.text != string.Empty)
            {
                StartCoroutine(mainbar_net.net_change_name(setting_change_name_input_uilabel.text));
                setting_change_name_bar.SetActive(false);
                setting_change_name_input_uilabel.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Both entries must match and be non-empty; otherwise the request is not sent and the warning
    /// is shown.
    /// </summary>
    void ui_change_password()
    {
        setting_change_password_warning_uilabel.text = string.Empty;
        if (setting_change_password_input_uilabel.text == setting_change_password_reenter_uilabel.text
            && setting_change_password_input_uilabel.text != string.Empty)
        {
            StartCoroutine(mainbar_net.net_change_password(setting_change_password_input_uilabel.text));
            setting_change_password_bar.SetActive(false);
            setting_change_password_input_uilabel.text = string.Empty;
            setting_change_password_reenter_uilabel.text = string.Empty;
        }
        else
        {
            setting_change_password_warning_uilabel.text = "PASSWORDS WRONG!";
        }
    }

    /// <summary>
    /// int.Parse throws if the account text is not a whole number; the button hide has already
    /// started by then, but the login request is not sent.
    /// </summary>
    void ui_login_other_account()
    {
        setting_change_account_info_uilabel.text = string.Empty;
        if (setting_login_account_uilabel.text != string.Empty
            && setting_login_password_uilabel.text != string.Empty)
        {
            StartCoroutine(reset_login_button());
            StartCoroutine(mainbar_net.net_login_other_account(int.Parse(setting_login_account_uilabel.text), setting_login_password_uilabel.text));
        }
    }

    /// <summary>
    /// Hides the login button for three seconds, so repeated taps in that window cannot start
    /// another login.
    /// </summary>
    public IEnumerator reset_login_button()
    {
        login_button.SetActive(false);
        yield return new WaitForSeconds(3f);
        login_button.SetActive(true);
    }

    /// <summary>
    /// Writes a message into the shared account-error label that refresh_settings clears.
    /// </summary>
    void mainbar_setting_relogin_info(string info)
    {
        setting_change_account_info_uilabel.text = info;
    }

    //-----------------------------------RANK-----------------------------------
    void ui_get_rank()
    {


        // The rank panel is put into its waiting state before the request starts.
        rank_bar.wait_refresh();
        StartCoroutine(mainbar_net.net_get_rank());
    }

    void mainbar_refresh_rank()
    {
        // The list shown by rank_bar is replaced with the latest received ranking before it
        // redraws.
        bs_class.rank_data_show = bs_class.rank_data;
        rank_bar.refresh_rank();
    }

    //-----------------------------------SHOP-----------------------------------
    private void refresh_shop()
    {
    }

    private void refresh_chat()
    {

    }

    private void refresh_news()
    {

    }

    /// <summary>
    /// Redraws every panel that network results can change: buy and upgrade panels, character
    /// detail, currencies, daily data and settings.
    /// </summary>
    public void mainbar_refresh_net()
    {
        refresh_cha_upgrade_buy(selected_type);
        refresh_cha_upgrade(selected_cha);
        refresh_cha(selected_cha);
        refresh_player();
        // Turning the character list off and on again runs the OnDisable and OnEnable callbacks of
        // its components, so any list that rebuilds itself on enable picks up the new data.
        select_cha_bar.SetActive(false);
        select_cha_bar.SetActive(true);
        refresh_daily();
        refresh_settings();
    }

    /// <summary>
    /// The login scene is opened through the same loading scene as every other scene change here.
    /// </summary>
    public void mainbar_need_restart()
    {
        load_scene("login");
    }
    public void load_scene(string scenename)
    {
        // The target name is stored in the static loading.scenename before the scene named loading
        // is opened.
        loading.scenename = scenename;
        SceneManager.LoadScene("loading");
    }

    /// <summary>
    /// Linear search of the owned list for the entry with this catalogue id; returns its index, or
    /// 99 when the player does not own that character, which every caller checks before indexing
    /// cha_player_data.
    /// </summary>
    int get_cha_id(int id)
    {
        int id_n = 99;
        for (int i = 0; i < bs_class.cha_player_data.Length; i++)
        {

            if (bs_class.cha_player_data[i].id == id)
            {
                id_n = i;
                break;
            }
        }
        return id_n;
    }
}

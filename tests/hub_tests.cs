/*
 * Drives the game through text commands to host.run_command and reads the results back from
 * host.screen() lines, scene names, PlayerPrefs and the server's JSON data file, so each online
 * test checks both the UI and what was saved. Online tests seed a temporary data file through
 * account(), start a server on it with online(), boot or enter the hub, and always stop the server
 * in finally. Tests that need fixed or broken replies use replying() instead, an HttpListener that
 * answers set bodies per path. The rule tests build the hub scene from offline_hub's hand-set
 * bs_class data and call mainbar and shop_bar members directly or through SendMessage. Much of the
 * state is static (bs_class, PlayerPrefs, logo_con, the replies table, Console.Out), so every test
 * begins with boot, game.enter_hub or offline_hub, which reset it before a scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Start, login and the hub's jobs, played through the host's commands against the server stand-in;
// then the rules these jobs rest on, on a hub built without a server.
public class hub_tests
{
    // ---------------------------------------------------------------- helpers

    // An account as a hand-made data file holds it; `player` adds player_data fields.
    static string account(int id, string pw, string player = "", string chas = "{\"id\":0}")
    {
        // The JSON is built by concatenation, so pw and player go in unescaped. player must begin
        // with a comma because it is appended after soul_stone, as in ",\"gem\":200". chas is the
        // body of the cha_player_data array, and passing "" gives an account with no characters,
        // which the busy test relies on. day is always today's date.
        return "{\"id\":" + id + ",\"password\":\"" + pw + "\",\"name\":\"P" + id + "\",\"day\":\"" + DateTime.Now.ToString("yyyy-MM-dd")
            + "\",\"player_data\":{\"coin\":500,\"gem\":100,\"soul_stone\":200" + player + "},\"cha_player_data\":[" + chas + "]}";
    }

    // The server stand-in on free ports with a data file holding these accounts.
    static server online(params string[] accounts)
    {
        // A random temp file name gives each test its own data file, so accounts written by one
        // test never reach another.
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(file, "{\"accounts\":[" + string.Join(",", accounts) + "]}");
        // The zero port arguments leave the choice to server.start; the ports actually used are
        // read back from s on the next lines.
        server s = server.start(0, 0, 0, file);
        // The trailing slash matters because addresses are formed by appending a path, such as
        // "update" in the OpenURL checks.
        bs_class.server_url = "http://127.0.0.1:" + s.http_port + "/";
        bs_class.lobby_port = s.lobby_port;
        return s;
    }

    // The host started anew on a device that stores this account (0: a new device).
    static void boot(int id = 0, string pw = "")
    {
        // The static game state is cleared and the commands are registered again before anything
        // from the last test can show.
        game.fresh();
        host.register_all();
        logo_con.tried_time = 0;
        logo_con.isnew = false;
        // The cached rank list is emptied so that a list fetched in an earlier test is never
        // shown.
        bs_class.rank_data = new rank_data[0];
        // With id 0 nothing is written to PlayerPrefs, so the device counts as new and the flow
        // goes to login rather than start.
        if (id > 0)
        {
            PlayerPrefs.SetInt("account_id", id);
            PlayerPrefs.SetString("password", pw);
        }
        // Loading "manager" starts the startup flow, whose later scenes (start, login, loading,
        // setname, busy, mainbar) are what the tests wait on.
        Engine.load_scene("manager");
    }

    // A known device: start screen, log in, hub.
    static void enter_as(int id, string pw)
    {
        boot(id, pw);
        // The login button appears only once the start screen is ready, so the click below is
        // never sent to a half-built screen.
        Assert.True(shows("login_button: LOGIN"));
        cmd("button ui_login");
        game.wait_for_scene("mainbar", 10);
    }

    // The scenes passed through, frame by frame in real time, until another scene `end` is loaded.
    static string scenes_until(string end, float seconds = 10)
    {
        // The loop ends only when end is current and at least one other scene has been recorded,
        // so a run that starts in end still waits for a reload. For example, starting in mainbar
        // it yields "mainbar loading login loading mainbar". Each pass advances 0.02 seconds of
        // game time, and at most seconds worth of passes run.
        string seen = Engine.scene_name;
        for (float t = 0; t < seconds && !(Engine.scene_name == end && seen.Contains(" ")); t += 0.02f)
        {
            cmd("wait 0.02");
            // A name is appended only when it differs from the last one recorded, so a scene that
            // stays loaded across many frames is listed once.
            seen += seen.EndsWith(Engine.scene_name) ? "" : " " + Engine.scene_name;
        }
        // One more step lets the end scene run its first frame before the caller reads its state.
        cmd("wait 0.02");
        return seen;
    }

    static void cmd(string line) => host.run_command(line);

    /// <summary>
    /// Polls the screen text for up to seconds and returns false rather than failing, so callers
    /// can either assert on it or just wait.
    /// </summary>
    static bool shows(string text, float seconds = 5) => game.wait_for(() => host.screen().Contains(text), seconds);

    static void see(string text) => Assert.True(shows(text), "not shown: " + text + "\n" + host.screen());

    /// <summary>
    /// activeInHierarchy is false for an object under a hidden panel even when its own flag is on;
    /// the tests that need the object's own flag read activeSelf instead.
    /// </summary>
    static bool active(string name) => find(name).activeInHierarchy;

    static GameObject find(string name)
    {
        // Inactive objects are searched too, and the first match in root order wins; null comes
        // back when no object has the name.
        foreach (GameObject r in Engine.roots())
        {
            GameObject g = r.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(o => o.name == name);
            if (g != null)
            {
                return g;
            }
        }
        return null;
    }

    /// <summary>
    /// The file is read again on every call, so the result shows whatever the server has written so
    /// far. Tests that depend on a save made later poll it with wait_for.
    /// </summary>
    static JToken stored(server s, int n = 0) => JObject.Parse(File.ReadAllText(s.data_file))["accounts"][n];

    // Runs body with standard output captured, returns what was printed.
    static string printed(Action body)
    {
        // The engine's OpenURL calls appear as printed "OpenURL: ..." lines, so capturing standard
        // output is how the tests see which link was opened.
        TextWriter old = Console.Out;
        StringWriter sw = new StringWriter();
        Console.SetOut(sw);
        try
        {
            body();
        }
        finally
        {
            // Restoring in finally keeps output going to the console even when body throws or an
            // assertion inside it fails.
            Console.SetOut(old);
        }
        return sw.ToString();
    }

    // A game server that answers each address with the body set here for it, and the rest with "error".
    static readonly Dictionary<string, string> replies = new Dictionary<string, string>();

    /// <summary>
    /// The replies table is static and shared with the listener thread; its keys are request paths
    /// without slashes, such as "bs_check_server.php".
    /// </summary>
    static HttpListener replying()
    {
        // Clearing first keeps replies set by an earlier test from answering this one.
        replies.Clear();
        HttpListener l = new HttpListener();
        // A fresh free port becomes the game's server address, so every request from the game
        // reaches this listener.
        bs_class.server_url = "http://127.0.0.1:" + game.free_port() + "/";
        l.Prefixes.Add(bs_class.server_url);
        l.Start();
        // A background thread does not keep the test process alive. Once l.Stop runs, GetContext
        // throws, the empty catch swallows it, and the loop ends because IsListening is false.
        new Thread(() =>
        {
            while (l.IsListening)
            {
                try
                {
                    HttpListenerContext c = l.GetContext();
                    string r;
                    // The path is trimmed of slashes, so "/bs_get_rank.php" looks up
                    // "bs_get_rank.php"; any path without an entry gets the body "error".
                    byte[] b = Encoding.UTF8.GetBytes(replies.TryGetValue(c.Request.Url.AbsolutePath.Trim('/'), out r) ? r : "error");
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
                catch
                {
                }
            }
        }) { IsBackground = true }.Start();
        return l;
    }

    // ---------------------------------------------------------------- start and login

    [Fact]
    public void a_new_device_goes_to_login_gets_a_random_password_and_names_itself_into_the_hub()
    {
        server s = online();
        try
        {
            boot();
            // With no stored account the flow must reach login within one second and then setname
            // once the new account is made.
            Assert.True(game.run_until(() => Engine.scene_name == "login", 1));
            game.wait_for_scene("setname", 10);
            // The generated password has five characters, all from the given set, and the next
            // line checks that the server stored the same one.
            Assert.Matches("^[a-hjkmnpqrtw-z2346-9]{5}$", PlayerPrefs.GetString("password"));
            Assert.Equal(PlayerPrefs.GetString("password"), (string)stored(s)["password"]);
            // Before a name is typed, the default name is "PLAYER" followed by the new account id.
            see("name_label: PLAYER" + PlayerPrefs.GetInt("account_id"));
            cmd("type name_label Hero");
            cmd("button ui_set_name");
            game.wait_for_scene("mainbar", 10);
            // Bar 4 is the settings bar, where the chosen name and the password are shown.
            cmd("button select_bar 4");
            see("setting_name_uilabel: Hero");
            Assert.Equal("Hero", (string)stored(s)["name"]);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void a_known_device_starts_at_start_where_a_wrong_password_is_marked_and_the_right_one_enters_the_hub()
    {
        server s = online(account(1001, "abcde"));
        try
        {
            boot(1001, "abcde");
            // A device that stores an account starts at the start screen, with the id shown and
            // the password masked.
            game.wait_for_scene("start", 3);
            see("account_label: 1001");
            Assert.Contains("password_label: ******", host.screen());
            Assert.DoesNotContain("wrong_mark", host.screen());
            // A wrong password only shows the wrong mark, and the play-as-new question dismissed
            // with "no" leaves the screen as it was.
            cmd("type password_input nope");
            cmd("button ui_login");
            see("wrong_mark: WRONG ACCOUNT OR PASSWORD");
            cmd("button ui_playasnew");
            see("suernew_bar: START AGAIN AS A NEW PLAYER?");
            cmd("button ui_newno");
            Assert.DoesNotContain("suernew_bar", host.screen());
            cmd("type password_input abcde");
            cmd("button ui_login");
            // A right password goes through loading and login before the hub, and the hub then
            // shows the account's 500 coins.
            Assert.Equal("start loading login loading mainbar", scenes_until("mainbar"));
            Assert.Equal(1001, bs_class.player_id);
            see("player_coin_label: 500");
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void play_as_new_on_the_start_screen_makes_a_new_account()
    {
        server s = online(account(1001, "abcde"));
        try
        {
            boot(1001, "abcde");
            see("playasnew_button: PLAY AS NEW");
            cmd("button ui_playasnew");
            cmd("button ui_newyes");
            game.wait_for_scene("setname", 10);
            // With only account 1001 stored, the new account gets 1002, and both PlayerPrefs and
            // bs_class switch to it.
            Assert.Equal(1002, PlayerPrefs.GetInt("account_id"));
            Assert.Equal(1002, bs_class.player_id);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void an_old_client_is_sent_to_the_update_link_and_a_bad_login_reply_goes_to_busy()
    {
        server s = online(account(1001, "abcde"), account(1002, "abcde", "", ""));
        // game_version is static on server, so it is saved here and restored in finally for the
        // tests that follow.
        string version = server.game_version;
        try
        {
            // With the server's version set to "2", the client is treated as out of date and the
            // update bar replaces the login button.
            server.game_version = "2";
            string link = "OpenURL: http://127.0.0.1:" + s.http_port + "/update";
            string outp = printed(() =>
            {
                boot(1001, "abcde");
                see("update_bar: A NEW VERSION IS OUT");
                Assert.DoesNotContain("login_button", host.screen());
                cmd("button ui_update");
            });
            Assert.Contains(link, outp);
            outp = printed(() =>
            {
                // A new device meets the same check: it stays on login and opens the same update
                // link by itself. wait_for with a condition that is never true serves as a plain
                // 1.5 second wait.
                boot();
                game.wait_for(() => false, 1.5f);
            });
            Assert.Contains(link, outp);
            Assert.Equal("login", Engine.scene_name);

            // The version is put back first, so the busy case below passes the version check and
            // fails only on its login reply.
            server.game_version = version;
            enter_busy(1002);
        }
        finally
        {
            server.game_version = version;
            s.stop();
        }
    }

    // An account without characters passes the start screen but its login reply is bad.
    static void enter_busy(int id)
    {
        // Account 1002 is seeded with an empty character list, which leaves its login reply
        // unusable and sends the flow to busy.
        boot(id, "abcde");
        see("login_button: LOGIN");
        cmd("button ui_login");
        game.wait_for_scene("busy", 10);
    }

    [Fact]
    public void a_failed_server_check_goes_to_busy_and_a_failed_login_shows_the_buttons_again()
    {
        // Nothing listens on this free port, so the server check fails and the flow goes to busy.
        bs_class.server_url = "http://127.0.0.1:" + game.free_port() + "/";
        boot(1001, "abcde");
        game.wait_for_scene("busy", 10);
        // The listener answers "error" to every path here, so the server check fails again and the
        // flow again goes to busy.
        HttpListener l = replying();
        try
        {
            boot(1001, "abcde");
            game.wait_for_scene("busy", 10);
            // With the check answered ok, the start screen appears. Each login reply in the loop,
            // a plain "error" or an account_id of 0, must bring the buttons back with no loading
            // mark and the flow still on start.
            replies["bs_check_server.php"] = "{\"type\":\"ok\"}";
            boot(1001, "abcde");
            foreach (string reply in new[] { "error", "{\"account_id\":0}" })
            {
                replies["bs_login_other_account.php"] = reply;
                see("login_button: LOGIN");
                cmd("button ui_login");
                // The buttons are hidden right after the click, while the login request is
                // pending.
                Assert.DoesNotContain("login_button", host.screen());
                see("login_button: LOGIN");
                Assert.Contains("playasnew_button: PLAY AS NEW", host.screen());
                Assert.DoesNotContain("loading_mark", host.screen());
            }
            Assert.Equal("start", Engine.scene_name);
        }
        finally
        {
            l.Stop();
        }
    }

    // ---------------------------------------------------------------- hub

    [Fact]
    public void hub_home_shows_the_player_the_arena_rank_an_event_and_the_countdowns_and_switches_bars()
    {
        // The single character holds 120 trophies, which the home bar shows as the player's trophy
        // count.
        server s = online(account(1001, "abcde", "", "{\"id\":0,\"trophy\":120}"));
        try
        {
            enter_as(1001, "abcde");
            string sc = host.screen();
            // The progress bar is trophies over the shown target: 120 / 200 = 0.6.
            foreach (string line in new[] { "player_lv_label: LV.1", "player_trophy_label: 120", "player_coin_label: 500", "player_gem_label: 100",
                "player_soul_label: 200", "arena_rank_label: ARENA RANK 3", "arena_trophy_label: 120 / 200", "progressbar: 0.6" })
            {
                Assert.Contains(line, sc);
            }
            // Choosing event 2 fills in its detail and also sets scene_manager.game_mode to 2.
            cmd("button refresh_event_detail 2");
            sc = host.screen();
            Assert.Contains("event_detail_mode: FIRE MODE", sc);
            Assert.Contains("event_detail_coin: 0/100", sc);
            Assert.Contains("event_detail_info: Be the last one standing.", sc);
            Assert.Equal(2, scene_manager.game_mode);
            // Waiting over a second lets the event countdown tick into the hh : mm : ss form.
            cmd("wait 1.1");
            Assert.Matches("event_detail_time: \\d\\d : \\d\\d : \\d\\d", host.screen());

            // Bar 3 shows the daily panel, hides the event panel and moves the glow from button 0
            // to button 3.
            cmd("button select_bar 3");
            Assert.True(active("panel_daily") && !active("panel_event") && active("main_button_glow_3") && !active("main_button_glow_0"));
            Assert.Matches("daily_mission_time_label: \\d\\d : \\d\\d : \\d\\d", host.screen());
            Assert.Matches("daily_shop_time_label: \\d\\d : \\d\\d : \\d\\d", host.screen());

            // The first escape opens the quit bar, the second closes it, and the third opens it
            // again for the quit button.
            cmd("key escape");
            cmd("wait 0.1");
            see("quit_bar: QUIT THE GAME?");
            cmd("key escape");
            cmd("wait 0.1");
            Assert.DoesNotContain("quit_bar", host.screen());
            cmd("key escape");
            cmd("wait 0.1");
            cmd("button ui_quitgame");
            Assert.True(Engine.quit);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void characters_show_count_stats_upgrade_caps_and_locks_and_upgrades_are_paid_in_soul_stones_or_fragments()
    {
        // The account owns characters 0 and 2 out of three; character 0 has hp level 10 and 30
        // fragments.
        server s = online(account(1001, "abcde", "", "{\"id\":0,\"trophy\":120,\"hp_lv\":10,\"frag_count\":30},{\"id\":2}"));
        try
        {
            enter_as(1001, "abcde");
            cmd("button select_bar 1");
            see("cha_list_label: 2/3");
            // The character at list index 1 shows its hp and has no upgrade button.
            cmd("button select_cha 1");
            Assert.Contains("cha_d_hp_label: 1200", host.screen());
            Assert.False(active("upgrade_button"));
            cmd("button select_cha 0");
            string sc = host.screen();
            foreach (string line in new[] { "cha_d_name_label: CHA_0", "cha_d_trophy_label: 120", "cha_d_up_lv_label: 10", "cha_d_hp_label: 2100",
                "cha_d_atk_label: 320", "cha_d_super_label: 500" })
            {
                Assert.Contains(line, sc);
            }
            cmd("button refresh_cha_upgrade");
            // With 120 trophies only the first trophy lock opens. The hp upgrade button is hidden
            // because hp has reached level 10, while the three other upgrade buttons show.
            Assert.Equal(new[] { false, true, true }, Enumerable.Range(0, 3).Select(i => active("cha_up_trophy_lock_" + i)));
            Assert.Equal(new[] { false, true, true, true }, Enumerable.Range(0, 4).Select(i => active("cha_up_upgrade_button_" + i)));
            // One filled point shows per hp level, so 10 points for hp_lv 10.
            Assert.Equal(10, find("point_con_hp").GetComponent<point_con>().points.Count(p => p.activeSelf));

            // Upgrade type 1 is attack: it costs 20 soul stones out of the 200 owned, and attack
            // rises from 320 to 328.
            cmd("button refresh_cha_upgrade_buy 1");
            sc = host.screen();
            Assert.Contains("cha_buy_price_label: 20", sc);
            Assert.Contains("cha_buy_atk_add_label: +8", sc);
            Assert.Contains("cha_buy_owned_coin_label: 200", sc);
            cmd("button buy_cha_upgrade");
            see("player_soul_label: 180");
            Assert.Equal(1, (int)stored(s)["cha_player_data"][0]["atk_lv"]);
            Assert.True(shows("cha_up_atk_label: 328"));

            // Upgrade type 3 is paid in fragments: 5 out of 30, leaving 25, while soul stones stay
            // at 180.
            cmd("button refresh_cha_upgrade_buy 3");
            sc = host.screen();
            Assert.Contains("cha_buy_price_label: 5", sc);
            Assert.Contains("cha_buy_up_lv_add_label: +2", sc);
            Assert.Contains("cha_buy_owned_coin_label: 30", sc);
            cmd("button buy_cha_upgrade");
            Assert.True(game.wait_for(() => (int)stored(s)["cha_player_data"][0]["frag_lv"] == 1, 5));
            see("cha_buy_owned_coin_label: 25");
            Assert.Equal(180, (int)stored(s)["player_data"]["soul_stone"]);
            Assert.Equal(25, bs_class.cha_player_data[0].frag_count);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void a_reached_daily_mission_reward_is_collected_once()
    {
        // winner has reached 10 of 10 and starplayer only 3 of 10, so only the first reward can be
        // collected.
        server s = online(account(1001, "abcde", ",\"daily_mission\":{\"winner\":10,\"starplayer\":3}"));
        try
        {
            enter_as(1001, "abcde");
            cmd("button select_bar 3");
            see("daily_winten_label: 10 / 10");
            string sc = host.screen();
            Assert.Contains("daily_starplayer_label: 3 / 10", sc);
            Assert.Contains("daily_winten_button: COLLECT", sc);
            Assert.DoesNotContain("daily_starplayer_button", sc);
            // Collecting adds 200 coins (500 to 700), hides the button, shows the collected mark
            // and stores winner_collected as 1.
            cmd("button ui_collect_daily_reward 0");
            see("player_coin_label: 700");
            Assert.DoesNotContain("daily_winten_button", host.screen());
            Assert.True(active("daily_winten_collected_mark"));
            Assert.Equal(1, (int)stored(s)["player_data"]["daily_mission"]["winner_collected"]);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void the_daily_shop_sells_an_item_and_refreshes_for_15_gems()
    {
        server s = online();
        try
        {
            game.enter_hub();
            cmd("button select_bar 3");
            // Item 2 has coin type 2 and is paid in gems; buying it costs its price in gems and
            // adds twenty times that price in coins.
            daily_item item = bs_class.player_data.daily_shop.item_all[2];
            Assert.Equal(2, item.coin_type);
            Assert.Equal(6, host.screen().Split('\n').Count(l => l.StartsWith("price_label")));
            cmd("button ui_buy_daily_item 2");
            see("player_gem_label: " + (100 - item.price));
            see("player_coin_label: " + (500 + item.price * 20));
            Assert.False(active("daily_item_2"));
            // A bought item is hidden, so the six price labels drop to five.
            Assert.Equal(5, host.screen().Split('\n').Count(l => l.StartsWith("price_label")));

            // A refresh costs 15 gems, so gems go from 100 - price to 85 - price, and every item
            // shows again with bought reset to 0.
            cmd("button ui_refresh_new_daily_shop");
            see("player_gem_label: " + (85 - item.price));
            Assert.True(game.wait_for(() => active("daily_item_2"), 5));
            Assert.Equal(6, host.screen().Split('\n').Count(l => l.StartsWith("price_label")));
            Assert.All(bs_class.player_data.daily_shop.item_all, i => Assert.Equal(0, i.bought));
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void settings_switch_and_are_saved_on_the_next_bar_switch()
    {
        server s = online();
        try
        {
            game.enter_hub();
            cmd("button select_bar 4");
            // The defaults read HIGH graphics and MIDDLE resolution at a screen width of 1440; one
            // resolution step down makes it 960.
            see("setting_graphic_uilabel: HIGH");
            Assert.Contains("setting_reslution_uilabel: MIDDLE", host.screen());
            Assert.Equal(1440, Screen.width);
            foreach (string b in new[] { "ui_switch_soundmusic 0", "ui_switch_soundmusic 1", "ui_switch_graphic", "ui_switch_reslution", "ui_switch_control", "ui_showoff_password" })
            {
                cmd("button " + b);
            }
            string sc = host.screen();
            foreach (string line in new[] { "setting_music_uilabel: OFF", "setting_sound_uilabel: OFF", "setting_graphic_uilabel: MIDDLE", "setting_reslution_uilabel: LOW",
                "setting_control_uilabel: TAP", "setting_show_password_uilabel: HIDE", "setting_password_uilabel: " + PlayerPrefs.GetString("password") })
            {
                Assert.Contains(line, sc);
            }
            Assert.Equal(960, Screen.width);
            // After half a second the stored graphic value is still the old one, because settings
            // are saved only on the next bar switch.
            cmd("wait 0.5");
            Assert.Equal(1, (int)stored(s)["player_data"]["player_settings"]["graphic"]);
            cmd("button select_bar 0");
            Assert.True(game.wait_for(() => (int)stored(s)["player_data"]["player_settings"]["graphic"] == 2, 5));
            // The stored settings are compared as compact JSON, so both the key order and every
            // value are checked.
            Assert.Equal("{\"music\":1,\"sound\":1,\"graphic\":2,\"reslution\":2,\"control\":1}",
                stored(s)["player_data"]["player_settings"].ToString(Newtonsoft.Json.Formatting.None));
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void the_account_settings_change_name_and_password_and_log_in_another_account()
    {
        server s = online(account(1001, "abcde"), account(1002, "bbbbb"));
        try
        {
            enter_as(1001, "abcde");
            cmd("button select_bar 4");
            cmd("type setting_change_name_input_uilabel Neo");
            // A name change costs 50 gems, on screen and in the data file alike.
            cmd("button ui_change_name");
            see("setting_name_uilabel: Neo");
            see("player_gem_label: 50");
            Assert.Equal(50, (int)stored(s)["player_data"]["gem"]);

            cmd("type setting_change_password_input_uilabel x1");
            cmd("type setting_change_password_reenter_uilabel x2");
            // Passwords that differ show a warning and change nothing; a matching pair is saved
            // both to PlayerPrefs and to the server.
            cmd("button ui_change_password");
            Assert.Contains("setting_change_password_warning_uilabel: PASSWORDS WRONG!", host.screen());
            cmd("type setting_change_password_reenter_uilabel x1");
            cmd("button ui_change_password");
            Assert.True(game.wait_for(() => PlayerPrefs.GetString("password") == "x1", 5));
            Assert.Equal("x1", (string)stored(s)["password"]);

            cmd("type setting_login_account_uilabel 1002");
            cmd("type setting_login_password_uilabel nope");
            // A wrong password and an unknown account each show their own message, after which the
            // login button returns within four seconds.
            cmd("button ui_login_other_account");
            see("setting_change_account_info_uilabel: PASSWORD WRONG!");
            Assert.True(shows("login_button: LOGIN", 4));
            cmd("type setting_login_account_uilabel 999");
            cmd("button ui_login_other_account");
            see("setting_change_account_info_uilabel: ACCOUNT WRONG!");
            Assert.True(shows("login_button: LOGIN", 4));
            cmd("type setting_login_account_uilabel 1002");
            cmd("type setting_login_password_uilabel bbbbb");
            cmd("button ui_login_other_account");
            // Logging in to another account reloads through loading and login back to the hub, now
            // as 1002.
            Assert.Equal("mainbar loading login loading mainbar", scenes_until("mainbar"));
            Assert.Equal(1002, bs_class.player_id);
            cmd("button select_bar 4");
            see("setting_name_uilabel: P1002");
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void the_rank_list_opens_a_players_profile_and_the_own_profile_opens()
    {
        // Account 1001 has 300 trophies and two characters, account 1002 has 50 trophies and one
        // character.
        server s = online(account(1001, "abcde", "", "{\"id\":0,\"trophy\":300},{\"id\":1}"), account(1002, "abcde", "", "{\"id\":0,\"trophy\":50}"));
        try
        {
            enter_as(1002, "abcde");
            cmd("button select_bar 6");
            cmd("button ui_get_rank");
            // Rank rows are named "000", "001", and so on; with two players the third row stays
            // hidden.
            Assert.True(game.wait_for(() => find("000").activeSelf, 5));
            rank_button top = find("000").GetComponent<rank_button>();
            Assert.Equal(new[] { "1", "P1001", "300" }, new[] { top.rank_label.text, top.name_label.text, top.trophy_label.text });
            Assert.Equal("P1002", find("001").GetComponent<rank_button>().name_label.text);
            Assert.False(find("002").activeSelf);
            rank_bar r = find("rank_bar").GetComponent<rank_bar>();
            // The own-rank bar shows the logged-in player, 1002, in second place.
            Assert.Equal(new[] { "2", "P1002", "50" }, new[] { r.rank_label.text, r.name_label.text, r.trophy_label.text });

            // Clicking a row opens that player's profile, and the own-profile button opens 1002's.
            cmd("click 000");
            see("player_name_label: P1001");
            string sc = host.screen();
            Assert.Contains("total_trophy_label: 300", sc);
            Assert.Contains("cha_count_label: 2 / 3", sc);
            cmd("button ui_get_playerself_info");
            see("player_name_label: P1002");
            Assert.Contains("cha_count_label: 1 / 3", host.screen());
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void a_profile_shows_the_exp_made_within_the_players_level()
    {
        // The server counts 20 exp for level 1 and 30 for level 2, so exp 30 is level 2 with 10 of 30 made.
        server s = online(account(1001, "abcde").Replace("\"day\"", "\"exp\":30,\"day\""));
        try
        {
            enter_as(1001, "abcde");
            cmd("button ui_get_playerself_info");
            see("player_exp_label: 10 / 30");
            Assert.Contains("player_lv_label: LV.2", host.screen());
            // The bar's x scale is the share of the level made: 10 / 30, compared to three
            // decimals.
            Assert.Equal(1 / 3f, find("player_exp_bar").transform.localScale.x, 3);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void a_rank_list_that_fails_to_parse_leaves_the_cached_list()
    {
        // The rank list is emptied so that any change a bad reply might make would show.
        mainbar mb = offline_hub();
        bs_class.rank_data = new rank_data[0];
        HttpListener l = replying();
        try
        {
            // rank_str is not valid JSON, so parsing it fails.
            replies["bs_get_rank.php"] = "{\"rank_str\":\"[oops\"}";
            cmd("button ui_get_rank");
            // Once scene_life_rank_refresh reaches 1, the reply has been handled and the cached
            // list can be checked.
            Assert.True(game.wait_for(() => mb.GetComponent<mainbar_net>().scene_life_rank_refresh == 1, 5));
            Assert.Empty(bs_class.rank_data);
        }
        finally
        {
            l.Stop();
        }
    }

    [Fact]
    public void news_lists_entries_loads_pictures_in_reach_and_opens_a_detail_with_its_picture_and_link()
    {
        server s = online();
        try
        {
            game.enter_hub();
            cmd("button select_bar 5");
            news_con n = find("ui_root").GetComponent<news_con>();
            // Moving the list down to -1130 leaves only the first entry in reach, so only its
            // picture loads and the second is still empty after 1.2 seconds.
            n.news_bar.localPosition = new Vector3(0, -1130, 0);
            cmd("button net_get_news");
            see("title_uilabel: Fire mode is open");
            Assert.Contains("time_uilabel: 2024-05-08", host.screen());
            Assert.True(game.wait_for(() => n.news_button_con_all[0].title_pic.mainTexture != null, 5));
            cmd("wait 1.2");
            Assert.Null(n.news_button_con_all[1].title_pic.mainTexture);
            // Moving the list back brings every entry in reach, and all pictures load.
            n.news_bar.localPosition = Vector3.zero;
            Assert.True(game.wait_for(() => n.news_button_con_all.All(b => b.title_pic.mainTexture != null), 5));

            // The detail for entry "0000" has no link button; "0001" shows its text, a link button
            // and a picture.
            cmd("click 0000");
            see("news_info_title_label: Welcome to the arena");
            Assert.False(active("news_info_link_button"));
            cmd("click 0001");
            see("news_info_title_label: Fire mode is open");
            Assert.Contains("news_info_label: Ten players", host.screen());
            Assert.True(active("news_info_link_button"));
            Assert.True(game.wait_for(() => n.news_info_tex.mainTexture != null, 5));
            // The link opened is a path on the server's http port.
            string outp = printed(() => cmd("button ui_open_news_link 1"));
            Assert.Contains("OpenURL: http://127.0.0.1:" + s.http_port + "/news/fire_info.png", outp);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void the_chest_shop_opens_a_coin_box_a_gem_box_and_a_ten_box_with_skip()
    {
        // The extra gem field gives this account 200 gems for the two gem boxes.
        server s = online(account(1001, "abcde", ",\"gem\":200"));
        try
        {
            enter_as(1001, "abcde");
            cmd("button select_bar 2");
            shop_bar shop = find("ui_root").GetComponent<shop_bar>();
            // Box 0 costs 100 coins (500 to 400) and hides ui_to_hide while the chest is shown.
            cmd("button shop_open_box 0");
            see("chest_button: OPEN");
            Assert.Equal(400, (int)stored(s)["player_data"]["coin"]);
            Assert.False(active("ui_to_hide"));
            int soul = bs_class.player_data.soul_stone;
            cmd("button play_open_chest_ani");
            Assert.True(game.wait_for(() => active("item_info_bar"), 2));
            int item = shop.box_item[0];
            // An item below 99 is an amount of 20 << (item - 1), so item 3 shows 80; otherwise it
            // is character item - 100.
            Assert.Contains(item < 99 ? "amount_label: " + (20 << (item - 1)) : "cha_name_label: CHA_" + (item - 100), host.screen());
            // The short wait lets the item show fully before the second tap closes the chest.
            cmd("wait 0.4");
            cmd("button play_open_chest_ani");
            Assert.True(active("ui_to_hide") && !active("chest_button") && !active("item_info_bar"));

            // Box 1 costs 15 gems (200 to 185) and shows the gem chest.
            cmd("button shop_open_box 1");
            see("chest_button: OPEN");
            Assert.Equal(185, (int)stored(s)["player_data"]["gem"]);
            Assert.True(active("chest_gem"));
            cmd("button play_open_chest_ani");
            cmd("wait 0.4");
            cmd("button play_open_chest_ani");

            // Box 2 costs 100 gems (185 to 85) and holds ten items, which skip opens without
            // showing them one by one.
            cmd("button shop_open_box 2");
            see("player_gem_label: 85");
            Assert.True(game.wait_for(() => active("chest_button"), 2));
            Assert.Equal(10, shop.box_item.Length);
            cmd("button play_open_chest_ani");
            Assert.True(active("skip_button"));
            cmd("button skip_10chest");
            Assert.False(active("skip_button"));
            Assert.True(game.wait_for(() => active("ui_to_hide"), 9));
            Assert.False(active("chest_button"));
            // The opened items raised soul stones, and the client's count matches the stored one.
            Assert.Equal(bs_class.player_data.soul_stone, (int)stored(s)["player_data"]["soul_stone"]);
            Assert.True(bs_class.player_data.soul_stone > soul);
        }
        finally
        {
            s.stop();
        }
    }

    [Fact]
    public void buying_gems_stays_unpaid()
    {
        server s = online();
        try
        {
            game.enter_hub();
            cmd("button select_bar 2");
            // After a gem purchase, gems stay at 100 on screen and on the server, and recharge
            // stays 0.
            cmd("button shop_buy_gem 1");
            cmd("wait 1");
            Assert.Contains("player_gem_label: 100", host.screen());
            Assert.Equal(100, (int)stored(s)["player_data"]["gem"]);
            Assert.Equal(0, (int)stored(s)["player_data"]["daily_mission"]["recharge"]);
        }
        finally
        {
            s.stop();
        }
    }

    // ---------------------------------------------------------------- rules

    // The hub scene on hand-set data: prices 10, 20 .. 200 per level, steps {1, 2, 3, 4}.
    static mainbar offline_hub()
    {
        game.fresh();
        host.register_all();
        // Prices are 10, 20 .. 200, so an upgrade from level lv costs (lv + 1) * 10.
        int[] price = Enumerable.Range(1, 20).Select(i => i * 10).ToArray();
        int[] st = { 1, 2, 3, 4 };
        bs_class.player_base_data = new player_base_data { arena_step = new[] { 0, 50, 100, 200, 300, 450, 600, 800, 1000, 1300 }, cha_hp_price = price, cha_atk_price = price, cha_super_price = price, cha_frag_price = price };
        // Three characters of ranks 0 to 2 share base hp 100 and the steps {1, 2, 3, 4}.
        bs_class.cha_base_data = Enumerable.Range(0, 3).Select(i => new cha_base_data { rank = i, hp = 100, atk = 10, super = 20, hp_step = st, atk_step = st, super_step = st, frag_step_hp = st, frag_step_atk = st, frag_step_super = st }).ToArray();
        bs_class.map_base_data = Enumerable.Range(0, 4).Select(i => new map_base_data { mode = i, max_coin = 100 }).ToArray();
        bs_class.map_player_data = Enumerable.Range(0, 4).Select(i => new map_player_data()).ToArray();
        bs_class.player_data = new player_data { player_settings = new player_settings(), daily_mission = new daily_mission(), daily_shop = new daily_shop { item_all = new daily_item[0] } };
        bs_class.cha_player_data = new[] { new cha_player_data() };
        // The day ends an hour from now, which gives the daily countdowns a value to show.
        bs_class.day_end_time = DateTime.Now.AddHours(1).ToString();
        Engine.load_scene("mainbar");
        // One tenth of a second lets the scene's objects start before the hub is looked up.
        game.run(0.1f);
        return UnityEngine.Object.FindObjectOfType<mainbar>();
    }

    [Fact]
    public void arena_rank_is_bounded_and_the_time_left_reads_hours_minutes_seconds()
    {
        mainbar mb = offline_hub();
        // The rank is the index of the highest step not above the trophies, held within 0..9: 49
        // gives 0, 50 gives 1, 199 gives 2, and 1300 or more gives 9.
        Assert.Equal(new[] { 0, 0, 0, 1, 2, 8, 9, 9 }, new[] { -5, 0, 49, 50, 199, 1299, 1300, 99999 }.Select(mb.get_arena_rank));
        // With 2600 trophies the label shows rank 9 + 1 = 10 against the last step, 1300, and the
        // progress value 2600 / 1300 = 2 is not capped at 1.
        bs_class.player_data.total_trophy = 2600;
        mb.SendMessage("select_bar", (object)0);
        Assert.Contains("arena_rank_label: ARENA RANK 10", host.screen());
        Assert.Contains("arena_trophy_label: 2600 / 1300", host.screen());
        Assert.Equal(2f, mb.progressbar.value);

        DateTime now = DateTime.Now;
        // 3723.5 seconds is 1 h 2 min 3 s with the fraction dropped, and 27 hours stays 27 rather
        // than wrapping at a day.
        Assert.Equal("01 : 02 : 03", mb.get_time_left_string(now.AddSeconds(3723.5)));
        Assert.Equal("27 : 00 : 09", mb.get_time_left_string(now.AddHours(27).AddSeconds(9.5)));
        Assert.Equal("00 : 00 : 0-1", mb.get_time_left_string(now.AddSeconds(-1.5)));
    }

    [Fact]
    public void upgrade_caps_follow_the_best_trophies_and_prices_follow_the_level()
    {
        mainbar mb = offline_hub();
        cha_player_data c = bs_class.cha_player_data[0];
        mb.SendMessage("select_cha", (object)0);
        // Each row holds best trophies, level, whether upgrade buttons show (1) and how many
        // trophy locks are open. Together they give a level cap of 5 below 100 trophies, 10 up to
        // 249, 15 up to 499 and 20 from 500.
        foreach (int[] t in new[] { new[] { 99, 4, 1, 0 }, new[] { 99, 5, 0, 0 }, new[] { 100, 9, 1, 1 }, new[] { 249, 10, 0, 1 },
            new[] { 250, 14, 1, 2 }, new[] { 499, 15, 0, 2 }, new[] { 500, 19, 1, 3 }, new[] { 9999, 20, 0, 3 } })
        {
            c.high_trophy = t[0];
            c.hp_lv = c.atk_lv = c.super_lv = c.frag_lv = t[1];
            mb.SendMessage("refresh_cha_upgrade", (object)0);
            Assert.All(mb.cha_up_upgrade_button, b => Assert.Equal(t[2] == 1, b.activeSelf));
            Assert.Equal(t[3], mb.cha_up_trophy_lock.Count(l => !l.activeSelf));
        }
        // The add per level comes from the steps: lv / 5 + 1, so level 4 adds +1, level 5 adds +2
        // and level 19 adds +4; at level 20 both price and add read "0".
        foreach (int lv in new[] { 0, 4, 5, 19, 20 })
        {
            c.hp_lv = c.atk_lv = c.super_lv = c.frag_lv = lv;
            for (int type = 0; type < 4; type++)
            {
                mb.SendMessage("refresh_cha_upgrade_buy", type);
                Assert.Equal(lv < 20 ? ((lv + 1) * 10).ToString() : "0", mb.cha_buy_price_label.text);
                Assert.Equal(lv < 20 ? "+" + (lv / 5 + 1) : "0", (type == 2 ? mb.cha_buy_super_add_label : type == 1 ? mb.cha_buy_atk_add_label : mb.cha_buy_hp_add_label).text);
            }
        }
        c.hp_lv = 7;
        c.atk_lv = c.super_lv = 0;
        c.frag_lv = 2;
        mb.SendMessage("select_cha", (object)0);
        // hp is 100, plus 1 for each of levels 0 to 4 (5), plus 2 for each of levels 5 and 6 (4),
        // plus 1 for each of the two fragment levels (2), which makes 111.
        Assert.Equal((100 + 5 * 1 + 2 * 2 + 2 * 1).ToString(), mb.cha_d_hp_label.text);
        Assert.Equal("11", mb.cha_d_up_lv_label.text);
    }

    [Fact]
    public void daily_items_show_their_coin_and_box_items_show_soul_stones_or_a_character()
    {
        mainbar mb = offline_hub();
        // Item 3 is bought, so it is hidden along with the two unused slots; the other items pick
        // their icon by coin type, and item 2 shows its price of 12.
        bs_class.player_data.daily_shop.item_all = Enumerable.Range(0, 4).Select(i => new daily_item { coin_type = i, price = 10 + i, bought = i == 3 ? 1 : 0 }).ToArray();
        mb.SendMessage("select_bar", 3);
        Assert.Equal(new[] { "icon_coin", "icon_soulstone", "icon_gem" }, mb.daily_item_all.Take(3).Select(d => d.coin_icon.spriteName));
        Assert.Equal(new[] { true, true, true, false, false, false }, mb.daily_item_all.Select(d => d.gameObject.activeSelf));
        Assert.Equal("12", mb.daily_item_all[2].price_label.text);

        shop_bar shop = mb.GetComponent<shop_bar>();
        // Items 1 to 6 are amounts from 20 up to 640, and 102 is character 2.
        shop.box_item = new[] { 1, 2, 3, 4, 5, 6, 102 };
        for (int i = 0; i < shop.box_item.Length; i++)
        {
            shop.SendMessage("show_item_info", i);
            // The info bar shows only after a short delay, so the scene runs 0.32 seconds before
            // it is checked.
            game.run(0.32f);
            Assert.True(shop.item_info_bar.gameObject.activeSelf);
            Assert.Equal(i < 6, shop.amount_item.activeSelf);
            Assert.Equal(i < 6 ? (20 << i).ToString() : "CHA_2", i < 6 ? shop.amount_label.text : shop.cha_name_label.text);
            // Amount item i takes rank colour i, and the character takes the colour of its rank,
            // 2.
            Assert.Equal(mb.cha_rank_color[i < 6 ? i : 2], shop.item_info_bar.color);
        }
    }
}

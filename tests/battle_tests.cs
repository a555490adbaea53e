/*
 * Tests that play battles end to end: game.online starts the server, enter_battle walks from the
 * hub through the event and character buttons into a bf_ scene, and the test then drives input
 * through host commands (touch, mouse, button, wait) and reads fields, objects and host.screen
 * text. A peer joins over raw TCP as a second player, and the messages it receives show what the
 * own client sent. Every online test runs its body in try and ends with finish(s) in finally, so
 * the server and the battle thread stop even after a failed assert. The offline tests build an
 * arena with no server and feed battle messages straight into the client manager's queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Xunit.Abstractions;

// Battles as a player plays them: from the hub, pick the event and character, get matched with bots,
// loading, the arena; input through the host's commands. A second player is a plain TCP client.
public class battle_tests
{
    /// <summary>
    /// Kept for the end-of-battle test, which writes the whole screen dump to the test log.
    /// </summary>
    readonly ITestOutputHelper output;

    public battle_tests(ITestOutputHelper output)
    {
        this.output = output;
    }

    // ---------------------------------------------------------------- helpers

    // A second player speaking the lobby or battle protocol: JSON lines ending in "\r\n".
    sealed class peer : IDisposable
    {
        readonly TcpClient tcp;
        readonly StreamWriter w;
        /// <summary>
        /// Filled by the reader thread and read by the test thread, so both sides lock on this
        /// list.
        /// </summary>
        readonly List<JObject> got = new List<JObject>();

        public peer(int port)
        {
            tcp = new TcpClient("127.0.0.1", port);
            // AutoFlush sends each line at once, and NewLine gives every WriteLine the "\r\n"
            // ending the protocol expects.
            w = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            StreamReader r = new StreamReader(tcp.GetStream());
            // The background reader parses each line as JSON and appends it. When Dispose closes
            // the socket, ReadLine throws or returns null, and the catch ends the thread quietly
            // instead of failing the test run.
            new Thread(() =>
            {
                try
                {
                    for (string l; (l = r.ReadLine()) != null;)
                    {
                        lock (got) got.Add(JObject.Parse(l));
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void send(object o) => w.WriteLine(JsonConvert.SerializeObject(o));

        public JObject last(string type, Func<JObject, bool> ok = null)
        {
            // Returns the newest matching message ever received, not only new ones, or null if
            // none has come.
            lock (got) return got.LastOrDefault(m => (string)m["type"] == type && (ok == null || ok(m)));
        }

        // Runs the game until such a message came.
        public JObject wait(string type, Func<JObject, bool> ok = null, float s = 5)
        {
            // game.wait_for advances the game rather than sleeping, so the own client keeps
            // sending while the peer waits. The lambda stores the match in m as it tests it.
            JObject m = null;
            game.wait_for(() => (m = last(type, ok)) != null, s);
            Assert.True(m != null, "no " + type);
            return m;
        }

        // A player in the battle area rid, with its character's network object.
        public int join(int rid, int pid, int mode)
        {
            // Login comes first, then join_area for the area; the reply has to arrive before
            // born_netobj is sent. event_id is simply set equal to mode.
            send(new { type = "login", pid });
            send(new { type = "join_area", pid, aid = rid, mode, event_id = mode });
            wait("join_area");
            send(new { type = "born_netobj", pid, aid = rid, name = "cha/netobj", info = "", team = 0, cid = 1, autodie = 0 });
            // Every player's born_netobj reaches the peer, so the reply is picked by the pid
            // inside its str JSON. The returned id is the objid the peer uses later in "up" and
            // "rpc".
            return (int)wait("born_netobj", m => (int)JObject.Parse((string)m["str"])["pid"] == pid)["id"];
        }

        public void Dispose() => tcp.Close();
    }

    /// <summary>
    /// These look the objects up again on every use, so they always refer to the current scene
    /// after a scene load.
    /// </summary>
    static scene_manager sm => UnityEngine.Object.FindObjectOfType<scene_manager>();
    static in_game_con ig => UnityEngine.Object.FindObjectOfType<in_game_con>();
    static state_con me => sm.cha_con_player.state_con;
    /// <summary>
    /// Bots have negative ids (-1, -2, ...), as the lobby's go_battle and offline_arena assign
    /// them. First throws if no character has the id.
    /// </summary>
    static state_con cha(int pid) => sm.cha_state_list.First(c => c.player_id == pid);
    static T[] all<T>() where T : UnityEngine.Object => (T[])UnityEngine.Object.FindObjectsOfType(typeof(T));
    /// <summary>
    /// Invariant culture so decimals in command strings use "." whatever the machine's locale.
    /// </summary>
    static string f(float v) => v.ToString(CultureInfo.InvariantCulture);
    static void wait(float s) => host.run_command("wait " + f(s));
    /// <summary>
    /// Fails the test with the message what if ok has not become true within s seconds of game
    /// time.
    /// </summary>
    static void wait_for(Func<bool> ok, float s, string what) => Assert.True(game.wait_for(ok, s), what);

    // The hub, event `mode` picked, character 0 picked, matched with bots, in the arena with the own
    // character's network object.
    static server enter_battle(int mode, Action<server> tune = null, Action in_hub = null)
    {
        // match_fill_ms 200 makes the lobby send a room that has waited this long into battle,
        // filled up with bots, so the lone player is not kept waiting.
        server s = game.online();
        s.match_fill_ms = 200;
        // tune runs before the hub is entered, so server settings such as battle_length or gem_ms
        // already apply to this battle.
        tune?.Invoke(s);
        game.enter_hub();
        wait_for(() => lanridex_client.is_lobby_connected, 5, "lobby");
        // in_hub runs once the lobby is connected and before the event is picked, for hub settings
        // such as graphics or control.
        in_hub?.Invoke();
        host.run_command("button refresh_event_detail " + mode);
        host.run_command("button select_event_cha 0");
        // The own network object has to exist too, since the tests send input and read positions
        // through it.
        wait_for(() => Engine.scene_name.StartsWith("bf_") && sm.cha_con_player.netobj, 10, "battle");
        return s;
    }

    // Moves a character; the own one gets a second before its server echo would pull it back.
    static void place(state_con c, Vector3 p)
    {
        // Both the transform and pos are written, so the shown and the stored position agree from
        // the next frame.
        c.transform.position = p;
        c.pos = p;
        c.reborn_time = Time.time;
    }

    static Vector2 screen_of(Vector3 world)
    {
        Camera cam = Camera.main;
        // The offset is turned into camera space, then divided by depth for a perspective
        // projection; the horizontal half-angle is the vertical one scaled by the aspect ratio. A
        // point straight ahead gives d.x = d.y = 0 and lands at the screen centre. The point has
        // to lie in front of the camera (d.z > 0).
        Vector3 d = cam.transform.InverseTransformDirection(world - cam.transform.position);
        float tan = (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        return new Vector2((d.x / d.z / (tan * Screen.width / Screen.height) + 1) * Screen.width / 2, (d.y / d.z / tan + 1) * Screen.height / 2);
    }

    /// <summary>
    /// Touch id 1 is used for the left stick and id 2 for the right stick throughout these tests.
    /// </summary>
    static void touch(int id, string phase, Vector2 p) => host.run_command("touch " + id + " " + phase + " " + f(p.x) + " " + f(p.y));

    static void mouse(string state, Vector2 p) => host.run_command("mouse " + state + " " + f(p.x) + " " + f(p.y));

    // The right stick (two-stick control) dragged toward the target, released: attack or super.
    // A point on the screen by fractions of its size (the hub's resolution setting changes it).
    static Vector2 at(float x, float y) => new Vector2(Screen.width * x, Screen.height * y);

    // The right stick (two-stick control) dragged toward the target, released: attack or super.
    static void stick_fire(Vector3 target)
    {
        // Only the direction counts: the drag starts at 75% of the width and 40% of the height and
        // runs 0.18 screen heights toward the target as seen on screen. On a 1920x1080 screen it
        // starts at (1440, 432) and is 194.4 pixels long.
        Vector2 from = at(0.75f, 0.4f), to = from + (screen_of(target) - screen_of(me.pos)).normalized * Screen.height * 0.18f;
        touch(2, "began", from);
        touch(2, "moved", to);
        // The stick is held for 0.2 s before release so the aim registers, and the 0.04 s after
        // release lets the release frame run before the caller checks anything.
        wait(0.2f);
        touch(2, "ended", to);
        wait(0.04f);
    }

    // The left stick (or the one stick) dragged by (x, y) of the screen height for a while.
    static void stick_move(float x, float y, float s)
    {
        // The drag starts at 25% of the width; (0, 0.15) moves it up by 0.15 screen heights, which
        // the tests read as forward along +z.
        Vector2 from = at(0.25f, 0.4f), to = from + new Vector2(x, y) * Screen.height;
        touch(1, "began", from);
        touch(1, "moved", to);
        wait(s);
        touch(1, "ended", to);
        wait(0.04f);
    }

    // The server stopped, with the battle receive loop left to end by itself first: Mono may abort
    // badly a thread that spins on a closed socket.
    static void finish(server s)
    {
        lanridex_client c = lanridex_client.Instance;
        // The flag is set before the server stops, so the battle loop can leave on its own once
        // its socket closes. The Join gives up after two seconds, and ?. covers a client with no
        // battle thread.
        c.stopthread = true;
        s.stop();
        c.battle_thread?.Join(2000);
    }

    /// <summary>
    /// Deals damage equal to the current hp, with the first character of another team as the
    /// source; this throws if there is no enemy.
    /// </summary>
    static void kill_own() => me.state_get_damage(me.hp, 0, true, sm.cha_state_list.First(c => c.team_id != me.team_id));

    // ---------------------------------------------------------------- battle jobs

    [Fact]
    public void a_gem_battle_spawns_both_teams_with_hp_bars_applies_the_graphic_setting_and_sounds()
    {
        server s = enter_battle(0, null, () =>
        {
            // The graphic setting is cycled by its button until it reads 3; the shadow asserts
            // below expect that setting.
            while (bs_class.player_data.player_settings.graphic != 3)
            {
                host.run_command("button ui_switch_graphic");
            }
        });
        try
        {
            // Mode 0 rooms hold six players. The own player joined first, so it gets index 0 and
            // team 0, and team 0 starts on the negative-z half.
            Assert.Equal(6, sm.cha_state_list.Count);
            Assert.All(sm.cha_state_list, c => Assert.Equal(c.team_id == 0, c.transform.position.z < 0));
            Assert.Equal(0, me.team_id);
            Assert.False(scene_manager.cam_reversed);
            Assert.Equal(0f, sm.battle_field.transform.eulerAngles.y, 1);
            hp_bar_con[] bars = all<hp_bar_con>();
            // One hp bar per character, compared after both lists are sorted by player id.
            Assert.Equal(sm.cha_state_list.OrderBy(c => c.player_id), bars.Select(b => b.state_con).OrderBy(c => c.player_id));
            string screen = host.screen();
            Assert.Contains("name_text: " + bs_class.player_name + "\n", screen.Replace("\r", ""));
            Assert.Contains("hp_text: " + me.data_con.cha_data.max_hp, screen);
            Assert.Equal(LightShadows.None, sm.sunlight.shadows);
            Assert.False(sm.near_prop.receiveShadows);
            Assert.Same(effect_manager.e.start_sound, effect_manager.e.maudio.clip);
            Assert.True(effect_manager.e.maudio.isPlaying);
            // Only the start sound plays at first; the music is expected to start about two
            // seconds in.
            Assert.False(sm.music.isPlaying);
            wait(2.2f);
            Assert.True(sm.music.isPlaying);
            Assert.Equal(new[] { true, false, false, false }, new[] { ig.gem_mode, ig.head_mode, ig.fire_mode, ig.robo_mode }.Select(g => g.activeSelf));
            Assert.Contains("team0_gem_label: 0", host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void head_mode_shows_the_time_the_coloured_countdown_with_its_sound_and_the_heads()
    {
        // battle_length 170 is expected to show as 02:2x to 02:5x on the head time label.
        server s = enter_battle(1, x => x.battle_length = 170);
        try
        {
            Assert.Equal(new[] { false, true, false, false }, new[] { ig.gem_mode, ig.head_mode, ig.fire_mode, ig.robo_mode }.Select(g => g.activeSelf));
            Assert.Matches("head_time_label: 02:[2-5][0-9]", host.screen());
            Assert.Contains("head_count_time_label: \n", host.screen().Replace("\r", ""));
            // count_time 150 is expected to show as "15", so the label appears as the last fifteen
            // seconds begin.
            wait_for(() => ig.count_time <= 150, 5, "countdown");
            wait(0.15f);
            Assert.Matches("head_count_time_label: 1[45]", host.screen());
            // With no lead for the own team, the countdown uses lost_color and the countlost
            // sound.
            Assert.Equal(ig.lost_color, ig.head_count_time_label.color);
            Assert.Same(effect_manager.e.countlost_sound, effect_manager.e.maudio.clip);
            // The own death gives a head to the enemy team, team 1.
            kill_own();
            wait_for(() => ig.team1_head == 1, 3, "head scored for the other team");
            wait(0.15f);
            Assert.Contains("team1_head_label: 1", host.screen());
            Assert.Contains("team0_head_label: 0", host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void two_sticks_and_one_stick_move_the_character()
    {
        server s = enter_battle(0);
        try
        {
            Vector3 p0 = me.pos;
            // Forward for 0.6 s has to gain more than 0.5 along z while x drifts less than 0.2,
            // and the own hp bar has to sit at the character's position.
            stick_move(0, 0.15f, 0.6f);
            Assert.True(me.pos.z > p0.z + 0.5f, "forward " + me.pos);
            wait(0.04f);
            Assert.Equal(me.transform.position, all<hp_bar_con>().Single(b => b.state_con == me).transform.position);
            Assert.InRange(me.pos.x, p0.x - 0.2f, p0.x + 0.2f);

            // The control setting is written directly to 2, and the same left-side drag now has to
            // move the character right.
            bs_class.player_data.player_settings.control = 2;
            p0 = me.pos;
            stick_move(0.15f, 0, 0.6f);
            Assert.True(me.pos.x > p0.x + 0.5f, "right " + me.pos);
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void the_mouse_taps_to_move_drags_to_aim_and_fire_and_the_super_button_arms_a_super()
    {
        // Pressing ui_switch_control once in the hub is expected to give control 1, the mouse
        // scheme.
        server s = enter_battle(0, null, () => host.run_command("button ui_switch_control"));
        try
        {
            Assert.Equal(1, bs_class.player_data.player_settings.control);
            state_con bot = cha(-1);
            place(bot, me.pos + new Vector3(0, 0, 6));
            Vector3 far = me.pos + new Vector3(0, 0, 9);
            aim_mark_con aim = UnityEngine.Object.FindObjectOfType<aim_mark_con>();
            // A press on the own character followed by a hold elsewhere aims; the aim line counts
            // as shown only while in_aim_time is under 0.1 s old.
            mouse("down", screen_of(me.pos));
            wait(0.04f);
            mouse("hold", screen_of(far));
            wait(0.1f);
            Assert.True(aim.root_line.activeSelf && Time.time - aim.in_aim_time < 0.1f, "aim line");
            Assert.Equal(aim.has_bullet_color, aim.mark_render.sharedMaterial.GetColor("_TintColor"));
            mouse("up", screen_of(far));
            // Releasing fires toward the far point, and the bot six units ahead on the same line
            // takes the hit.
            wait_for(() => bot.hp < bot.data_con.cha_data.max_hp, 2, "hit");
            wait(0.2f);
            Assert.False(aim.root_line.activeSelf && Time.time - aim.in_aim_time < 0.1f, "aim line hidden");

            Assert.False(sm.cam_con.super_button.gameObject.activeSelf);
            // A charge of 50 is expected to fill the super, so its button appears.
            me.state_super_charge(50);
            wait(0.1f);
            Assert.True(sm.cam_con.super_button.gameObject.activeSelf);
            host.run_command("button ui_super");
            Assert.True(cam_con.cc.issuper);
            wait(0.5f);
            mouse("down", screen_of(me.pos));
            wait(0.04f);
            mouse("hold", screen_of(far));
            wait(0.1f);
            Assert.True(aim.root_fan.activeSelf && !aim.root_line.activeSelf, "super fan");
            Assert.Equal(aim.super_color, aim.mark_render.sharedMaterial.GetColor("_TintColor"));
            mouse("up", screen_of(far));
            wait(0.3f);
            // The armed super is expected to fire five cha_0_super bullets, disarm, and reset
            // super_count to zero.
            Assert.Equal(5, all<bullet_con>().Count(b => b.prefab_name == "cha_0_super"));
            Assert.False(cam_con.cc.issuper);
            Assert.Equal(0, me.cha_con.super_count);

            // A press and release away from the own character is a tap to move. The goal is about
            // 2.12 units off diagonally, and the character gets 1.8 s to walk there.
            Vector3 goal = me.pos + new Vector3(1.5f, 0, -1.5f);
            mouse("down", screen_of(goal));
            wait(0.04f);
            mouse("up", screen_of(goal));
            wait(1.8f);
            Assert.True(Vector3.Distance(me.pos, goal) < 0.5f, "walked to " + me.pos);
            mouse("down", screen_of(me.pos));
            wait(0.04f);
            mouse("hold", screen_of(far));
            wait(0.1f);
            Assert.True(aim.root_line.activeSelf && Time.time - aim.in_aim_time < 0.1f, "aim line after a walk");
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void attacks_and_supers_fly_hit_show_damage_and_flash_push_kill_and_both_sides_respawn()
    {
        server s = enter_battle(0);
        try
        {
            state_con bot = cha(-1);
            place(bot, me.pos + new Vector3(0, 0, 5));
            int hp0 = bot.hp, atk = me.data_con.cha_data.attack_damage;
            // The bot stands five units ahead along +z, so the shot flies toward +z; Single also
            // checks that exactly one bullet exists.
            stick_fire(bot.pos);
            wait(0.22f);
            bullet_con b = all<bullet_con>().Single();
            Vector3 b0 = b.transform.position;
            wait(0.1f);
            Assert.True(b.transform.position.z > b0.z + 0.5f, "bullet flies");
            wait_for(() => bot.hp < hp0, 2, "hit");
            Assert.Equal(hp0 - atk, bot.hp);
            wait(0.04f);
            // The bar's x scale has to equal hp / max_hp to three places; for example, 700 of 1000
            // gives 0.7.
            Assert.Equal((float)bot.hp / bot.data_con.cha_data.max_hp, all<hp_bar_con>().Single(h => h.state_con == bot).hp_bar.localScale.x, 3);
            Assert.Contains("bl: " + atk, host.screen());
            Assert.True(bot.ani_con.redtime > 0);
            Assert.Same(effect_manager.e.hit_sound, effect_manager.e.maudio.clip);
            // One hit is expected to add 10 to super_count; the 40 below brings it to the 50 a
            // super needs.
            Assert.Equal(10, me.cha_con.super_count);

            me.state_super_charge(40);
            me.data_con.cha_data.super_bullet_push_time = 0.5f;
            wait(0.7f);
            // The high hp keeps the super from killing the bot, so the push can be seen.
            int hp1 = bot.hp = 5000;
            float z0 = bot.pos.z;
            host.run_command("button ui_super");
            stick_fire(bot.pos);
            wait_for(() => bot.hp <= hp1 - me.data_con.cha_data.super_damage, 2, "super hit");
            Assert.True(bot.ani_con.in_ani_move, "pushed");
            wait(0.6f);
            Assert.True(bot.pos.z > z0 + 0.5f, "pushed back " + bot.pos);

            wait(1.1f);
            bot.hp = 100;
            bot.damage_time = Time.time;
            stick_fire(bot.pos);
            // The bot's death is expected to come from the server once its low hp is hit.
            wait_for(() => bot.is_dead, 2, "death from the server");
            Assert.Equal(0, bot.hp);
            Assert.False(bot.GetComponent<Collider>().enabled);
            float dead_at = Time.time;

            kill_own();
            Assert.True(me.is_dead);
            wait(0.3f);
            Assert.Contains("reborn_mask: RESPAWNING", host.screen());
            // The respawn label shows 5 or 6 seconds just after death.
            Assert.Matches("reborn_time_label: [56]", host.screen());
            wait_for(() => !bot.is_dead, 6, "bot reborn");
            // The bot comes back about five seconds after its death, at full hp and at its birth
            // point.
            Assert.InRange(Time.time - dead_at, 4.5f, 5.6f);
            Assert.Equal(bot.data_con.cha_data.max_hp, bot.hp);
            Assert.Equal(bot.data_con.bornpos.position, bot.pos);
            wait_for(() => !me.is_dead, 1, "own reborn");
            Assert.Equal(me.data_con.bornpos.position, me.pos);
            Assert.True(me.cha_con.can_control);
            Assert.DoesNotContain("RESPAWNING", host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void poison_slow_heal_and_regeneration()
    {
        server s = enter_battle(0);
        try
        {
            cha_data cd = me.data_con.cha_data;
            // The fired bullet is built from the prefab, so changing the prefab's component
            // changes the shots fired from now on.
            cd.attack_toxic_damage = 100;
            cd.attack_toxic_time = 3;
            bullet_con shot = me.ani_con.attack_bullet_prefab.GetComponent<bullet_con>();
            shot.can_slow = true;
            shot.can_through_player = true;
            shot.GetComponent<SphereCollider>().radius = 1.2f;
            state_con bot = cha(-1);
            place(bot, me.pos + new Vector3(0, 0, 4));
            int hp0 = bot.hp;
            stick_fire(bot.pos);
            wait_for(() => bot.hp < hp0, 2, "hit");
            wait_for(() => bot.slowtime > 0, 1, "slowed");
            Assert.True(bot.cha_con.final_speed < bot.data_con.cha_data.speed);
            game.run(3.1f);
            // 100 toxic damage for 3 seconds: after 3.1 s the bot has lost the attack damage plus
            // 300.
            Assert.Equal(hp0 - cd.attack_damage - 300, bot.hp);
            game.run(3f);
            // Three more seconds without damage have to bring some hp back.
            Assert.True(bot.hp > hp0 - cd.attack_damage - 300, "regeneration");

            shot.can_slow = false;
            shot.can_through_player = false;
            shot.can_heal = true;
            // In a mode 0 battle team_id is index % 2. The own player is index 0 (team 0), -1 is
            // index 1 (team 1, an enemy) and -2 is index 2 (team 0, a mate).
            state_con mate = cha(-2);
            place(mate, me.pos + new Vector3(0, 0, -3));
            mate.hp = 500;
            mate.damage_time = Time.time;
            game.run(1.8f);
            stick_fire(mate.pos);
            wait_for(() => mate.hp > 500, 2, "healed");
            // A healing shot adds exactly attack_damage to the mate's hp.
            Assert.Equal(500 + cd.attack_damage, mate.hp);
            Assert.Contains("bl: " + cd.attack_damage, host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void the_first_characters_super_breaks_a_wall_for_everyone_and_walls_broken_elsewhere_sync()
    {
        server s = enter_battle(0);
        try
        {
            block_mark[] blocks = all<block_mark>();
            block_mark wall = blocks.Single(b => b.pos == new Vector3(-3, 0, -6));
            block_mark other = blocks.Single(b => b.pos == new Vector3(7, 0, -1));
            // The own character stands three units in front of the wall, with the bot four units
            // behind it.
            place(me, new Vector3(-3, 0, -9));
            state_con bot = cha(-1);
            place(bot, new Vector3(-3, 0, -13));
            bot.hp = 5000;
            wait(0.1f);
            // A normal attack on the wall is not expected to break it; deadstate is checked to be
            // still 0 before the super.
            stick_fire(wall.pos);
            // Five hits at 10 each charge the super. The button has to stay hidden until then,
            // which is checked at the start of each round.
            for (int i = 0; i < 5; i++)
            {
                Assert.False(cam_con.cc.super_button.gameObject.activeSelf);
                wait_for(() => me.cha_con.can_attack(), 4, "reloaded");
                int hp = bot.hp;
                stick_fire(bot.pos);
                wait_for(() => bot.hp < hp, 2, "hit");
            }
            Assert.Equal(0, wall.deadstate);
            host.run_command("button ui_super");
            stick_fire(wall.pos);
            // Broken by this client's super gives deadstate 2, with its renderer and collider off.
            wait_for(() => wall.deadstate == 2, 2, "wall broken");
            Assert.False(wall.wall_render.enabled);
            Assert.False(wall.GetComponent<Collider>().enabled);
            using (peer p = new peer(s.battle_port))
            {
                p.join(scene_manager.room_id, 777, 0);
                // The peer has to learn of the broken wall from a "block" message whose str is a
                // JSON array of wall ids.
                p.wait("block", m => JsonConvert.DeserializeObject<int[]>((string)m["str"]).Contains(wall.id), 3);
                // A break reported by another player arrives as deadstate 3.
                p.send(new { type = "area_data", adt = "block", aid = scene_manager.room_id, blids = new[] { other.id } });
                wait_for(() => other.deadstate == 3, 3, "wall broken elsewhere");
            }
            // Four seconds later neither wall has regrown.
            game.run(4);
            Assert.Equal(2, wall.deadstate);
            Assert.Equal(3, other.deadstate);
            Assert.False(other.wall_render.enabled);
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void gems_are_picked_up_scored_for_the_own_team_and_dropped_where_the_carrier_dies()
    {
        // gem_ms 300 makes gems appear quickly; raising it later stops new gems, so the counts
        // stay fixed.
        server s = enter_battle(0, x => x.gem_ms = 300);
        try
        {
            place(me, Vector3.zero);
            wait_for(() => me.gem_count >= 2, 5, "gems picked");
            s.gem_ms = 100000;
            wait(1.5f);
            int n = me.gem_count;
            // After a short while the team 0 score has to equal the gems the own character
            // carries, with team 1 still at zero.
            wait_for(() => in_game_con.team0_gem == n, 3, "team score");
            Assert.Equal(0, in_game_con.team1_gem);
            Assert.Contains("team0_gem_label: " + n, host.screen());
            int lying = all<gem_con>().Count(g => !g.isdead);
            kill_own();
            Assert.Equal(0, me.gem_count);
            wait_for(() => in_game_con.team0_gem == 0, 3, "score dropped");
            // On death every carried gem falls back near the origin, where the carrier stood.
            wait_for(() => all<gem_con>().Count(g => !g.isdead) == lying + n, 2, "gems dropped");
            Assert.All(all<gem_con>(), g => Assert.True(g.transform.position.magnitude < 1.5f));
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void fire_mode_boxes_break_into_powerups_the_players_left_count_and_the_own_death_ends_it()
    {
        server s = enter_battle(2);
        try
        {
            // Mode 2 rooms hold ten players, each on its own team.
            Assert.Equal(10, sm.cha_state_list.Count);
            Assert.True(ig.fire_mode.activeSelf);
            wait_for(() => host.screen().Contains("fire_player_left_uilabel: 10"), 2, "players left");
            powerbox_con box = all<powerbox_con>().Single(b => b.transform.position == new Vector3(0, 0, -8));
            place(me, new Vector3(0, 0, -11));
            wait(0.1f);
            // Low hp lets a single shot break the box.
            box.hp = 100;
            stick_fire(box.transform.position);
            wait_for(() => box.isdead, 2, "box broken");
            Assert.False(box.box.activeSelf);
            wait_for(() => all<powerup_con>().Length == 1, 3, "powerup");
            powerup_con pu = all<powerup_con>()[0];
            Assert.True(Vector3.Distance(pu.transform.position, box.transform.position) < 1);
            place(me, pu.transform.position);
            // Picking up the powerup is expected to add 20 to attack and 40 to super.
            wait_for(() => me.ani_con.attack_add == 20 && me.ani_con.super_add == 40, 1, "powered up");
            wait(0.5f);
            using (peer p = new peer(s.battle_port))
            {
                p.join(scene_manager.room_id, 777, 2);
                // A player who joins later gets the broken box ids in "pb". No "pu" is expected,
                // since the powerup has been taken.
                Assert.Equal("[" + box.id + "]", (string)p.wait("pb")["str"]);
                Assert.Null(p.last("pu"));
            }

            state_con bot = sm.cha_state_list.First(c => c != me);
            place(bot, me.pos + new Vector3(0, 0, 4));
            wait(1.8f);
            bot.hp = 10;
            bot.damage_time = Time.time;
            stick_fire(bot.pos);
            wait_for(() => bot.is_dead, 3, "bot out");
            wait(0.2f);
            // One player out brings the players-left label from 10 to 9.
            Assert.Contains("fire_player_left_uilabel: 9", host.screen());
            // In mode 2 the own death ends the battle, because there is no respawn.
            kill_own();
            wait(0.2f);
            Assert.True(scene_manager.battle_end);
            wait_for(() => Engine.scene_name == "battle_end", 6, "end");
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void an_enemy_in_a_bush_is_hidden_until_the_own_character_comes_near()
    {
        server s = enter_battle(0);
        try
        {
            block_mark bush = all<block_mark>().Single(b => b.pos == new Vector3(-6, 0, -10));
            state_con bot = cha(-1);
            place(bot, bush.pos);
            // The bot needs some time in the bush before it is hidden.
            wait(1.2f);
            Assert.True(bot.ani_con.ishide);
            Assert.All(bot.ani_con.renders, r => Assert.False(r.enabled));
            // 1.5 units away counts as near enough to reveal it.
            place(me, bush.pos + new Vector3(1.5f, 0, 0));
            wait(0.3f);
            Assert.False(bot.ani_con.ishide);
            Assert.All(bot.ani_con.renders, r => Assert.True(r.enabled));
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void defend_towers_take_damage_and_report_it_to_the_score()
    {
        server s = enter_battle(3);
        try
        {
            Assert.True(ig.robo_mode.activeSelf);
            // Mode 3 has defend towers; the enemy tower is team 1 and starts at 16000.
            defend_con tower = all<defend_con>().Single(d => d.team_id == 1);
            place(me, new Vector3(-3, 0, 17));
            wait(0.1f);
            stick_fire(tower.transform.position);
            int atk = me.data_con.cha_data.attack_damage;
            wait_for(() => tower.hp < 16000, 2, "tower hit");
            wait_for(() => ig.team1_robo == 16000 - atk, 3, "reported");
            Assert.Equal(16000, ig.team0_robo);
            wait(0.3f);
            Assert.Equal(16000 - atk, tower.hp);
            Assert.Contains("hp_white: " + (16000 - atk), host.screen());
            // The label shows the remaining share rounded down; with an attack of 300, 15700 of
            // 16000 is 98.1% and reads 98%.
            Assert.Contains("team1_robo_label: 98%", host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void the_battle_ends_stops_disconnects_and_goes_back_to_the_hub_with_its_results()
    {
        // battle_length 30 makes the battle end early enough for this test to wait for it.
        server s = enter_battle(0, x => x.battle_length = 30);
        try
        {
            wait_for(() => scene_manager.battle_end, 5, "end");
            output.WriteLine(host.screen());
            Assert.Equal(999, end_manager.winner_team);
            Assert.False(battle_check.inbattle);
            Assert.Same(effect_manager.e.end_sound, effect_manager.e.maudio.clip);
            Assert.False(sm.music.isPlaying);
            // The battle connection is expected to stay open for a moment after the end and then
            // close within four seconds.
            Assert.True(lanridex_client.is_battle_connected);
            wait_for(() => !lanridex_client.is_battle_connected, 4, "disconnect");
            game.wait_for_scene("battle_end", 2);
            game.wait_for_scene("mainbar", 10);
            Assert.Contains("player_coin_label: 512", host.screen());
            // The results are checked on the hub's coin label and on bar 3's daily labels.
            host.run_command("button select_bar 3");
            Assert.Contains("daily_starplayer_label: 1 / 10", host.screen());
        }
        finally
        {
            finish(s);
        }
    }

    [Fact]
    public void two_clients_in_one_match_see_each_other_move_attack_and_die()
    {
        server s = game.online();
        // A fill time of one second lets the peer's match wait long enough for the own client to
        // join it.
        s.match_fill_ms = 1000;
        try
        {
            game.enter_hub();
            wait_for(() => lanridex_client.is_lobby_connected, 5, "lobby");
            int rid;
            using (peer lobby = new peer(s.lobby_port))
            {
                // The peer enters the queue before the own client, so it is players[0] and on team
                // 0, and the own client, at index 1, is on team 1.
                lobby.send(new { type = "login", pid = 777 });
                lobby.wait("login");
                lobby.send(new { type = "matchup", pid = 777, mode = 0, event_id = 0, scene_id = 0, player = new { player_id = 777, cha_id = 1, player_name = "PEER" } });
                host.run_command("button refresh_event_detail 0");
                host.run_command("button select_event_cha 0");
                rid = (int)lobby.wait("gobattle")["id"];
            }
            wait_for(() => Engine.scene_name.StartsWith("bf_") && sm.cha_con_player.netobj, 10, "battle");
            // Team 1 plays from the positive-z side, so the field, camera and hp bars are turned
            // by 180 degrees.
            Assert.Equal(1, me.team_id);
            Assert.True(scene_manager.cam_reversed);
            Assert.Equal(180f, sm.battle_field.transform.eulerAngles.y, 1);
            Assert.Equal(180f, sm.cam_con.transform.eulerAngles.y, 1);
            Assert.True(me.pos.z > 0);
            Assert.All(all<hp_bar_con>(), b => Assert.Equal(180f, b.transform.eulerAngles.y, 1));

            using (peer p = new peer(s.battle_port))
            {
                int obj = p.join(rid, 777, 0);
                state_con other = cha(777);
                wait_for(() => other.netobj && !other.netobj.ismine, 3, "peer's net object");
                // In the "up" array, index 0 is hp, indexes 1 and 2 are x and z in hundredths, and
                // index 5 is the dead flag; 200 and -300 put the peer at (2, 0, -3).
                Func<int, int, int, string> up = (x, z, dead) => JsonConvert.SerializeObject(new { p = new[] { 1200, x, z, 90, 0, dead, 0, 0 } });
                p.send(new { type = "up", aid = rid, objid = obj, upstr = up(200, -300, 0) });
                wait_for(() => Vector3.Distance(other.pos, new Vector3(2, 0, -3)) < 0.3f, 3, "peer seen moving");

                int mine = me.netobj.id;
                // Reads a position back from an "up" message the peer received, turning hundredths
                // into units.
                Func<JObject, Vector3> at = m => { JArray a = (JArray)JObject.Parse((string)m["str"])["p"]; return new Vector3((int)a[1] * 0.01f, 0, (int)a[2] * 0.01f); };
                Vector3 seen0 = at(p.wait("up", m => (int)m["id"] == mine));
                stick_move(0, 0.15f, 0.5f);
                wait(0.3f);
                // The position the peer last received has to match the own character after it
                // moved more than half a unit.
                Assert.True(Vector3.Distance(at(p.last("up", m => (int)m["id"] == mine)), me.pos) < 0.3f && Vector3.Distance(seen0, me.pos) > 0.5f, "seen by the peer");

                rpc_value r = new rpc_value { y = 0, apos = other.pos + Vector3.forward * 5, atid = 9, isorg = 1 };
                // The value contains Vector3 fields. Vector3's properties, such as normalized,
                // return Vector3 again, and Json.NET reports these as a self-referencing loop
                // unless loops are ignored.
                p.send(new { type = "rpc", aid = rid, objid = obj, rpcstr = JsonConvert.SerializeObject(new { fun = "ani_attack_net", value = r }, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }), tar = 1 });
                // The attack from the rpc has to appear as a bullet owned by the peer's character,
                // with isreal false and the attack id it sent.
                wait_for(() => all<bullet_con>().Any(b => b.owner == other.ani_con && !b.isreal && b.attack_id == 9), 2, "peer's attack");
                p.send(new { type = "area_data", adt = "bullet", aid = rid, pid = 777, bnl = new[] { new { pid = 777, nm = "cha_1_super", atid = 3, buid = 1, posx = 100, posz = 200, hp = 0 } } });
                wait_for(() => all<bullet_con>().Any(b => b.prefab_name == "cha_1_super" && b.owner == other.ani_con), 2, "peer's bullets synced");

                // Facing -z on team 1, the peer is put four units in front of the own character.
                Vector3 front = me.pos + new Vector3(0, 0, -4);
                p.send(new { type = "up", aid = rid, objid = obj, upstr = up((int)(front.x * 100), (int)(front.z * 100), 0) });
                wait_for(() => Vector3.Distance(other.pos, front) < 0.3f, 3, "peer in front");
                stick_fire(other.pos);
                // The own attack has to reach the peer as an ani_attack_net rpc.
                Assert.Contains("ani_attack_net", (string)p.wait("rpc", m => (int)m["id"] == mine)["str"]);
                wait_for(() => other.hp < 1200, 2, "peer hit");
                // A lingering, reported super (slow bullets the owner keeps in sync).
                me.ani_con.super_bullet_prefab.GetComponent<bullet_con>().can_report = true;
                me.data_con.cha_data.super_speed = 0.5f;
                me.state_super_charge(50);
                wait(0.5f);
                host.run_command("button ui_super");
                stick_fire(other.pos + Vector3.right * 3);
                // The bullet report carries the own player id and the cha_0_super prefab name.
                Assert.Contains("\"nm\":\"cha_0_super\"", (string)p.wait("bullet", m => (int)m["id"] == bs_class.player_id, 3)["str"]);

                // Dead flag 1 at index 5 makes the peer's character die and hide here.
                p.send(new { type = "up", aid = rid, objid = obj, upstr = up(200, -300, 1) });
                wait_for(() => other.is_dead, 2, "peer seen dead");
                Assert.False(other.ani_con.renders[0].enabled);
                kill_own();
                // The own death has to go out as an "up" with the dead flag set.
                p.wait("up", m => (int)m["id"] == mine && (int)JObject.Parse((string)m["str"])["p"][5] == 1, 2);

                Assert.Matches("ping: [0-9]+ms", UnityEngine.Object.FindObjectOfType<showfps>().fpsstr);
            }
        }
        finally
        {
            finish(s);
        }
    }

    // ---------------------------------------------------------------- rules, on an arena without a server

    // Player 1 (own, team 0) and bots; the own network object comes as the battle server sends it.
    static void offline_arena(int mode, int count)
    {
        game.fresh();
        host.register_all();
        bs_class.player_data = new player_data { player_settings = new player_settings() };
        // Three characters' base data with hp 1000, attack 300 and super 500, which the offline
        // tests rely on.
        bs_class.cha_base_data = Enumerable.Range(0, 3).Select(i => new cha_base_data { hp = 1000, atk = 300, super = 500 }).ToArray();
        lanridex_client.player_id = 1;
        // Index 0 is the own player, id 1, on team 0. The rest are bots -1, -2, ... on alternating
        // teams, or each on its own team in mode 2.
        lanridex_client_manager.players = Enumerable.Range(0, count).Select(i => new net_cha_data { player_id = i == 0 ? 1 : -i, team_id = mode == 2 ? i : i % 2, player_name = "P" + i }).ToArray();
        scene_manager.game_mode = mode;
        scene_manager.room_id = 1;
        lanridex_client_manager m = new GameObject("manager").AddComponent<lanridex_client_manager>();
        Engine.load_scene(mode == 2 ? "bf_fire_0" : "bf_gem_0");
        game.run(0.1f);
        // id 5 becomes the own network object only once this message is handled on a later frame,
        // so the game is run after it.
        net(m, "born_netobj", 5, "{\"pid\":1,\"aid\":1,\"nm\":\"cha/netobj\",\"inf\":\"\",\"team\":0,\"cid\":0}");
        game.run(1.2f);
    }

    static void net(lanridex_client_manager m, string type, int id, string str)
    {
        // Each message is queued as one JSON line ending in "\r"; the effects show only after the
        // game runs a frame.
        lock (m.battle_str) m.battle_str.Add(JsonConvert.SerializeObject(new { type, id, str }) + "\r");
    }

    [Fact]
    public void the_own_character_dies_once_and_network_deaths_reach_only_characters_without_a_network_object()
    {
        offline_arena(0, 3);
        state_con bot = cha(-1), mate = cha(-2);
        me.gem_count = 3;
        // A hit one short of the hp leaves the character alive with 1 hp.
        me.state_get_damage(me.hp - 1, 0, true, bot);
        Assert.False(me.is_dead);
        game.run(0.5f);
        me.state_get_damage(50, 0, true, bot);
        float dead_at = me.dead_time;
        // Death clears the carried gems and control and turns off the collider.
        Assert.True(me.is_dead && me.hp == 0 && me.gem_count == 0 && !me.cha_con.can_control);
        Assert.False(me.GetComponent<Collider>().enabled);
        int numbers = all<blood_show>().Length;
        game.run(0.5f);
        me.state_get_damage(50, 0, true, bot);
        // Damage and a network death after the character is already dead have to leave dead_time
        // unchanged.
        sm.scene_manager_cha_dead_net(1);
        Assert.Equal(dead_at, me.dead_time);
        Assert.Equal(numbers - 1, all<blood_show>().Length);

        // A bot without a network object does not die from local damage; only
        // scene_manager_cha_dead_net kills it, and scene_manager_cha_reborn_net restores full hp.
        bot.state_get_damage(bot.hp, 0, false, me);
        Assert.False(bot.is_dead);
        sm.scene_manager_cha_dead_net(-1);
        Assert.True(bot.is_dead && !bot.cha_con.can_control);
        sm.scene_manager_cha_reborn_net(-1);
        Assert.True(!bot.is_dead && bot.hp == bot.data_con.cha_data.max_hp);

        lanridex_client_manager m = sm.manager;
        // id 6 gives mate a network object that is not the own one.
        net(m, "born_netobj", 6, "{\"pid\":-2,\"aid\":1,\"nm\":\"cha/netobj\",\"inf\":\"\",\"team\":0,\"cid\":0}");
        game.run(0.1f);
        Assert.False(mate.netobj.ismine);
        // Once it has a network object, neither the dead-net call nor local damage kills mate;
        // only its "up" messages do.
        sm.scene_manager_cha_dead_net(-2);
        Assert.False(mate.is_dead);
        mate.state_get_damage(mate.hp, 0, true, bot);
        Assert.False(mate.is_dead);
        net(m, "up", 6, "{\"p\":[0,100,200,0,0,1,0,0]}");
        game.run(0.1f);
        Assert.True(mate.is_dead);
        // hp 1000 with the dead flag cleared brings mate back with that hp.
        net(m, "up", 6, "{\"p\":[1000,100,200,0,0,0,0,0]}");
        game.run(0.1f);
        Assert.True(!mate.is_dead && mate.hp == 1000);
    }

    [Fact]
    public void the_own_character_is_reborn_five_seconds_after_death_but_not_in_fire_mode_which_ends_when_one_is_left()
    {
        offline_arena(0, 2);
        place(me, new Vector3(3, 0, 0));
        kill_own();
        // Still dead at 4.9 s and reborn by 5.1 s, at the birth point with full hp and control.
        game.run(4.9f);
        Assert.True(me.is_dead);
        game.run(0.2f);
        Assert.True(!me.is_dead && me.cha_con.can_control && me.hp == me.data_con.cha_data.max_hp);
        Assert.Equal(me.data_con.bornpos.position, me.transform.position);

        offline_arena(2, 3);
        // Even with a one-second reborn time, mode 2 keeps the own character dead and ends the
        // battle.
        scene_manager.reborn_time = 1;
        kill_own();
        game.run(2.5f);
        Assert.True(me.is_dead);
        Assert.True(scene_manager.battle_end);

        offline_arena(2, 3);
        // With three players, the first bot out leaves two and the battle goes on; the second
        // leaves only the own character, which ends it.
        cha(-1).state_dead(3);
        game.run(0.2f);
        Assert.False(scene_manager.battle_end);
        Assert.Equal(2, ig.player_left);
        cha(-2).state_dead(3);
        game.run(0.2f);
        Assert.True(scene_manager.battle_end);
        Assert.False(me.is_dead);
    }

    [Fact]
    public void a_bullet_in_two_enemies_at_once_dies_once_and_a_lobbed_shell_with_a_speed_bias_lands_at_the_aim_point()
    {
        offline_arena(0, 4);
        bullet_con shot = me.ani_con.attack_bullet_prefab.GetComponent<bullet_con>();
        // The shot spawns a super bullet when it dies, so the count of spawned supers counts the
        // shot's deaths.
        shot.dead_born_prefab = me.ani_con.super_bullet_prefab;
        Vector3 p = me.pos + new Vector3(0, 0, 4);
        place(cha(-1), p);
        // Both enemies stand at one point (-1 and -3 are both odd indexes, team 1), and exactly
        // one super has to be spawned.
        place(cha(-3), p);
        cam_con.cc.cam_cha_attack(p);
        Assert.True(game.run_until(() => cha(-3).hp < 1000, 2), "hit");
        Assert.Equal(1, all<bullet_con>().Count(b => b.prefab_name == "cha_0_super"));

        shot.dead_born_prefab = null;
        shot.can_ballistic = true;
        me.data_con.cha_data.attack_speed_bias = 10;
        // A fixed random table takes the randomness out of the speed bias.
        me.ani_con.rand_table = Enumerable.Repeat(2, 12).ToArray();
        Vector3 aim = me.pos + new Vector3(-3, 0, 3), last = Vector3.zero;
        // Two seconds let the attack reload.
        game.run(2);
        cam_con.cc.cam_cha_attack(aim);
        bullet_con shell = null;
        Assert.True(game.run_until(() => (shell = all<bullet_con>().FirstOrDefault(b => b.can_ballistic)) != null, 1), "shell");
        // Records the shell's position each frame until it is destroyed, so last is where it was
        // on its final frame.
        game.run_until(() => { if (!shell) return true; last = shell.transform.position; return false; }, 5);
        Assert.True(Vector3.Distance(new Vector3(last.x, 0, last.z), aim) < 0.5f, "landed at " + last);
    }

    [Fact]
    public void blocks_broken_here_regrow_those_broken_by_this_client_or_the_server_stay_until_the_list_drops_them()
    {
        offline_arena(0, 2);
        block_con bc = UnityEngine.Object.FindObjectOfType<block_con>();
        block_mark[] walls = all<block_mark>().Where(b => !b.isbush).OrderBy(b => b.id).ToArray();
        block_mark bush = all<block_mark>().First(b => b.isbush);
        // A local break with false gives deadstate 1; with true it gives 2 and its id is listed in
        // dead_block.
        walls[0].tell_block_dead(false);
        walls[1].tell_block_dead(true);
        Assert.Equal(new[] { 1, 2 }, new[] { walls[0].deadstate, walls[1].deadstate });
        Assert.Equal(new[] { walls[1].id }, bc.dead_block);
        // block_do_reborn leaves walls[1] at 2, and the wall list from the network sets walls[0]
        // and walls[2] to 3, even though walls[0] was at 1.
        walls[1].block_do_reborn();
        bc.block_con_data_net(new List<int> { walls[0].id, walls[2].id }, false);
        Assert.Equal(new[] { 3, 2, 3 }, walls.Take(3).Select(w => w.deadstate));
        // After about a second dead_block is empty again.
        game.run(1.1f);
        Assert.Empty(bc.dead_block);
        walls[3].tell_block_dead(false);
        // walls[3], broken locally with state 1, regrows by itself within 3.2 s, with its renderer
        // and collider back.
        game.run(3.2f);
        Assert.Equal(new[] { 3, 2, 3, 0 }, walls.Take(4).Select(w => w.deadstate));
        Assert.True(walls[3].wall_render.enabled && walls[3].GetComponent<Collider>().enabled);
        walls[4].tell_block_dead(false);
        // An empty wall list puts the freshly broken walls[4] back to 0 at once, while walls[0]
        // and walls[2] keep 3 and walls[1] keeps 2.
        bc.block_con_data_net(new List<int>(), false);
        Assert.Equal(new[] { 3, 2, 3, 0, 0 }, walls.Take(5).Select(w => w.deadstate));

        // With true the list is read as bushes: a listed bush goes to 3 with its renderer off, and
        // an empty list brings it back to 0.
        bc.block_con_data_net(new List<int> { bush.id }, true);
        Assert.Equal(3, bush.deadstate);
        Assert.False(bush.bush_render[bush.bush_id].enabled);
        bc.block_con_data_net(new List<int>(), true);
        Assert.Equal(0, bush.deadstate);
    }

    [Fact]
    public void the_hud_counts_down_the_last_fifteen_seconds_coloured_and_sounded_once_a_second_and_puts_the_own_team_first()
    {
        offline_arena(0, 2);
        in_game_con g = ig;
        AudioSource a = effect_manager.e.maudio;
        in_game_con.team0_gem = in_game_con.team1_gem = 0;
        // count_time 999 is above the last fifteen seconds, so the countdown label stays empty.
        // time_show 900 shows as 01:00.
        g.count_time = 999;
        g.time_show = 900;
        g.refresh_ui();
        Assert.Equal("", g.gem_count_time_label.text);
        Assert.Equal("01:00", g.head_time_label.text);
        g.count_time = 150;
        // time_show 1380 gives 00:12 and count_time 150 gives "15"; at 0-0 the label takes
        // lost_color and the countlost sound.
        g.time_show = 1380;
        g.refresh_ui();
        Assert.Equal("15", g.gem_count_time_label.text);
        Assert.Equal("00:12", g.head_time_label.text);
        Assert.Equal(g.lost_color, g.gem_count_time_label.color);
        Assert.Same(effect_manager.e.countlost_sound, a.clip);
        int played = a.play_count;
        // 148 still shows 15, so no second sound is played.
        g.count_time = 148;
        g.refresh_ui();
        Assert.Equal(played, a.play_count);
        // A team 0 lead turns the countdown to win_color with the countwin sound.
        in_game_con.team0_gem = 2;
        g.count_time = 140;
        g.refresh_ui();
        Assert.Equal("14", g.gem_count_time_label.text);
        Assert.Equal(g.win_color, g.gem_count_time_label.color);
        Assert.Same(effect_manager.e.countwin_sound, a.clip);
        g.count_time = 124;
        g.refresh_ui();
        // Calling refresh_ui twice in the same second, at 124 shown as "12", plays the sound only
        // once.
        played = a.play_count;
        g.refresh_ui();
        Assert.Equal(played, a.play_count);
        Assert.Equal("12", g.gem_count_time_label.text);
        // At the end of time the label reads BATTLE OVER and the clock 00:00.
        g.count_time = 5;
        g.time_show = 1500;
        g.refresh_ui();
        Assert.Equal("BATTLE OVER", g.gem_count_time_label.text);
        Assert.Equal("00:00", g.head_time_label.text);

        // For a player on team 1 the own team's score goes in the first label, so 0 and 2 swap
        // places.
        cam_con.team_id = 1;
        g.refresh_ui();
        Assert.Equal(new[] { "0", "2" }, new[] { g.team0_gem_label.text, g.team1_gem_label.text });
    }
}

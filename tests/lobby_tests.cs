/*
 * Tests that drive the game through host commands (buttons, typed text, waits) and check the
 * "name: value" lines of the host screen, while peer objects play other players. The peers send
 * newline-ended JSON to the lobby server that game.online() starts anew for each test. Helpers
 * read labels, wait with a five-second limit and build a room with one joined peer; a peer
 * consumes the server's messages in arrival order. The last tests skip the lobby server: a bare
 * TcpListener accepts the client's lobby or battle connection, so closing, resetting and split
 * reads can be checked on the client itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Friend rooms, matchmaking, going to battle and rejoining, played through the host's hub. Other
// players are plain TCP clients of the lobby server (peer).
public class lobby_tests : IDisposable
{
    /// <summary>
    /// Replaced in the account test (stop, then start with a file), so Dispose always stops the
    /// server that is current at the end.
    /// </summary>
    server s;
    /// <summary>
    /// Kept in creation order: pid is 7001 plus the index, and tests reach peers by index
    /// (peers[5], peers[8], peers[14]).
    /// </summary>
    readonly List<peer> peers = new List<peer>();

    public lobby_tests()
    {
        // A new game process starts outside any room.
        room_con.in_room = false;
        s = game.online();
    }

    public void Dispose()
    {
        // All peer connections are closed before the server is stopped.
        peers.ForEach(p => p.Dispose());
        s.stop();
    }

    // Another player on the lobby server, speaking its JSON lines.
    class peer : IDisposable
    {
        public readonly int pid;
        readonly TcpClient tcp;
        /// <summary>
        /// Every parsed message in arrival order, filled by the reader thread and searched by next,
        /// both under lock(got).
        /// </summary>
        readonly List<JObject> got = new List<JObject>();
        /// <summary>
        /// Index just after the last message next returned; earlier messages, matched or not, are
        /// never searched again.
        /// </summary>
        int seen;

        public peer(server s, int pid)
        {
            this.pid = pid;
            // Connects to loopback on the current server's lobby_port; the constructor blocks
            // until the connection is made.
            tcp = new TcpClient("127.0.0.1", s.lobby_port);
            // The reader starts before login is sent, so no reply can arrive unread; as a
            // background thread it never keeps the process alive.
            new Thread(read) { IsBackground = true }.Start();
            send(new { type = "login", pid });
        }

        void read()
        {
            try
            {
                // ReadLine ends a line at \n, \r or \r\n, and each line is parsed as one JSON
                // object.
                StreamReader r = new StreamReader(tcp.GetStream());
                string line;
                // The loop ends when the server closes the stream; an exception from Dispose
                // closing the client, or from parsing, is swallowed by the empty catch and ends
                // the thread.
                while ((line = r.ReadLine()) != null)
                {
                    lock (got)
                    {
                        got.Add(JObject.Parse(line));
                    }
                }
            }
            catch
            {
            }
        }

        public void send(object m)
        {
            // One message is one UTF-8 JSON line ended by \r\n.
            byte[] b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(m) + "\r\n");
            tcp.GetStream().Write(b, 0, b.Length);
        }

        /// <summary>
        /// State 0 is not ready and 1 ready, as ready() and the room asserts use them; for pid 7001
        /// the name is "PEER 7001".
        /// </summary>
        public object me(int state = 0) => new { player_id = pid, cha_id = 1, player_name = "PEER " + pid, state };

        // The next message of that type (whose str, parsed when JSON, passes ok), running the game
        // while waiting.
        public JObject next(string type, Func<JObject, bool> ok = null)
        {
            JObject found = null;
            // wait_for keeps the game running while this is polled, for at most 5 seconds.
            game.wait_for(() =>
            {
                lock (got)
                {
                    // The filter is given the parsed str of a message of the right type, not the
                    // message itself.
                    int i = got.FindIndex(seen, m => (string)m["type"] == type && (ok == null || ok(str(m))));
                    if (i >= 0)
                    {
                        found = got[i];
                        seen = i + 1;
                    }
                }
                return found != null;
            }, 5);
            // On timeout the failure names the peer and the type it waited for.
            Assert.True(found != null, "peer " + pid + " got no " + type);
            return found;
        }

        static JObject str(JObject m)
        {
            string t = (string)m["str"];
            // str not starting with "{" gives an empty object instead of a parse.
            return t.StartsWith("{") ? JObject.Parse(t) : new JObject();
        }

        /// <summary>
        /// Returns the parsed str of the next unseen "room" message, optionally the first one ok
        /// accepts.
        /// </summary>
        public JObject room(Func<JObject, bool> ok = null) => str(next("room", ok));

        public void join(string frid) => send(new { type = "joinroom", pid, player = me(), frid });

        /// <summary>
        /// mode is sent as both mode and event_id; the default -1 is what the game sends on ready,
        /// which leaves the event unchanged in the event test.
        /// </summary>
        public void state(string frid, int ready, int mode = -1) => send(new { type = "roomstate", pid, frid, player = me(ready), mode, event_id = mode, scene_id = 0 });

        /// <summary>
        /// Enters matchmaking for that mode, with the mode also as event_id.
        /// </summary>
        public void match(int mode) => send(new { type = "matchup", pid, player = me(), mode, event_id = mode, scene_id = 0, server = "localhost" });

        public void Dispose() => tcp.Close();
    }

    peer add_peer()
    {
        // pid follows the count before adding: the first peer is 7001, the sixth 7006.
        peer p = new peer(s, 7001 + peers.Count);
        peers.Add(p);
        return p;
    }

    static string label(string name)
    {
        // Multiline makes ^ and $ match each screen line; the name is escaped, and null means no
        // such line, which the tests treat as not shown.
        Match m = Regex.Match(host.screen(), "^" + Regex.Escape(name) + ": (.*)$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value : null;
    }

    static int count(string line)
    {
        // Whole lines are compared, so a count is of slots showing exactly that text.
        return host.screen().Split('\n').Count(l => l == line);
    }

    static void wait_shown(Func<bool> done)
    {
        // On timeout the whole screen is the failure message.
        Assert.True(game.wait_for(done, 5), host.screen());
    }

    /// <summary>
    /// Advances the game in 0.02-second steps and checks after each, so short-lived states such as
    /// passing scenes are seen; 8 seconds is about 400 steps.
    /// </summary>
    static bool each_frame(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            host.run_command("wait 0.02");
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    // The hub, the event of that id picked, and a new friend room; returns the room id shown.
    static string create_room(int event_id = 0)
    {
        game.enter_hub();
        // The event is picked before the room is made, so the room takes that event.
        host.run_command("button refresh_event_detail " + event_id);
        host.run_command("button ui_creat_room");
        wait_shown(() => label("room_id_label") != null);
        return label("room_id_label");
    }

    // A room made by the game with one peer in it.
    peer room_with_peer(out string frid, int event_id = 0)
    {
        frid = create_room(event_id);
        peer p = add_peer();
        p.join(frid);
        // First the peer's own room message, then the game showing both slots as not ready.
        p.room();
        wait_shown(() => count("notready_mark: NOT READY") == 2);
        return p;
    }

    [Fact]
    public void creating_a_room_shows_its_id_and_the_own_slot_with_the_host_buttons()
    {
        string frid = create_room();
        Assert.Matches("^[0-9]{6}$", frid);
        Assert.Equal(bs_class.player_name, label("name_label"));
        Assert.Equal(1, count("notready_mark: NOT READY"));
        Assert.Equal("READY", label("ready_button"));
        Assert.Equal("CHANGE EVENT", label("change_event_button"));
        // Alone in the room there is no other slot to kick, and cancel only replaces ready after
        // readying.
        Assert.Null(label("kick_button"));
        Assert.Null(label("cancel_ready_button"));
    }

    [Fact]
    public void a_second_player_joins_with_the_shown_id_and_both_see_two_slots()
    {
        string frid = create_room();
        peer p = add_peer();
        p.join(frid);
        JObject room = p.room();
        Assert.Equal(frid, (string)room["frid"]);
        // The room's order is the game's player first, then the peer.
        Assert.Equal(new[] { bs_class.player_id, p.pid }, room["players"].Select(x => (int)x["player_id"]));
        wait_shown(() => host.screen().Contains("name_label: PEER " + p.pid));
        // A single kick button, on the peer's slot.
        Assert.Equal(1, count("kick_button: KICK"));
    }

    [Fact]
    public void joining_by_a_typed_id_warns_of_a_wrong_id_and_a_full_room_and_enters_a_room_with_space()
    {
        game.enter_hub();
        host.run_command("type join_room_rid_label 000000");
        host.run_command("button ui_join_room");
        wait_shown(() => label("join_warning") == "WRONG ROOM ID");

        peer owner = add_peer();
        // The owner creates a room in mode 3 itself, so the game joins as a non-host.
        owner.send(new { type = "creatroom", pid = owner.pid, player = owner.me(), mode = 3, event_id = 3, scene_id = 0, server = "localhost" });
        string frid = (string)owner.room()["frid"];
        // Owner plus five joiners makes six players, the full room.
        for (int i = 0; i < 5; i++)
        {
            add_peer().join(frid);
        }
        // Waits until the owner's room shows all six before the game tries to join.
        owner.room(r => r["players"].Count() == 6);
        host.run_command("type join_room_rid_label " + frid);
        host.run_command("button ui_join_room");
        wait_shown(() => label("join_warning") == "ROOM IS FULL !");
        Assert.Null(label("room_id_label"));

        // peers[5] is the fifth joiner (peers[0] is the owner); its leaving frees the sixth place.
        peers[5].send(new { type = "leaveroom", pid = peers[5].pid, frid });
        owner.room(r => r["players"].Count() == 5);
        // The typed id is still in the field, so the button alone tries again.
        host.run_command("button ui_join_room");
        wait_shown(() => label("room_id_label") == frid);
        Assert.Null(label("join_warning"));
        Assert.Equal(6, count("notready_mark: NOT READY"));
        Assert.Equal("ROBO MODE", label("mode_label"));
        // Only the room's host sees kick buttons and the event button.
        Assert.Null(label("kick_button"));
        Assert.Null(label("change_event_button"));
    }

    [Fact]
    public void ready_and_cancel_ready_show_on_the_own_slot_and_reach_the_other_player()
    {
        peer p = room_with_peer(out string frid);
        host.run_command("button ui_ready");
        // players[0] is the game, and ready sets its state to 1.
        Assert.Equal(1, (int)p.room()["players"][0]["state"]);
        wait_shown(() => count("ready_mark: READY") == 1);
        Assert.Equal("CANCEL", label("cancel_ready_button"));
        Assert.Null(label("ready_button"));

        host.run_command("button ui_cancel_ready");
        Assert.Equal(0, (int)p.room()["players"][0]["state"]);
        wait_shown(() => count("notready_mark: NOT READY") == 2);
        Assert.Equal("READY", label("ready_button"));
    }

    // The game started again on this device, whose prefs hold a known account: start, then login.
    static void restart()
    {
        // prefs_file is saved across game.fresh, so prefs written earlier are read by the
        // restarted game.
        string prefs = Engine.prefs_file;
        game.fresh();
        Engine.prefs_file = prefs;
        // Statics a new process would start with are reset before the manager scene loads and
        // leads to the start scene.
        logo_con.tried_time = 0;
        host.register_all();
        Engine.load_scene("manager");
        game.wait_for_scene("start", 5);
        wait_shown(() => label("login_button") == "LOGIN");
        host.run_command("button ui_login");
    }

    [Fact]
    public void the_host_changes_the_event_and_a_player_the_own_character_and_ready_keeps_the_event()
    {
        // An account with two characters, the second with 7 trophies, known on this device.
        s.stop();
        string file = Path.GetTempFileName();
        // Account 1001 with password pw; its second character has trophy 7, checked after the
        // character change.
        File.WriteAllText(file, "{accounts:[{id:1001,password:'pw',name:'ANNA',cha_player_data:[{id:0},{id:1,trophy:7}]}]}");
        s = server.start(0, 0, 0, file);
        // The game is pointed at the new server's HTTP and lobby ports.
        bs_class.server_url = "http://127.0.0.1:" + s.http_port + "/";
        bs_class.lobby_port = s.lobby_port;
        game.fresh();
        // Written after game.fresh and before restart, so the login uses this account.
        PlayerPrefs.SetInt("account_id", 1001);
        PlayerPrefs.SetString("password", "pw");
        restart();
        // A successful login ends on mainbar, where the room is then created.
        game.wait_for_scene("mainbar", 5);
        host.run_command("button ui_creat_room");
        wait_shown(() => label("room_id_label") != null);
        string frid = label("room_id_label");
        peer p = add_peer();
        p.join(frid);
        p.room();

        host.run_command("button ui_change_event");
        Assert.Equal("EVENT 3", label("event_2"));
        host.run_command("button ui_room_select_event 2");
        // Choosing an event closes the list, so event_2 is no longer shown.
        Assert.Null(label("event_2"));
        JObject room = p.room();
        // The chosen event sets both the room's mode and event_id to 2.
        Assert.Equal(2, (int)room["mode"]);
        Assert.Equal(2, (int)room["event_id"]);
        wait_shown(() => label("mode_label") == "FIRE MODE");

        host.run_command("button ui_change_room_cha 0");
        host.run_command("button select_event_cha 1");
        Assert.Equal(1, (int)p.room()["players"][0]["cha_id"]);
        // The slot shows the chosen character's trophies, and the chooser closes.
        wait_shown(() => label("trophy_label") == "7");
        Assert.Null(label("cha_00"));

        // Ready sends mode -1: the event stays.
        host.run_command("button ui_ready");
        // Waits for the room message in which the game is ready, then checks that mode and
        // character stayed.
        room = p.room(r => (int)r["players"][0]["state"] == 1);
        Assert.Equal(2, (int)room["mode"]);
        Assert.Equal(1, (int)room["players"][0]["cha_id"]);
        Assert.Equal("FIRE MODE", label("mode_label"));
    }

    [Fact]
    public void the_host_kicks_a_player_out()
    {
        peer p = room_with_peer(out string frid);
        // Slot 1 is the peer's.
        host.run_command("button ui_room_kick 1");
        p.next("kickroom");
        wait_shown(() => count("notready_mark: NOT READY") == 1);
        Assert.Null(label("kick_button"));
    }

    [Fact]
    public void quitting_leaves_the_room_to_the_other_player()
    {
        peer p = room_with_peer(out string frid);
        host.run_command("button ui_quit_room");
        // After the game quits, only the peer is left in the room.
        Assert.Equal(new[] { p.pid }, p.room()["players"].Select(x => (int)x["player_id"]));
        wait_shown(() => label("room_id_label") == null);
        Assert.False(room_con.in_room);
        // Back on the friend room screen, a new room gets a different id.
        host.run_command("click friend_room_button");
        host.run_command("button ui_creat_room");
        wait_shown(() => label("room_id_label") != null && label("room_id_label") != frid);
    }

    [Fact]
    public void only_players_0_is_host_and_the_next_player_becomes_host_when_it_leaves()
    {
        peer p = room_with_peer(out string frid);
        peer q = add_peer();
        q.join(frid);
        p.room(r => r["players"].Count() == 3);
        // A player who is not the host can neither kick nor change the event.
        p.send(new { type = "roomkick", pid = p.pid, frid, kpid = q.pid });
        p.state(frid, 0, 3);
        JObject room = p.room();
        Assert.Equal(3, room["players"].Count());
        Assert.Equal(0, (int)room["mode"]);

        // The game leaves; the peer that joined first is host and kicks the other.
        host.run_command("button ui_quit_room");
        // Waits until p is first in the room, which makes it the host.
        p.room(r => (int)r["players"][0]["player_id"] == p.pid);
        p.send(new { type = "roomkick", pid = p.pid, frid, kpid = q.pid });
        q.next("kickroom");
        Assert.Single(p.room()["players"]);

        // The game joins again and is kicked by that host.
        host.run_command("click friend_room_button");
        host.run_command("type join_room_rid_label " + frid);
        host.run_command("button ui_join_room");
        wait_shown(() => label("room_id_label") == frid);
        Assert.Null(label("kick_button"));
        // The kicked id is the game's own player id, so the game leaves the room.
        p.send(new { type = "roomkick", pid = p.pid, frid, kpid = bs_class.player_id });
        wait_shown(() => label("room_id_label") == null);
        Assert.False(room_con.in_room);
    }

    [Fact]
    public void when_all_are_ready_the_room_goes_through_matchup_to_the_battle_of_its_event()
    {
        s.room_go_ms = 1000;
        // Event 1, so the battle is checked below to run in mode 1.
        peer p = room_with_peer(out string frid, 1);
        p.state(frid, 1);
        host.run_command("button ui_ready");
        p.next("gomatch");
        game.wait_for_scene("matchup", 3);
        JObject go = JObject.Parse((string)p.next("gobattle")["str"]);
        game.wait_for_scene("bf_star_0", 5);
        Assert.Equal(1, (int)go["mode"]);
        // The battle message lists six players.
        Assert.Equal(6, go["players"].Count());
        Assert.Equal(1, scene_manager.game_mode);
        Assert.NotEqual(0, lanridex_client.Instance.battle_id);
    }

    [Fact]
    public void matchmaking_shows_the_count_and_cancel_returns_to_the_hub()
    {
        s.match_fill_ms = 60000;
        game.enter_hub();
        host.run_command("button refresh_event_detail 3");
        host.run_command("button select_event_cha 0");
        game.wait_for_scene("matchup", 3);
        // The game alone in the match counts 1 of 6.
        wait_shown(() => label("found_uilabel") == "1 / 6");
        peer p = add_peer();
        p.match(3);
        // A matchup message's id is the count: 2 after the peer joins, 1 after the game cancels.
        Assert.Equal(2, (int)p.next("matchup")["id"]);
        wait_shown(() => label("found_uilabel") == "2 / 6");

        host.run_command("button ui_cancel");
        Assert.Equal(1, (int)p.next("matchup")["id"]);
        game.wait_for_scene("mainbar", 3);
    }

    [Fact]
    public void a_match_filled_with_bots_connects_to_the_battle_server_and_loads_its_scene()
    {
        s.match_fill_ms = 1500;
        game.enter_hub();
        host.run_command("button refresh_event_detail 0");
        host.run_command("button select_event_cha 0");
        // Starts with the current scene and adds each new one, giving the order of scenes passed
        // through.
        List<string> scenes = new List<string> { Engine.scene_name };
        Assert.True(each_frame(() =>
        {
            if (scenes.Last() != Engine.scene_name)
            {
                scenes.Add(Engine.scene_name);
            }
            return Engine.scene_name == "bf_gem_0";
        }, 8));
        Assert.Equal(new[] { "mainbar", "loading", "matchup", "loading", "bf_gem_0" }, scenes);
        Assert.NotEqual(0, lanridex_client.Instance.battle_id);
        Assert.Equal(6, lanridex_client_manager.players.Length);
        // Besides the game, five players have negative ids and names starting with "BOT ".
        Assert.Equal(5, lanridex_client_manager.players.Count(x => x.player_id < 0 && x.player_name.StartsWith("BOT ")));
        Assert.True(game.wait_for(() => lanridex_client.areas.Count > 0, 3));
    }

    [Fact]
    public void a_full_match_goes_at_once_at_6_players_and_at_10_in_mode_2_each_its_own_team()
    {
        s.match_fill_ms = 60000;
        game.enter_hub();
        host.run_command("button refresh_event_detail 2");
        host.run_command("button select_event_cha 0");
        game.wait_for_scene("matchup", 3);
        // Mode 2 counts up to 10 rather than 6.
        wait_shown(() => label("found_uilabel") == "1 / 10");
        for (int i = 0; i < 9; i++)
        {
            add_peer().match(2);
        }
        // A full match can no longer be left.
        Assert.True(each_frame(() => label("found_uilabel") == "10 / 10", 3));
        Assert.Null(label("cancel_button"));
        // peers[8] is the ninth and last peer added for mode 2.
        JObject go = JObject.Parse((string)peers[8].next("gobattle")["str"]);
        // Each of the ten players has its own team, 0 to 9, and none is a bot.
        Assert.Equal(Enumerable.Range(0, 10), go["players"].Select(x => (int)x["team_id"]));
        Assert.DoesNotContain(go["players"], x => (int)x["player_id"] < 0);
        game.wait_for_scene("bf_fire_0", 5);

        // Mode 0 is full at 6, with teams alternating.
        for (int i = 0; i < 6; i++)
        {
            add_peer().match(0);
        }
        go = JObject.Parse((string)peers[14].next("gobattle")["str"]);
        Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, go["players"].Select(x => (int)x["team_id"]));
    }

    [Fact]
    public void restarting_during_a_battle_goes_back_into_it()
    {
        s.match_fill_ms = 500;
        game.enter_hub();
        host.run_command("button refresh_event_detail 3");
        host.run_command("button select_event_cha 0");
        game.wait_for_scene("bf_defend_0", 8);
        // The battle's room id, to compare after the restart.
        int rid = scene_manager.room_id;

        // The game is closed and started again on this device (a new process: statics at defaults).
        scene_manager.game_mode = 0;
        scene_manager.room_id = 0;
        restart();
        game.wait_for_scene("bf_defend_0", 8);
        Assert.True(scene_manager.isreenter);
        Assert.Equal(rid, scene_manager.room_id);
        // The client's areas contain the saved room id once it is back in the battle.
        Assert.True(game.wait_for(() => lanridex_client.areas.Contains(rid), 3));
        // The own character is back on the battle server.
        Assert.True(game.wait_for(() => ((netobj[])UnityEngine.Object.FindObjectsOfType(typeof(netobj))).Any(n => n.ismine && n.aid == rid), 3));
    }

    // ---------------------------------------------------------------- the client's connections

    lanridex_client_manager manager;

    // The game's client connected to a lobby or battle server that a plain listener plays.
    Socket connect(bool battle)
    {
        game.fresh();
        manager = new GameObject("manager").AddComponent<lanridex_client_manager>();
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        if (battle) manager.lanridex_client.connect_to_battle("127.0.0.1", port);
        else manager.lanridex_client.connect_to_lobby("127.0.0.1", port);
        // Blocks until the client connects; the listener stops after this one accept, and the
        // socket belongs to the caller, which closes it.
        Socket so = l.AcceptSocket();
        l.Stop();
        return so;
    }

    [Fact]
    public void a_refused_closed_or_reset_connection_ends_its_receive_loop_and_shows_as_disconnected()
    {
        game.fresh();
        manager = new GameObject("manager").AddComponent<lanridex_client_manager>();
        manager.lanridex_client.connect_to_lobby("127.0.0.1", game.free_port());
        // With nothing listening the connection is refused, and the receive thread must end within
        // 2000 ms.
        Assert.True(manager.lanridex_client.lobby_thread.Join(2000), "refused: receive loop still runs");

        // Four cases: lobby and battle, each closed normally and with a reset.
        foreach (bool battle in new[] { false, true })
        foreach (bool reset in new[] { false, true })
        {
            Socket so = connect(battle);
            // One line is sent so the connected flag can be seen as set before closing.
            so.Send(Encoding.UTF8.GetBytes("{\"type\":\"x\"}\r\n"));
            Assert.True(SpinWait.SpinUntil(() => battle ? lanridex_client.is_battle_connected : lanridex_client.is_lobby_connected, 2000));
            // Linger on with zero timeout makes Close reset the connection instead of closing it
            // normally.
            if (reset) so.LingerState = new LingerOption(true, 0);
            so.Close();
            // The matching receive thread must end and its flag turn false.
            Assert.True((battle ? manager.lanridex_client.battle_thread : manager.lanridex_client.lobby_thread).Join(2000), "receive loop still runs");
            Assert.False(battle ? lanridex_client.is_battle_connected : lanridex_client.is_lobby_connected);
        }
    }

    [Fact]
    public void a_character_split_by_the_128_byte_reads_arrives_whole()
    {
        foreach (bool battle in new[] { false, true })
        {
            Socket so = connect(battle);
            // The two bytes of the \u00e9 are bytes 127 and 128 of the line.
            string line = "{\"type\":\"x\",\"str\":\"" + new string('a', 108) + "\u00e9\"}\r";
            // The line's own \r is kept and \n is added, so the received string must equal line
            // with its \r: the client ends a line only at \n.
            so.Send(Encoding.UTF8.GetBytes(line + "\n"));
            List<string> got = battle ? manager.battle_str : manager.lobby_str;
            // The line must arrive once, whole, within 2000 ms.
            Assert.True(SpinWait.SpinUntil(() => got.Count == 1, 2000));
            Assert.Equal(line, got[0]);
            so.Close();
        }
    }
}

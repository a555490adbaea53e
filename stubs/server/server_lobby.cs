// The lobby server of the stand-in: login or rejoin, matchmaking with bots, friend rooms, ping.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class server
{
    public class net_cha_data
    {
        public int player_id, cha_id, cha_trophy, cha_hp_lv, cha_atk_lv, cha_super_lv, cha_frag_lv, cha_trophy_lv, team_id;
        public string player_name = "";
        public int state;

        public net_cha_data copy()
        {
            return (net_cha_data)MemberwiseClone();
        }
    }

    // A matchmaking room (one open per mode and event) or a friend room (frid set).
    class room
    {
        public int rid, mode, event_id, scene_id;
        public string frid;
        public List<net_cha_data> players = new List<net_cha_data>();
        public DateTime since, go_at = DateTime.MaxValue;
    }

    readonly Dictionary<int, conn> lobby_players = new Dictionary<int, conn>();
    readonly List<room> matches = new List<room>();
    readonly List<room> friend_rooms = new List<room>();
    int next_rid = 1;

    static int room_size(int mode)
    {
        return mode == 2 ? 10 : 6;
    }

    conn lobby_of(int pid)
    {
        conn c;
        return lobby_players.TryGetValue(pid, out c) ? c : null;
    }

    void lobby_message(conn c, JObject m)
    {
        string type = (string)m["type"];
        if (type == "ping")
        {
            send(c, "ping", get_int(m, "id"), "");
            return;
        }
        if (type == "login")
        {
            c.pid = get_int(m, "pid");
            lobby_players[c.pid] = c;
            area a = areas.Values.FirstOrDefault(x => !x.ended && !x.out_pids.Contains(c.pid) && x.players.Any(p => p.player_id == c.pid));
            if (a != null)
            {
                send(c, "rejoin", a.aid, go_info(a));
            }
            else
            {
                send(c, "login", 1, "");
            }
            return;
        }
        if (c.pid == 0)
        {
            return;
        }
        net_cha_data me = m["player"] is JObject ? m["player"].ToObject<net_cha_data>() : new net_cha_data();
        me.player_id = c.pid;
        string frid = (string)m["frid"] ?? "";
        room r = friend_rooms.FirstOrDefault(x => x.frid == frid);
        int mode = get_int(m, "mode", -1), event_id = get_int(m, "event_id", -1), scene_id = get_int(m, "scene_id", -1);
        switch (type)
        {
            case "matchup":
                match_join(me, mode, event_id, scene_id);
                break;
            case "stopmatch":
                if (!areas.Values.Any(x => !x.ended && x.players.Any(p => p.player_id == c.pid)))
                {
                    leave_matches(c.pid);
                    send(c, "stopmatch", 0, "");
                }
                break;
            case "creatroom":
                leave_rooms(c.pid);
                do
                {
                    frid = rng.Next(100000, 1000000).ToString();
                }
                while (friend_rooms.Any(x => x.frid == frid));
                me.state = 0;
                r = new room { frid = frid, mode = mode, event_id = event_id, scene_id = scene_id };
                r.players.Add(me);
                friend_rooms.Add(r);
                tell_room(r);
                break;
            case "joinroom":
                if (r == null || r.go_at != DateTime.MaxValue)
                {
                    send(c, "noroom", 0, "");
                    break;
                }
                int at = r.players.FindIndex(p => p.player_id == c.pid);
                if (at < 0 && r.players.Count >= 6)
                {
                    send(c, "nomore", 0, "");
                    break;
                }
                if (at < 0)
                {
                    leave_rooms(c.pid);
                    r.players.Add(me);
                }
                else
                {
                    r.players[at] = me;
                }
                tell_room(r);
                break;
            case "leaveroom":
                if (r != null)
                {
                    room_remove(r, c.pid);
                }
                send(c, "leftroom", 0, "");
                break;
            case "roomstate":
                int idx = r == null ? -1 : r.players.FindIndex(p => p.player_id == c.pid);
                if (idx < 0)
                {
                    send(c, "noroom", 0, "");
                    break;
                }
                r.players[idx] = me;
                // Mode -1 leaves the event as it is; only the host (players[0]) changes it.
                if (mode != -1 && idx == 0)
                {
                    r.mode = mode;
                    r.event_id = event_id;
                    r.scene_id = scene_id;
                }
                tell_room(r);
                if (r.players.All(p => p.state != 0) && r.go_at == DateTime.MaxValue)
                {
                    r.go_at = DateTime.Now.AddMilliseconds(room_go_ms);
                    foreach (net_cha_data p in r.players)
                    {
                        send(lobby_of(p.player_id), "gomatch", 0, "");
                    }
                }
                break;
            case "roomkick":
                int kpid = get_int(m, "kpid");
                if (r != null && r.players[0].player_id == c.pid && kpid != c.pid && r.players.Any(p => p.player_id == kpid))
                {
                    room_remove(r, kpid);
                    send(lobby_of(kpid), "kickroom", 0, "");
                }
                break;
        }
    }

    void match_join(net_cha_data me, int mode, int event_id, int scene_id)
    {
        leave_matches(me.player_id);
        room r = matches.FirstOrDefault(x => x.mode == mode && x.event_id == event_id && x.players.Count < room_size(mode));
        if (r == null)
        {
            r = new room { rid = next_rid++, mode = mode, event_id = event_id, scene_id = scene_id, since = DateTime.Now };
            matches.Add(r);
        }
        r.players.Add(me);
        tell_match(r);
        if (r.players.Count >= room_size(mode))
        {
            matches.Remove(r);
            go_battle(r.rid, r.mode, r.event_id, r.scene_id, r.players);
        }
    }

    void tell_match(room r)
    {
        foreach (net_cha_data p in r.players)
        {
            send(lobby_of(p.player_id), "matchup", r.players.Count, r.rid.ToString());
        }
    }

    void leave_matches(int pid)
    {
        foreach (room r in matches.Where(x => x.players.Any(p => p.player_id == pid)).ToList())
        {
            r.players.RemoveAll(p => p.player_id == pid);
            if (r.players.Count == 0)
            {
                matches.Remove(r);
            }
            else
            {
                tell_match(r);
            }
        }
    }

    void tell_room(room r)
    {
        string str = json(new { r.frid, r.players, r.mode, r.event_id, r.scene_id });
        foreach (net_cha_data p in r.players)
        {
            send(lobby_of(p.player_id), "room", 0, str);
        }
    }

    void room_remove(room r, int pid)
    {
        r.players.RemoveAll(p => p.player_id == pid);
        if (r.players.Count == 0)
        {
            friend_rooms.Remove(r);
        }
        else
        {
            tell_room(r);
        }
    }

    void leave_rooms(int pid)
    {
        foreach (room r in friend_rooms.Where(x => x.players.Any(p => p.player_id == pid)).ToList())
        {
            room_remove(r, pid);
        }
    }

    // Fills the players up with bots (negative ids, "BOT n"), sets teams (alternating; in mode 2
    // each its own), opens the battle area and sends "gobattle" to the people.
    void go_battle(int rid, int mode, int event_id, int scene_id, List<net_cha_data> people)
    {
        List<net_cha_data> players = people.Select(p => p.copy()).ToList();
        int trophy = players.Count > 0 ? (int)players.Average(p => p.cha_trophy) : 0;
        for (int n = 1; players.Count < room_size(mode); n++)
        {
            players.Add(new net_cha_data { player_id = -n, cha_id = rng.Next(cha_bases.Length), cha_trophy = trophy, cha_trophy_lv = arena_rank(trophy), player_name = "BOT " + n });
        }
        for (int i = 0; i < players.Count; i++)
        {
            players[i].team_id = mode == 2 ? i : i % 2;
            players[i].state = 0;
        }
        area a = new_area(rid, mode, event_id, scene_id, players);
        foreach (net_cha_data p in people)
        {
            send(lobby_of(p.player_id), "gobattle", rid, go_info(a));
        }
    }

    string go_info(area a)
    {
        return json(new { a.players, a.mode, a.scene_id, server = "127.0.0.1", port = battle_port });
    }

    void lobby_tick(DateTime now)
    {
        foreach (room r in matches.Where(x => (now - x.since).TotalMilliseconds >= match_fill_ms).ToList())
        {
            matches.Remove(r);
            go_battle(r.rid, r.mode, r.event_id, r.scene_id, r.players);
        }
        foreach (room r in friend_rooms.Where(x => x.go_at <= now).ToList())
        {
            // The room stays; its players come back to it unready after the battle.
            r.go_at = DateTime.MaxValue;
            go_battle(next_rid++, r.mode, r.event_id, r.scene_id, r.players);
            r.players.ForEach(p => p.state = 0);
        }
    }

    void lobby_closed(conn c)
    {
        if (lobby_of(c.pid) != c)
        {
            return;
        }
        lobby_players.Remove(c.pid);
        leave_matches(c.pid);
        leave_rooms(c.pid);
    }
}

// The battle server of the stand-in: areas (one per room id) relaying net objects, syncs and
// rpcs, keeping blocks, gems, powerups and scores, ticking the time and ending the battle.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class server
{
    class netobj
    {
        public int id, pid, team, cid;
        public string nm, inf, up;
        public conn owner;
    }

    class area
    {
        public int aid, mode, event_id, scene_id;
        public List<net_cha_data> players;
        public List<conn> members = new List<conn>();
        public List<netobj> objs = new List<netobj>();
        public List<int> blocks = new List<int>(), bushes = new List<int>(), boxes = new List<int>();
        public List<int[]> gems = new List<int[]>(), pus = new List<int[]>();
        public int[] g = new int[2], h = new int[2], r = { 16000, 16000 };
        public DateTime created = DateTime.Now, start, next_gem;
        public bool started, ended;
        public int last_sent = -100, next_item = 1, winner, star;
        public Dictionary<int, DateTime> reborn = new Dictionary<int, DateTime>();
        public HashSet<int> out_pids = new HashSet<int>();
        public Dictionary<int, int> merit = new Dictionary<int, int>();
    }

    readonly Dictionary<int, area> areas = new Dictionary<int, area>();
    int next_obj = 1;

    area new_area(int aid, int mode, int event_id, int scene_id, List<net_cha_data> players)
    {
        return areas[aid] = new area { aid = aid, mode = mode, event_id = event_id, scene_id = scene_id, players = players };
    }

    void battle_message(conn c, JObject m)
    {
        string type = (string)m["type"];
        int aid = get_int(m, "aid");
        area a;
        areas.TryGetValue(aid, out a);
        if (type == "ping")
        {
            send(c, "ping", get_int(m, "id"), "");
        }
        else if (type == "login" || type == "check_connect")
        {
            c.pid = get_int(m, "pid");
            send(c, "login", c.id, "");
        }
        else if (type == "join_area")
        {
            join_area(c, a ?? new_area(aid, get_int(m, "mode"), get_int(m, "event_id"), 0, new List<net_cha_data>()));
        }
        else if (type == "leave_area" && a != null)
        {
            leave_area(c, a);
        }
        else if (a != null && !a.ended && a.members.Contains(c))
        {
            area_message(c, a, type == "area_data" ? (string)m["adt"] : type, m);
        }
        // stopai and show are taken without an answer, and so is anything for an area the sender
        // is not in.
    }

    // The newcomer gets the area as it is: net objects with their last sync, dead blocks and
    // bushes, gems, dead boxes, powerups and the score.
    void join_area(conn c, area a)
    {
        foreach (area other in areas.Values.Where(x => x != a && x.members.Contains(c)).ToList())
        {
            leave_area(c, other);
        }
        send(c, "join_area", a.aid, "");
        if (a.members.Contains(c))
        {
            // A repeated join (the client asks until the first answer comes) gets no second copy.
            return;
        }
        a.members.Add(c);
        if (!a.started)
        {
            a.started = true;
            a.start = DateTime.Now;
            a.next_gem = a.start.AddMilliseconds(gem_ms);
        }
        foreach (netobj o in a.objs)
        {
            send(c, "born_netobj", o.id, born_str(a, o));
            if (o.up != null)
            {
                send(c, "up", o.id, o.up);
            }
        }
        string[] types = { "block", "bush", "gem", "pb", "pu" };
        List<int>[] lists = { a.blocks, a.bushes, a.gems.SelectMany(x => x).ToList(), a.boxes, a.pus.SelectMany(x => x).ToList() };
        for (int i = 0; i < types.Length; i++)
        {
            if (lists[i].Count > 0)
            {
                send(c, types[i], 0, json(lists[i]));
            }
        }
        send(c, "score", 0, json(new { a.g, a.h, a.r }));
        if (a.ended)
        {
            send(c, "end", a.winner, a.star.ToString());
        }
    }

    void leave_area(conn c, area a)
    {
        a.members.Remove(c);
        foreach (netobj o in a.objs.Where(x => x.owner == c).ToList())
        {
            kill(a, o);
        }
    }

    void battle_closed(conn c)
    {
        foreach (area a in areas.Values.Where(x => x.members.Contains(c)).ToList())
        {
            leave_area(c, a);
        }
    }

    void kill(area a, netobj o)
    {
        a.objs.Remove(o);
        all(a, "kill_netobj", o.id, "");
    }

    void all(area a, string type, int id, string str, conn except = null)
    {
        foreach (conn c in a.members.Where(x => x != except).ToList())
        {
            send(c, type, id, str);
        }
    }

    static string born_str(area a, netobj o)
    {
        return json(new { o.pid, a.aid, o.nm, o.inf, o.team, o.cid });
    }

    static List<int> ints(JObject m, string key)
    {
        return m[key] is JArray arr ? arr.Select(x => (int)x).ToList() : new List<int>();
    }

    void area_message(conn c, area a, string type, JObject m)
    {
        net_cha_data me = a.players.FirstOrDefault(p => p.player_id == c.pid);
        int team = me != null && me.team_id == 1 ? 1 : 0, n;
        netobj o = a.objs.FirstOrDefault(x => x.id == get_int(m, "objid"));
        switch (type)
        {
            case "born_netobj":
                o = new netobj { id = next_obj++, pid = c.pid, nm = (string)m["name"] ?? "", inf = (string)m["info"] ?? "", team = get_int(m, "team"), cid = get_int(m, "cid"), owner = c };
                // A player born again (rejoin) replaces its old object of that name.
                a.objs.Where(x => x.pid == o.pid && x.nm == o.nm).ToList().ForEach(x => kill(a, x));
                a.objs.Add(o);
                all(a, "born_netobj", o.id, born_str(a, o));
                break;
            case "kill_netobj":
            case "trans_netobj":
                area to;
                if (o != null)
                {
                    kill(a, o);
                    if (type == "trans_netobj" && areas.TryGetValue(get_int(m, "t_aid"), out to))
                    {
                        to.objs.Add(o);
                        all(to, "born_netobj", o.id, born_str(to, o));
                    }
                }
                break;
            case "up":
                if (o != null)
                {
                    o.up = (string)m["upstr"] ?? "";
                    all(a, "up", o.id, o.up);
                    if (a.mode == 2 && dead_flag(o.up))
                    {
                        a.out_pids.Add(o.pid);
                        check_fire_end(a);
                    }
                }
                break;
            case "rpc":
                // tar 1 (RPC_TYPE.Others) skips the sender; 0 (All) reaches everyone.
                all(a, "rpc", get_int(m, "objid"), (string)m["rpcstr"] ?? "", get_int(m, "tar") == 1 ? c : null);
                break;
            case "block":
            case "bush":
                List<int> list = type == "block" ? a.blocks : a.bushes;
                list.AddRange(ints(m, "blids").Distinct().Where(x => !list.Contains(x)));
                all(a, type, 0, json(list));
                break;
            case "bullet":
                all(a, "bullet", c.pid, m["bnl"] == null ? "[]" : m["bnl"].ToString(Formatting.None), c);
                break;
            case "cha":
                int pid = get_int(m, "pid");
                if (!a.reborn.ContainsKey(pid) && !a.out_pids.Contains(pid))
                {
                    all(a, "chadead", pid, "");
                    if (a.mode == 2)
                    {
                        a.out_pids.Add(pid);
                        check_fire_end(a);
                    }
                    else
                    {
                        a.reborn[pid] = DateTime.Now.AddMilliseconds(chare_ms);
                    }
                }
                break;
            case "gem_dead":
                List<int> gid = ints(m, "gid");
                n = a.gems.RemoveAll(x => gid.Contains(x[0]));
                a.g[team] += n;
                score(a, c, n * 10);
                break;
            case "pb_dead":
                if (!a.boxes.Contains(get_int(m, "pbid")))
                {
                    a.boxes.Add(get_int(m, "pbid"));
                    all(a, "pb", 0, json(a.boxes));
                    born_items(a, a.pus, "pu", 1, get_int(m, "posx"), get_int(m, "posz"));
                }
                break;
            case "pu_dead":
                List<int> puid = ints(m, "puid");
                a.pus.RemoveAll(x => puid.Contains(x[0]));
                break;
            case "born_gem":
            case "born_pu":
                n = Math.Max(0, Math.Min(get_int(m, "co"), 50));
                if (type == "born_gem")
                {
                    a.g[team] = Math.Max(0, a.g[team] - n);
                    score(a, c, -n * 10);
                }
                born_items(a, type == "born_gem" ? a.gems : a.pus, type == "born_gem" ? "gem" : "pu", n, get_int(m, "posx"), get_int(m, "posz"));
                break;
            case "killhead":
                a.h[get_int(m, "team_id") == 1 ? 1 : 0] += Math.Max(0, get_int(m, "headcount"));
                score(a, c, -5);
                break;
            case "defend":
                int t = get_int(m, "team_id") == 1 ? 1 : 0;
                a.r[t] = Math.Max(0, a.r[t] - Math.Max(0, get_int(m, "dmg")));
                score(a, c, get_int(m, "dmg") / 100);
                if (a.r[t] == 0)
                {
                    end_battle(a, 1 - t);
                }
                break;
        }
    }

    // A score change: the sender's merit (for the star player) moves and everyone gets the score.
    void score(area a, conn c, int merit)
    {
        int v;
        a.merit.TryGetValue(c.pid, out v);
        a.merit[c.pid] = v + merit;
        all(a, "score", 0, json(new { a.g, a.h, a.r }));
    }

    static bool dead_flag(string up)
    {
        try
        {
            return (int)JObject.Parse(up)["p"][5] != 0;
        }
        catch
        {
            return false;
        }
    }

    // Fire mode: the battle ends when one player or none is left; the last one wins.
    void check_fire_end(area a)
    {
        List<net_cha_data> alive = a.players.Where(p => !a.out_pids.Contains(p.player_id)).ToList();
        if (a.players.Count > 0 && alive.Count <= 1)
        {
            end_battle(a, alive.Count == 1 ? alive[0].team_id : 999);
        }
    }

    // count items appear around x, z (0.05 units) and the area's whole list goes to everyone.
    void born_items(area a, List<int[]> list, string type, int count, int x, int z)
    {
        for (int i = 0; i < count; i++)
        {
            list.Add(new[] { a.next_item++, x + rng.Next(-10, 11), z + rng.Next(-10, 11) });
        }
        if (count > 0)
        {
            all(a, type, 0, json(list.SelectMany(v => v)));
        }
    }

    void battle_tick(DateTime now)
    {
        // A room nobody joined within a minute is dropped, so its players are not sent to rejoin it.
        foreach (area a in areas.Values.Where(x => !x.started && (now - x.created).TotalSeconds > 60))
        {
            a.ended = true;
        }
        foreach (area a in areas.Values.Where(x => x.started && !x.ended).ToList())
        {
            int t = (int)((now - a.start).TotalMilliseconds / 100);
            if (t >= battle_length)
            {
                all(a, "time", battle_length, "0");
                end_battle(a, -1);
                continue;
            }
            if (t - a.last_sent >= 5)
            {
                a.last_sent = t;
                all(a, "time", t, (battle_length - t <= 150 ? battle_length - t : 999).ToString());
            }
            foreach (int pid in a.reborn.Where(x => x.Value <= now).Select(x => x.Key).ToList())
            {
                a.reborn.Remove(pid);
                all(a, "chare", pid, "");
            }
            if (a.mode == 0 && now >= a.next_gem)
            {
                a.next_gem = now.AddMilliseconds(gem_ms);
                born_items(a, a.gems, "gem", 1, 0, 0);
            }
        }
    }

    // winner -1: decided by the mode's score (gems, heads, robo hp; fire mode: nobody left alone),
    // 999 when equal. The star player is the winners' member with the most merit (gems picked,
    // robo damage; gems dropped and heads lost count against), the first of them on a tie.
    void end_battle(area a, int winner)
    {
        if (a.ended)
        {
            return;
        }
        if (winner < 0)
        {
            int[] s = a.mode == 0 ? a.g : a.mode == 1 ? a.h : a.mode == 3 ? a.r : new int[2];
            winner = s[0] > s[1] ? 0 : s[1] > s[0] ? 1 : 999;
        }
        net_cha_data best = a.players.Where(p => winner == 999 || p.team_id == winner)
            .OrderByDescending(p => a.merit.ContainsKey(p.player_id) ? a.merit[p.player_id] : 0).ThenBy(p => p.player_id < 0).FirstOrDefault();
        a.ended = true;
        a.winner = winner;
        a.star = best == null ? 0 : best.player_id;
        all(a, "end", winner, a.star.ToString());
        foreach (net_cha_data p in a.players.Where(p => p.player_id > 0))
        {
            battle_result(p.player_id, p.cha_id, a.event_id, a.mode, winner == 999 ? 0 : p.team_id == winner ? 1 : -1, p.player_id == a.star);
        }
        save();
    }
}

/*
 * Keeps the lobby and battle connections alive across scenes and routes each server message to the
 * scene controller it concerns. Raw JSON strings collect in lobby_str and battle_str. Update, on
 * Unity's main thread, decodes each one with json_decode and switches on its type in lobby_data or
 * battle_data. These call whichever of logo_con, room_con, match_up_con, scene_manager,
 * in_game_con and block_con are currently set. Battle network objects are spawned from
 * "born_netobj" messages, kept in netobj_all and found by id for "up", "rpc" and "kill_netobj". A
 * once-a-second ping stores the round trip in the static pingms.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Lives through every scene. Holds the lobby and battle connections and hands each server message
/// to the scene object it is meant for, on the main thread.
/// </summary>
public class lanridex_client_manager : MonoBehaviour
{
    public static int unity_scene_id;
    /// <summary>
    /// Set here from "rejoin" messages; join_area reads its Length, so it must be non-null before a
    /// join_area message is handled.
    /// </summary>
    public static net_cha_data[] players;
    public static string[] cha_name = { "cha_0", "cha_1", "cha_2" };
    /// <summary>
    /// Last measured round trip in milliseconds, written only by get_ping.
    /// </summary>
    public static int pingms;
    public static net_cha_data player_cha;

    public lanridex_client lanridex_client;
    public List<string> lobby_str = new List<string>();
    public List<string> battle_str = new List<string>();
    /// <summary>
    /// Own network objects to request from the battle server once an area is joined; emptied on
    /// every join_area and in manager_clear_all.
    /// </summary>
    public List<battle_netobj> need_born_netobj = new List<battle_netobj>();
    /// <summary>
    /// Network objects the battle server has spawned in this client; find_netobj searches it
    /// linearly by id.
    /// </summary>
    public List<netobj> netobj_all = new List<netobj>();

    /// <summary>
    /// Scene controllers, set while their scene runs; a destroyed Unity object tests false, so
    /// handlers skip messages for scenes that are gone.
    /// </summary>
    public logo_con logo_con;
    public room_con room_con;
    public match_up_con match_up_con;
    public scene_manager scene_manager;
    public in_game_con in_game_con;
    public block_con block_con;

    /// <summary>
    /// Each ping gets a new ping_id, and only a reply carrying the latest id is timed against
    /// ping_time.
    /// </summary>
    public int ping_id;
    public int ping_time;
    /// <summary>
    /// Index of the next unread line in each list; lines are never removed, so each index marks how
    /// far processing has got.
    /// </summary>
    int lobby_read;
    int battle_read;

    void Awake()
    {
        // Keeps the manager, and with it both connections, alive across scene loads.
        DontDestroyOnLoad(gameObject);
        lanridex_client = lanridex_client.start();
        lanridex_client.manager = this;
        // Calls send_ping by name after one second and then every second; the name is a string, so
        // renaming send_ping stops the pings without a compile error.
        InvokeRepeating("send_ping", 1, 1);
    }

    void Update()
    {
        // The receive threads add to these lists without a lock, so a line is never removed here
        // while one may be added (that lost lines): lines are read in place, and a slot already
        // counted but not yet written (null) is read next frame.
        while (lobby_read < lobby_str.Count && lobby_str[lobby_read] != null)
        {
            // The post-increment runs before json_decode and lobby_data are called, so a line
            // whose handling throws is still passed over next frame.
            lobby_data(lanridex_client.json_decode(lobby_str[lobby_read++]));
        }
        while (battle_read < battle_str.Count && battle_str[battle_read] != null)
        {
            battle_data(lanridex_client.json_decode(battle_str[battle_read++]));
        }
    }

    void send_ping()
    {
        ping_id++;
        // TickCount counts milliseconds, so the difference taken in get_ping is the round trip in
        // milliseconds.
        ping_time = System.Environment.TickCount;
        // Pings go over the battle connection while it is up and over the lobby otherwise, so
        // pingms measures whichever server the player is using.
        if (lanridex_client.is_battle_connected)
        {
            lanridex_client.battle_ping(ping_id);
        }
        else
        {
            lanridex_client.lobby_ping(ping_id);
        }
    }

    void get_ping(int id)
    {
        // Example: pings 5 and 6 were sent and the reply to 5 arrives after 6 went out; id 5
        // differs from ping_id 6, so nothing is measured.
        if (id == ping_id)
        {
            pingms = System.Environment.TickCount - ping_time;
        }
    }

    /// <summary>
    /// Messages whose scene object is gone are dropped.
    /// </summary>
    void lobby_data(net_data_back d)
    {
        if (d.type == "login" && logo_con)
        {
            logo_con.lobby_good(d.id);
        }
        else if (d.type == "rejoin" && logo_con)
        {
            // The player's battle still runs: go straight back into it.
            JObject j = JObject.Parse(d.str);
            players = j["players"].ToObject<net_cha_data[]>();
            scene_manager.game_mode = (int)j["mode"];
            scene_manager.scene_id = (int)j["scene_id"];
            scene_manager.room_id = d.id;
            lanridex_client.connect_to_battle((string)j["server"], (int)j["port"]);
            logo_con.need_go_battle();
        }
        else if (d.type == "matchup" && match_up_con)
        {
            // d.str carries an integer as text; int.Parse throws on anything else.
            match_up_con.on_match_up_info(d.id, int.Parse(d.str));
        }
        else if (d.type == "stopmatch" && match_up_con)
        {
            match_up_con.match_up_canceled();
        }
        else if (d.type == "gobattle" && match_up_con)
        {
            JObject j = JObject.Parse(d.str);
            match_up_con.match_up_go_battle(d.id, j["players"].ToObject<net_cha_data[]>(), (int)j["mode"], (int)j["scene_id"], (string)j["server"], (int)j["port"]);
            // Runs after match_up_con has been handed the battle details, and reports the battle
            // id d.id back to the lobby.
            lanridex_client.lobby_in_battle(d.id);
        }
        else if (d.type == "room" && room_con)
        {
            JObject j = JObject.Parse(d.str);
            room_con.setup_room((string)j["frid"], j["players"].ToObject<net_cha_data[]>(), (int)j["mode"], (int)j["event_id"], (int)j["scene_id"]);
        }
        else if (d.type == "noroom" && room_con)
        {
            room_con.room_con_no_room();
        }
        else if (d.type == "nomore" && room_con)
        {
            room_con.room_con_no_more();
        }
        else if (d.type == "leftroom" && room_con)
        {
            room_con.room_con_left_room();
        }
        else if (d.type == "kickroom" && room_con)
        {
            room_con.room_con_kick_room();
        }
        else if (d.type == "gomatch" && room_con)
        {
            room_con.room_con_go_match();
        }
        else if (d.type == "ping")
        {
            get_ping(d.id);
        }
    }

    void battle_data(net_data_back d)
    {
        // battle_id is stored even with no match-up scene; only the notification depends on
        // match_up_con.
        if (d.type == "login")
        {
            lanridex_client.battle_id = d.id;
            if (match_up_con)
            {
                match_up_con.match_up_battle_connected();
            }
        }
        else if (d.type == "join_area")
        {
            // Every join records its area id and makes it the latest one.
            lanridex_client.areas.Add(d.id);
            lanridex_client.last_aid = d.id;
            // Only the own network objects are asked for; the others come from their owners.
            for (int i = 0; i < need_born_netobj.Count; i++)
            {
                // Example: players holds ids 4 and 9 and the own id is 4. A queued entry with pid
                // 4 is sent once, with player 4's team_id and cha_id. An entry with pid 9 is never
                // sent and is dropped by the Clear below.
                for (int j = 0; j < players.Length; j++)
                {
                    if (need_born_netobj[i].pid == lanridex_client.player_id && players[j].player_id == need_born_netobj[i].pid)
                    {
                        lanridex_client.battle_born_netobj(need_born_netobj[i].aid, need_born_netobj[i].nm, need_born_netobj[i].inf, need_born_netobj[i].atd, players[j].team_id, players[j].cha_id);
                    }
                }
            }
            need_born_netobj.Clear();
        }
        else if (d.type == "born_netobj" && scene_manager)
        {
            JObject j = JObject.Parse(d.str);
            int pid = (int)j["pid"];
            // Spawns the prefab named nm from Resources at the state_con whose player_id equals
            // pid. The new netobj is linked into that character's state_con, cha_con and ani_con
            // and then registered. If no state_con matches, the message is dropped.
            for (int i = 0; i < scene_manager.cha_state_list.Count; i++)
            {
                state_con sc = scene_manager.cha_state_list[i];
                if (sc.player_id == pid)
                {
                    GameObject obj = Instantiate((GameObject)Resources.Load((string)j["nm"]), sc.transform.position, sc.transform.rotation);
                    netobj n = obj.GetComponent<netobj>();
                    // d.id becomes the object's id, the key later up, rpc and kill_netobj messages
                    // are matched against.
                    n.id = d.id;
                    n.pid = pid;
                    n.aid = (int)j["aid"];
                    // ismine is true only for objects owned by the local player.
                    n.ismine = pid == lanridex_client.player_id;
                    n.manager = this;
                    n.cha_con = sc.GetComponent<cha_con>();
                    sc.netobj = n;
                    n.cha_con.netobj = n;
                    sc.ani_con.netobj = n;
                    netobj_all.Add(n);
                    break;
                }
            }
        }
        else if (d.type == "kill_netobj")
        {
            netobj n = find_netobj(d.id);
            if (n)
            {
                // Destroy takes effect at the end of the frame, so the object is removed from the
                // list first to keep later messages in this frame from reaching it.
                netobj_all.Remove(n);
                Destroy(n.gameObject);
            }
        }
        else if (d.type == "up")
        {
            netobj n = find_netobj(d.id);
            if (n)
            {
                n.netobj_up(d.str);
            }
        }
        else if (d.type == "rpc")
        {
            netobj n = find_netobj(d.id);
            if (n)
            {
                n.netobj_rpc(d.str);
            }
        }
        else if ((d.type == "block" || d.type == "bush") && block_con)
        {
            // Both message types carry a JSON list of ints; the flag tells block_con whether the
            // list is bushes or blocks.
            block_con.block_con_data_net(JsonConvert.DeserializeObject<List<int>>(d.str), d.type == "bush");
        }
        else if (d.type == "bullet" && scene_manager)
        {
            scene_manager.scene_manager_bullet_net(JsonConvert.DeserializeObject<List<bullet_net>>(d.str));
        }
        else if (d.type == "gem" && scene_manager)
        {
            scene_manager.scene_manager_born_gem(JsonConvert.DeserializeObject<List<int>>(d.str));
        }
        else if (d.type == "pb" && scene_manager)
        {
            scene_manager.scene_manager_update_powerbox(JsonConvert.DeserializeObject<int[]>(d.str));
        }
        else if (d.type == "pu" && scene_manager)
        {
            scene_manager.scene_manager_born_powerup(JsonConvert.DeserializeObject<int[]>(d.str));
        }
        else if (d.type == "chadead" && scene_manager)
        {
            scene_manager.scene_manager_cha_dead_net(d.id);
        }
        else if (d.type == "chare" && scene_manager)
        {
            scene_manager.scene_manager_cha_reborn_net(d.id);
        }
        else if (d.type == "score" && in_game_con && scene_manager)
        {
            // g, h and r hold gems, heads and robot hp of team 0 and team 1.
            JObject j = JObject.Parse(d.str);
            in_game_con.team0_gem = (int)j["g"][0];
            in_game_con.team1_gem = (int)j["g"][1];
            in_game_con.team0_head = (int)j["h"][0];
            in_game_con.team1_head = (int)j["h"][1];
            in_game_con.team0_robo = (int)j["r"][0];
            in_game_con.team1_robo = (int)j["r"][1];
            scene_manager.scene_manager_update_defend((int)j["r"][0], (int)j["r"][1]);
        }
        else if (d.type == "time" && in_game_con)
        {
            // d.id is stored both as the server time and as the shown time; d.str is parsed as
            // count_time.
            scene_manager.server_time = d.id;
            in_game_con.time_show = d.id;
            in_game_con.count_time = int.Parse(d.str);
        }
        else if (d.type == "end" && scene_manager)
        {
            scene_manager.scene_manager_battle_end(d.id, int.Parse(d.str));
        }
        else if (d.type == "ping")
        {
            get_ping(d.id);
        }
    }

    netobj find_netobj(int id)
    {
        for (int i = 0; i < netobj_all.Count; i++)
        {
            // The truth test passes over entries whose object Unity has already destroyed, though
            // they stay in the list.
            if (netobj_all[i] && netobj_all[i].id == id)
            {
                return netobj_all[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Called when the battle connection closes: queued battle messages, network objects to ask
    /// for and known network objects are forgotten.
    /// </summary>
    public void manager_clear_all()
    {
        // lobby_str and lobby_read are left alone, so lobby messages keep flowing after the battle
        // link closes. Resetting battle_read together with the list keeps the index from pointing
        // past the end of the emptied list.
        battle_str.Clear();
        battle_read = 0;
        need_born_netobj.Clear();
        netobj_all.Clear();
    }
}

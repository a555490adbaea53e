/*
 * Keeps two TCP links to a game server, one for the lobby and one for battles, and exchanges
 * line-framed JSON messages over each. A caller runs start, assigns manager, then calls
 * connect_to_lobby or connect_to_battle. Each connect opens a socket asynchronously and starts a
 * background thread that reads it, rebuilds lines ending in '\r' and appends them to a list on
 * manager. The lobby_ and battle_ methods each build a Hashtable with a "type" key, serialize it
 * and pass it to send_data. The caller's thread and the receive threads share the static flags,
 * the stop flags and the socket fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

public class lanridex_client
{
    /// <summary>
    /// Set by start; each call to start replaces it with a new client.
    /// </summary>
    public static lanridex_client Instance;
    public Socket battle_socket;
    public Socket lobby_socket;
    public Thread lobby_thread;
    public Thread battle_thread;
    /// <summary>
    /// The lobby mark turns true as soon as the lobby loop sees a connected socket, while the
    /// battle mark turns true only after the battle loop has decoded some data; both fall back to
    /// false when a read returns nothing or a disconnect runs.
    /// </summary>
    public static bool lobby_connected_mark;
    public static bool battle_connected_mark;
    /// <summary>
    /// These follow the matching mark flags in every shown path, except that start and the connect
    /// methods reset only the mark flags.
    /// </summary>
    public static bool is_lobby_connected;
    public static bool is_battle_connected;
    /// <summary>
    /// Receives every complete incoming line through its lobby_str and battle_str lists, and
    /// disconnect_battle calls it, so it must be assigned before the first line arrives and before
    /// any battle disconnect.
    /// </summary>
    public lanridex_client_manager manager;
    /// <summary>
    /// Sent as "pid" in most outgoing messages; being static, it is shared by every instance.
    /// </summary>
    public static int player_id;
    /// <summary>
    /// Area id used by the battle methods that take no aid parameter; connect_to_battle resets it
    /// to 0.
    /// </summary>
    public static int last_aid;
    /// <summary>
    /// Replaced with a new empty list on each connect_to_battle.
    /// </summary>
    public static List < int > areas;
    public int lobby_id;
    public int battle_id;
    /// <summary>
    /// Text of the lobby line received so far. It starts null, and appending to null in C# yields
    /// just the appended text.
    /// </summary>
    public string lobby_cache_str;
    /// <summary>
    /// Stop flag for the battle loop. It is cleared by connect_to_battle and set by
    /// disconnect_battle and by a failed battle connect.
    /// </summary>
    public bool stopthread;
    public string battle_cache_str;
    /// <summary>
    /// Stop flag for the lobby loop, with the same rules as stopthread but for the lobby link.
    /// </summary>
    bool stop_lobby_thread;
    /// <summary>
    /// Stateful UTF-8 decoders, one per link. They are recreated on each connect, so bytes left
    /// over from an earlier connection are dropped.
    /// </summary>
    Decoder lobby_decoder;
    Decoder battle_decoder;
    /// <summary>
    /// Creates the shared client, stores it in Instance and clears both mark flags.
    /// </summary>
    public static lanridex_client start()
    {
        Instance = new lanridex_client() ;
        lobby_connected_mark = false;
        battle_connected_mark = false;
        Debug.Log("lanridex client started!");
        return Instance;
    }
    /// <summary>
    /// Any earlier lobby socket and thread are torn down through disconnect_lobby before new ones
    /// exist. BeginConnect returns at once, so the receive thread starts while the connection may
    /// still be pending, and send_data drops messages sent in that window.
    /// </summary>
    public void connect_to_lobby(string ip, int port)
    {
        if (lobby_socket != null)
        {
            disconnect_lobby();
        }
        stop_lobby_thread = false;
        lobby_connected_mark = false;
        lobby_decoder = Encoding.UTF8.GetDecoder();
        lobby_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        lobby_socket.BeginConnect(ip, port, _ConnectCallback, lobby_socket);
        lobby_thread = new Thread ( lobby_recivebyte );
        lobby_thread.IsBackground = true;
        lobby_thread.Start();
    }
    /// <summary>
    /// Works like connect_to_lobby for the battle link. It also resets areas and sets last_aid to
    /// 0, so methods addressing last_aid target area 0 until it is set again.
    /// </summary>
    public void connect_to_battle(string ip, int port)
    {
        if (battle_socket != null)
        {
            disconnect_battle();
        }
        stopthread = false;
        areas = new List < int > ();
        last_aid = 0;
        battle_connected_mark = false;
        battle_decoder = Encoding.UTF8.GetDecoder();
        battle_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        battle_socket.BeginConnect(ip, port, _ConnectCallback, battle_socket);
        battle_thread = new Thread ( battle_recivebyte );
        battle_thread.IsBackground = true;
        battle_thread.Start();
    }
    /// <summary>
    /// Trace of the framing: a read of "ab\r\ncd" splits on '\n' into "ab\r" and "cd". "ab\r" ends
    /// in '\r' and is queued to manager.lobby_str with its '\r' kept. "cd" waits in lobby_cache_str
    /// until a later read such as "e\r\n" completes it as "cde\r". Empty pieces, like the one after
    /// a final '\n', are skipped.
    /// </summary>
    public void lobby_recivebyte()
    {
        // Polls until stop_lobby_thread is set or the connection ends. Before BeginConnect
        // completes, Connected is false and the loop busy-waits without sleeping.
        while (!stop_lobby_thread)
        {
            if (lobby_socket != null)
            {
                if (lobby_socket.Connected)
                {
                    // Both lobby flags are set on every pass in which the socket is connected,
                    // even before any data has arrived.
                    lobby_connected_mark = true;
                    is_lobby_connected = true;
                    byte[] data = new byte[128];
                    // Receive blocks until data arrives. It returns 0, or throws, when the peer
                    // closes or resets or the socket is closed; the loop then ends.
                    int bytes_recive = 0;
                    try { bytes_recive = lobby_socket.Receive(data); } catch (System.Exception) { }
                    if (bytes_recive == 0)
                    {
                        lobby_connected_mark = false;
                        is_lobby_connected = false;
                        break;
                    }
                    // The decoder keeps a multi-byte UTF-8 character split across two 128-byte
                    // reads until its second half arrives.
                    char[] chars = new char[128];
                    var recivestr = new string(chars, 0, lobby_decoder.GetChars(data, 0, bytes_recive, chars, 0));
                    if (recivestr.Length > 0)
                    {
                        string[] sArray = recivestr.Split('\n');
                        if (sArray != null && sArray.Length > 0)
                        {
                            for (int i = 0; i < sArray.Length; i++)
                            {
                                if (sArray[i] != null && sArray[i] != string.Empty)
                                {
                                    lobby_cache_str += sArray[i];
                                    // A line counts as complete once the accumulated text ends in
                                    // '\r'. This still holds when '\r' and '\n' come in different
                                    // reads: "ab\r" is queued on the first read, and the lone "\n"
                                    // of the next read splits into empty pieces.
                                    if (lobby_cache_str[lobby_cache_str.Length - 1] == '\r')
                                    {
                                        manager.lobby_str.Add(lobby_cache_str);
                                        lobby_cache_str = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs on the battle thread with the same reading, decoding and line splitting as
    /// lobby_recivebyte, and queues complete lines into manager.battle_str.
    /// </summary>
    public void battle_recivebyte()
    {
        while (!stopthread)
        {
            if (battle_socket != null)
            {
                if (battle_socket.Connected)
                {
                    byte[] data = new byte[128];
                    int bytes_recive = 0;
                    try { bytes_recive = battle_socket.Receive(data); } catch (System.Exception) { }
                    if (bytes_recive == 0)
                    {
                        battle_connected_mark = false;
                        is_battle_connected = false;
                        break;
                    }
                    char[] chars = new char[128];
                    var recivestr = new string(chars, 0, battle_decoder.GetChars(data, 0, bytes_recive, chars, 0));
                    if (recivestr.Length > 0)
                    {
                        string[] sArray = recivestr.Split('\n');
                        // Unlike the lobby loop, the battle flags only turn true here, after a
                        // read has produced at least one character.
                        battle_connected_mark = true;
                        is_battle_connected = true;
                        if (sArray != null && sArray.Length > 0)
                        {
                            for (int i = 0; i < sArray.Length; i++)
                            {
                                if (sArray[i] != null && sArray[i] != string.Empty)
                                {
                                    battle_cache_str += sArray[i];
                                    if (battle_cache_str[battle_cache_str.Length - 1] == '\r')
                                    {
                                        manager.battle_str.Add(battle_cache_str);
                                        battle_cache_str = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Each lobby request is one JSON object, for example type "login" with pid 7, sent on
    /// lobby_socket.
    /// </summary>
    public void lobby_login()
    {
        Hashtable data = new Hashtable();
        data.Add("type", "login");
        data.Add("pid", player_id);
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// Newtonsoft serializes net_cha_data as a nested object under "player". The request is also
    /// written to the Unity log.
    /// </summary>
    public void lobby_match_up(net_cha_data player,int mode,int event_id,int scene_id,string server)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "matchup");
        data.Add("pid", player_id);
        data.Add("player", player);
        data.Add("mode", mode);
        data.Add("event_id", event_id);
        data.Add("scene_id", scene_id);
        data.Add("server", server);
        Debug.Log(json_encode(data));
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// The match to cancel is named by an integer rid, while the room methods below use the string
    /// frid.
    /// </summary>
    public void lobby_cancel_match_up(int mode, int rid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "stopmatch");
        data.Add("pid", player_id);
        data.Add("mode", mode);
        data.Add("rid", rid);
        send_data(json_encode(data), lobby_socket);
    }
    public void lobby_in_battle(int rid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "inbattle");
        data.Add("pid", player_id);
        data.Add("rid", rid);
        send_data(json_encode(data), lobby_socket);
    }
    public void lobby_create_room(net_cha_data player,int mode,int event_id,int scene_id,string server)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "creatroom");
        data.Add("pid", player_id);
        data.Add("player", player);
        data.Add("mode", mode);
        data.Add("event_id", event_id);
        data.Add("scene_id", scene_id);
        data.Add("server", server);
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// The player's data is sent along with the room id, as in matchup and creatroom.
    /// </summary>
    public void lobby_join_room(net_cha_data ncd,string frid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "joinroom");
        data.Add("pid", player_id);
        data.Add("player", ncd);
        data.Add("frid", frid);
        send_data(json_encode(data), lobby_socket);
    }
    public void lobby_leave_room(string frid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "leaveroom");
        data.Add("pid", player_id);
        data.Add("frid", frid);
        send_data(json_encode(data), lobby_socket);
    }
    public void lobby_change_room_state(net_cha_data ncd, string frid,int mode,int event_id,int scene_id)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "roomstate");
        data.Add("pid", player_id);
        data.Add("frid", frid);
        data.Add("player", ncd);
        data.Add("mode", mode);
        data.Add("event_id", event_id);
        data.Add("scene_id", scene_id);
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// pid names the sender and kpid names the player to remove.
    /// </summary>
    public void lobby_room_kick(int kpid, string frid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "roomkick");
        data.Add("pid", player_id);
        data.Add("frid", frid);
        data.Add("kpid",kpid);
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// A ping carries only the caller's id and no pid.
    /// </summary>
    public void lobby_ping(int id)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "ping");
        data.Add("id", id);
        send_data(json_encode(data), lobby_socket);
    }
    /// <summary>
    /// Battle messages go to battle_socket, so send_data drops them while that socket is null or
    /// not connected.
    /// </summary>
    public void battle_check_connect()
    {
        Hashtable data = new Hashtable();
        data.Add("type", "check_connect");
        data.Add("pid", player_id);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_login()
    {
        Hashtable data = new Hashtable();
        data.Add("type", "login");
        data.Add("pid", player_id);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_check_room(int aid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "check_room");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_join_area(int aid, int mode, int event_id)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "join_area");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("event_id", event_id);
        data.Add("mode", mode);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_leave_area(int aid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "leave_area");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// name and info are passed through as strings, and autodie, team and cid as integers under
    /// their own keys.
    /// </summary>
    public void battle_born_netobj(int aid, string name, string info, int autodie,int team,int cid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "born_netobj");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("name", name);
        data.Add("info", info);
        data.Add("team", team);
        data.Add("cid", cid);
        data.Add("autodie", autodie);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Carries both the source area aid and the target area t_aid for the object objid.
    /// </summary>
    public void battle_trans_netobj(int aid, int t_aid, int objid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "trans_netobj");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("t_aid", t_aid);
        data.Add("objid", objid);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_kill_netobj(int aid, int objid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "kill_netobj");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("objid", objid);
        send_data(json_encode(data), battle_socket);
    }

    /// <summary>
    /// rpcstr is sent as an opaque string, and tar and mode as integers.
    /// </summary>
    public void battle_rpc(int aid,int objid,string rpcstr,int tar,int mode)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "rpc");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("objid", objid);
        data.Add("rpcstr", rpcstr);
        data.Add("tar", tar);
        data.Add("mode", mode);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_up(int aid, int objid, string upstr)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "up");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("objid", objid);
        data.Add("upstr", upstr);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// t picks the data kind: 0 sends "block" and any other value, for example 1 or -1, sends
    /// "bush". blids becomes a JSON array, and no pid is sent.
    /// </summary>
    public void battle_data_block(int aid, List < int > blids, int t)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("aid", aid);
        if (t == 0)
        {
            data.Add("adt", "block");
        }
        else
        {
            data.Add("adt", "bush");
        }
        data.Add("blids", blids);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Unlike methods that take aid, this one addresses the area held in last_aid.
    /// </summary>
    public void battle_data_cha(int pid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("aid", last_aid);
        data.Add("adt", "cha");
        data.Add("pid", pid);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_data_nonetobj_cha_reborn(int pid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("aid", last_aid);
        data.Add("adt", "chare");
        data.Add("pid", pid);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// The bullet_net list is serialized as a JSON array of objects under "bnl".
    /// </summary>
    public void battle_data_bullet(int aid, List < bullet_net > bnl)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("pid", player_id);
        data.Add("aid", aid);
        data.Add("adt", "bullet");
        data.Add("bnl", bnl);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// cot is sent under the key "co", with the position as integer x and z.
    /// </summary>
    public void battle_born_gem(int cot, int posx, int posz)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "born_gem");
        data.Add("aid", last_aid);
        data.Add("co", cot);
        data.Add("posx", posx);
        data.Add("posz", posz);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Ids go as a JSON array under "gid", for example [3,5], addressed to last_aid.
    /// </summary>
    public void battle_gem_dead(List < int > gid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("adt", "gem_dead");
        data.Add("aid", last_aid);
        data.Add("gid",gid);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Reports the team and its head count to the area in last_aid.
    /// </summary>
    public void battle_head_killed(int tid,int hct)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "killhead");
        data.Add("aid", last_aid);
        data.Add("team_id", tid);
        data.Add("headcount", hct);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Reports damage for a team to the area in last_aid.
    /// </summary>
    public void battle_report_defend_damage(int dmg,int tid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "defend");
        data.Add("aid", last_aid);
        data.Add("team_id", tid);
        data.Add("dmg", dmg);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_powerbox_dead(int pbid, int posx, int posz)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("adt", "pb_dead");
        data.Add("aid", last_aid);
        data.Add("posx", posx);
        data.Add("posz", posz);
        data.Add("pbid", pbid);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Ids go as a JSON array under "puid".
    /// </summary>
    public void battle_powerup_dead(List < int > puid)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "area_data");
        data.Add("adt", "pu_dead");
        data.Add("aid", last_aid);
        data.Add("puid", puid);
        send_data(json_encode(data), battle_socket);
    }
    public void battle_born_powerup(int cot, int posx, int posz)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "born_pu");
        data.Add("aid", last_aid);
        data.Add("co", cot);
        data.Add("posx", posx);
        data.Add("posz", posz);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Sends both pid and last_aid.
    /// </summary>
    public void battle_stop_ai()
    {
        Hashtable data = new Hashtable();
        data.Add("type", "stopai");
        data.Add("pid", player_id);
        data.Add("aid", last_aid);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Carries only its type.
    /// </summary>
    public void battle_show()
    {
        Hashtable data = new Hashtable();
        data.Add("type", "show");
        send_data(json_encode(data), battle_socket);
    }

    public void battle_ping(int id)
    {
        Hashtable data = new Hashtable();
        data.Add("type", "ping");
        data.Add("id", id);
        send_data(json_encode(data), battle_socket);
    }
    /// <summary>
    /// Drops the message without an error when the socket is null or not connected.
    /// </summary>
    public void send_data(string str, Socket so)
    {
        if (so != null)
        {
            if (!so.Connected)
            {
                return;
            }
            // Newtonsoft's default output holds no raw line breaks, because newlines inside string
            // values are escaped. Each message therefore stays one line, and the appended "\r\n"
            // is the terminator the receive loops split on.
            byte[] bytes = Encoding.UTF8.GetBytes(str + "\r\n");
            // BeginSend does not wait; the callback reports a failed send, and ordering across
            // rapid calls depends on the socket.
            so.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, _send_callback, so);
        }
    }
    /// <summary>
    /// The stop flag and connection flags are set before the socket closes. When Close makes a
    /// blocked Receive throw or return 0, the loop then ends instead of polling again.
    /// </summary>
    public void disconnect_lobby()
    {
        stop_lobby_thread = true;
        lobby_connected_mark = false;
        is_lobby_connected = false;
        if (lobby_socket != null)
        {
            // Shutdown runs only when the socket is connected; Close also ends a socket still
            // connecting.
            if (lobby_socket.Connected)
            {
                lobby_socket.Shutdown(SocketShutdown.Both);
            }
            lobby_socket.Close();
            // A null field makes the receive loop skip socket work and makes the next
            // connect_to_lobby skip this teardown.
            lobby_socket = null;
        }
        if (lobby_thread != null)
        {
            lobby_thread.Interrupt();
            lobby_thread.Abort();
        }
        Debug.Log("disconnect lobby server!");
    }
    /// <summary>
    /// Tears the battle link down in the same order as disconnect_lobby, then calls
    /// manager.manager_clear_all, which requires manager to be set.
    /// </summary>
    public void disconnect_battle()
    {
        stopthread = true;
        battle_connected_mark = false;
        is_battle_connected = false;
        if (battle_socket != null)
        {
            if (battle_socket.Connected)
            {
                battle_socket.Shutdown(SocketShutdown.Both);
            }
            battle_socket.Close();
            battle_socket = null;
        }
        if (battle_thread != null)
        {
            battle_thread.Interrupt();
            battle_thread.Abort();
        }
        manager.manager_clear_all();
        Debug.Log("disconnect battle server!");
    }
    /// <summary>
    /// Maps a received line onto net_data_back. Newtonsoft ignores JSON properties that have no
    /// matching field and leaves missing ones at null or 0, and it treats the trailing '\r' as
    /// whitespace.
    /// </summary>
    public net_data_back json_decode(string str)
    {
        return JsonConvert.DeserializeObject<net_data_back>(str);
    }
    public string json_encode(Hashtable data)
    {
        return JsonConvert.SerializeObject(data);
    }
    /// <summary>
    /// Both connects share this callback, and the socket passed as state tells which link finished.
    /// The comparison is by reference with the current fields, so a failed connect on a socket that
    /// has already been replaced sets neither stop flag.
    /// </summary>
    public void _ConnectCallback(System.IAsyncResult a)
    {
        try
        {
            ((Socket)a.AsyncState).EndConnect(a);
        }
        catch (System.Exception e)
        {
            // A failed connect ends the receive loop that waits for it.
            Debug.Log("connect failed: " + e.Message);
            stop_lobby_thread |= a.AsyncState == lobby_socket;
            stopthread |= a.AsyncState == battle_socket;
        }
    }
    /// <summary>
    /// Completes an async send. Errors are only logged, so the message is lost with no retry.
    /// </summary>
    public void _send_callback(System.IAsyncResult a)
    {
        try
        {
            ((Socket)a.AsyncState).EndSend(a);
        }
        catch (System.Exception e)
        {
            Debug.Log("send failed: " + e.Message);
        }
    }
}
/// <summary>
/// Shape of an incoming message: a type, an integer id and a string payload str.
/// </summary>
public class net_data_back
{
    public string type;
    public int id;
    public string str;
}

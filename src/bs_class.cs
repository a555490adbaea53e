/*
 * Defines the game's plain data records as [System.Serializable] classes of public fields with no
 * logic: player and character progress, base tables, maps, and lobby and battle messages. It also
 * defines bs_class, a static holder whose fields keep the connection settings and the current
 * player's data for any code to read or write. The records nest: data_collect gathers one
 * player_data with arrays of cha_player_data and map_player_data, and base_data_collect does the
 * same for the base tables plus day_time_left.
 */
using UnityEngine;

public enum GameMode
{
    /// <summary>
    /// Explicit numbers fix each mode's int value, so ints that hold a mode keep their meaning if
    /// members are reordered; the client manager stores a received mode as a plain int.
    /// </summary>
    gem_mode = 0,
    head_mode = 1,
    fire_mode = 2,
    robo_mode = 3
}

public enum RPC_TYPE
{
    All,
    Others
}

/// <summary>
/// [System.Serializable] lets Unity's serializer keep these public fields when an object of this
/// type sits in a script's field; nested classes and arrays are stored along with it.
/// </summary>
[System.Serializable]
public class player_settings
{
    public int music;
    public int sound;
    public int graphic;
    public int reslution;
    public int control;
}

[System.Serializable]
public class daily_mission
{
    public int winner;
    public int winner_collected;
    public int starplayer;
    public int starplayer_collected;
    public int recharge;
    public int recharge_collected;
}

[System.Serializable]
public class daily_item
{
    public int bought;
    public int coin_type;
    public int price;
}

[System.Serializable]
public class daily_shop
{
    public daily_item[] item_all;
}

[System.Serializable]
public class player_data
{
    public int lv;
    public int total_trophy;
    public int coin;
    public int gem;
    public int soul_stone;
    public player_settings player_settings;
    public daily_mission daily_mission;
    public daily_shop daily_shop;
}

[System.Serializable]
public class player_base_data
{
    public int[] arena_step;
    public int[] cha_hp_price;
    public int[] cha_atk_price;
    public int[] cha_super_price;
    public int[] cha_frag_price;
}

[System.Serializable]
public class cha_base_data
{
    public int rank;
    public int hp;
    public int atk;
    public int super;
    public int[] hp_step;
    public int[] atk_step;
    public int[] super_step;
    public int[] frag_step_hp;
    public int[] frag_step_atk;
    public int[] frag_step_super;
}

[System.Serializable]
public class cha_player_data
{
    public int id;
    public int trophy;
    public int high_trophy;
    public int trophy_lv;
    public int hp_lv;
    public int atk_lv;
    public int super_lv;
    public int frag_lv;
    public int frag_count;
}

[System.Serializable]
public class map_base_data
{
    public int id;
    public int mode;
    public int max_coin;
}

[System.Serializable]
public class map_player_data
{
    public int collected_coin;
}

[System.Serializable]
public class net_data
{
    public string type;
    public string data;
    public int account_id;
    public string name;
    public string rank_str;
    public int rank;
    public int total_trophy;
    public string box_item;
}

/// <summary>
/// Holds the same parts that bs_class keeps as separate static fields (player_data,
/// cha_player_data, map_player_data), so one decoded object of this type can be split into them.
/// </summary>
[System.Serializable]
public class data_collect
{
    public player_data player_data;
    public cha_player_data[] cha_player_data;
    public map_player_data[] map_player_data;
}

[System.Serializable]
public class base_data_collect
{
    public player_base_data player_base_data;
    public cha_base_data[] cha_base_data;
    public map_base_data[] map_base_data;
    public int day_time_left;
}

/// <summary>
/// Filled from the "players" JSON array by Newtonsoft's ToObject in lanridex_client_manager, which
/// matches JSON keys to these field names. player_id, team_id and cha_id are read there when own
/// network objects are requested.
/// </summary>
[System.Serializable]
public class net_cha_data
{
    public int player_id;
    public int cha_id;
    public int cha_trophy;
    public int cha_hp_lv;
    public int cha_atk_lv;
    public int cha_super_lv;
    public int cha_frag_lv;
    public int cha_trophy_lv;
    public int team_id;
    public string player_name;
    public int state;
}

/// <summary>
/// Queued in lanridex_client_manager.need_born_netobj. pid is compared with the own player id, and
/// aid, nm, inf and atd are sent to battle_born_netobj once an area is joined.
/// </summary>
[System.Serializable]
public class battle_netobj
{
    public int id;
    public int pid;
    public int aid;
    public string nm;
    public int atd;
    public string inf;
}

[System.Serializable]
public class rpc_value
{
    public float y;
    public Vector3 apos;
    public int atid;
    public int d;
    public int b;
    public int u;
    public int isorg;
}

/// <summary>
/// Game constants and the logged-in player's cached data, shared by every scene.
/// </summary>
public class bs_class
{
    /// <summary>
    /// Every member is static, so each value lasts for the whole run and all scenes see the same
    /// one; nothing here is reset when a scene loads.
    /// </summary>
    public static string game_code = "arena";
    public static int game_version = 1;
    public static string game_platform = "pc";
    public static string server_url = "http://127.0.0.1:8080/";
    public static string lobby_ip = "127.0.0.1";
    public static int lobby_port = 8090;

    public static int player_id;
    public static string player_password;
    public static string player_name;

    public static player_data player_data;
    public static player_base_data player_base_data;
    public static cha_base_data[] cha_base_data;
    public static cha_player_data[] cha_player_data;
    public static map_base_data[] map_base_data;
    public static map_player_data[] map_player_data;

    /// <summary>
    /// Starts as an empty array, so its Length can be read before any ranking arrives;
    /// rank_data_show starts null instead.
    /// </summary>
    public static rank_data[] rank_data = new rank_data[0];
    public static rank_data[] rank_data_show;
    public static int rank;
    public static int total_trophy;

    public static string day_end_time;
}

using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Synced state of a character: 0 hp, 1 x*100, 2 z*100, 3 rotation y, 4 super state, 5 dead flag,
/// 6 vx*100, 7 vz*100.
/// </summary>
[System.Serializable]
public class syc_data
{
    public int[] p = new int[8];
}

/// <summary>
/// A character's network object. The owner sends its character's state ten times a second; on
/// other clients it carries the received position that the character follows.
/// </summary>
public class netobj : MonoBehaviour
{
    public int id;
    public int pid;
    public int aid;
    public bool ismine;
    public cha_con cha_con;
    public lanridex_client_manager manager;
    public syc_data syc_data = new syc_data();
    public syc_data syc_data_back = new syc_data();
    void Start()
    {
        if (ismine)
        {
            // The own character is checked against syc_data_back at once, so it starts as the
            // current state instead of the origin.
            fill_syc_data();
            syc_data_back.p = (int[])syc_data.p.Clone();
            InvokeRepeating("send_up", 0.1f, 0.1f);
        }
    }
    void fill_syc_data()
    {
        syc_data.p[0] = cha_con.state_con.hp;
        syc_data.p[1] = (int)Mathf.Round(cha_con.transform.position.x * 100);
        syc_data.p[2] = (int)Mathf.Round(cha_con.transform.position.z * 100);
        syc_data.p[3] = (int)Mathf.Round(cha_con.transform.eulerAngles.y);
        syc_data.p[5] = cha_con.state_con.is_dead ? 1 : 0;
    }
    void send_up()
    {
        fill_syc_data();
        manager.lanridex_client.battle_up(aid, id, JsonConvert.SerializeObject(syc_data));
    }
    public void netobj_up(string str)
    {
        syc_data_back = JsonConvert.DeserializeObject<syc_data>(str);
        if (!ismine)
        {
            transform.position = new Vector3(syc_data_back.p[1] * 0.01f, cha_con.transform.position.y, syc_data_back.p[2] * 0.01f);
            transform.eulerAngles = new Vector3(0, syc_data_back.p[3], 0);
            // cha_con uses this time up while it moves the character along the received velocity.
            cha_con.net_control_time = 0.2f;
            if (syc_data_back.p[5] == 1 && cha_con.state_con.is_dead == false)
            {
                cha_con.state_con.state_dead(3);
            }
            else if (syc_data_back.p[5] == 0 && cha_con.state_con.is_dead)
            {
                cha_con.state_con.state_get_reborn();
            }
            cha_con.state_con.hp = syc_data_back.p[0];
        }
    }
    public void rpc(string fun, rpc_value value, int isorg, RPC_TYPE target)
    {
        value.isorg = isorg;
        Hashtable data = new Hashtable();
        data.Add("fun", fun);
        data.Add("value", value);
        // Vector3.normalized refers to a Vector3, which the serializer would take for a loop.
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        manager.lanridex_client.battle_rpc(aid, id, JsonConvert.SerializeObject(data, settings), (int)target, 0);
    }
    public void netobj_rpc(string str)
    {
        JObject data = JObject.Parse(str);
        cha_con.gameObject.SendMessage((string)data["fun"], data["value"].ToObject<rpc_value>(), SendMessageOptions.DontRequireReceiver);
    }
    public void netobj_update_bullet(List<bullet_net> bnl)
    {
        manager.lanridex_client.battle_data_bullet(aid, bnl);
    }
}

/*
 * Holds a character's stat block and aim settings. When a network setup record arrives, it copies
 * the identity into state_con and rebuilds max HP, attack damage and super damage. Each stat is
 * the base value from bs_class.cha_base_data for the character id plus level bonuses summed by
 * get_cha_point.
 */
using UnityEngine;
using System;

[System.Serializable]
public class aim_data
{
    public int type;
    public int hittype;
    public float width;
}

public class data_con : MonoBehaviour
{
    public cha_data cha_data;
    public aim_data attack_aim_data;
    public aim_data super_aim_data;
    public net_cha_data net_cha_data;

    public cha_con cha_con;
    public ani_con ani_con;
    public Transform bornpos;
    public state_con state_con;
    public void Start()
    {
        cha_con = GetComponent<cha_con>();
        ani_con = GetComponent<ani_con>();
        state_con = GetComponent<state_con>();
    }
    /// <summary>
    /// Fetches its sibling components again, so it works even if called before Start.
    /// </summary>
    public void data_con_setup_cha(net_cha_data ncd)
    {
        cha_con = GetComponent<cha_con>();
        ani_con = GetComponent<ani_con>();
        state_con = GetComponent<state_con>();
        Debug.Log("setupid=" + ncd.player_id);
        net_cha_data = ncd;
        state_con.team_id = net_cha_data.team_id;
        state_con.player_id = net_cha_data.player_id;
        state_con.player_name = net_cha_data.player_name;
        // Each stat is the base value, plus the bonus for its own upgrade level, plus a
        // fragment-level bonus from a separate step table.
        cha_data.max_hp = bs_class.cha_base_data[net_cha_data.cha_id].hp + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].hp_step, net_cha_data.cha_hp_lv) + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].frag_step_hp, net_cha_data.cha_frag_lv);
        cha_data.attack_damage = bs_class.cha_base_data[net_cha_data.cha_id].atk + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].atk_step, net_cha_data.cha_atk_lv) + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].frag_step_atk, net_cha_data.cha_frag_lv);
        cha_data.super_damage = bs_class.cha_base_data[net_cha_data.cha_id].super + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].super_step, net_cha_data.cha_super_lv) + get_cha_point(bs_class.cha_base_data[net_cha_data.cha_id].frag_step_super, net_cha_data.cha_frag_lv);
    }
   
    /// <summary>
    /// Levels 1–5 each add step[0], 6–10 add step[1], 11–15 add step[2] and 16–22 add step[3], so
    /// levels above 22 add nothing. For example, step {10,20,30,40} with lv 7 gives 5*10 + 2*20 =
    /// 90; lv 0 or below gives 0.
    /// </summary>
    public int get_cha_point(int[] step, int lv)
    {
        int point = 0;
        for (int i = 0; i < lv; i++)
        {
            if(i < 5)
            {
                point += step[0];
            }
            else if(i < 10)
            {
                point += step[1];
            }
            else if(i < 15)
            {
                point += step[2];
            }
            else if(i <= 21)
            {
                point += step[3];
            }
        }

        return point;
    }
}

/*
 * Tracks a team's defended object: its HP, a world-space bar and text showing it, and batched
 * damage reports to scene_manager. defend_get_damage lowers hp and hp_net together. Toxic ticks
 * once a second lower only the local hp, which falls back to hp_net once 0.3 s pass without a
 * direct hit. check_state runs every 0.07 s: it clamps hp, shows either the own or the enemy bar
 * according to cam_con.team_id, and reports damage_cache once hits pause for 0.15 s.
 */
using UnityEngine;

public class defend_con : MonoBehaviour
{
    public int team_id;
    public Transform hp_bar_root;
    public Transform hp_owner;
    public Transform hp_enemy;
    public GameObject hp_owner_root;
    public GameObject hp_enemy_root;
    public TextMesh hp_white;
    public TextMesh hp_black;
    public int hp;
    public int hp_net;
    public int max_hp;
    public float toxic_time;
    public int toxic_damage;
    public bool toxic_real;
    public float damage_time;
    public int damage_cache;
    public scene_manager scene_manager;
    // Start is called before the first frame update
    void Start()
    {
        // Fixed at 16000 here, which overrides any inspector value.
        max_hp = 16000;
        hp_net = max_hp;
        hp = max_hp;
        InvokeRepeating("check_toxic", 0.1f, 1);
        InvokeRepeating("check_state", 0, 0.07f);
    }
    public void defend_get_damage(int t_dmg,bool is_real)
    {
        if (hp > 0 && global::scene_manager.battle_end == false)
        {
            if (team_id == cam_con.team_id)
            {
                cam_con.cc.show_blood(t_dmg, transform.position, 1);
            }
            hp -= t_dmg;
            damage_time = Time.time;
            hp_net = hp;
            // Only hits flagged real are added to the report, and only when scene_manager is set,
            // since check_state reports through it.
            if (is_real)//只有真实代表自己造成伤害时才计算
            {
                if(scene_manager)
                {
                    damage_cache += t_dmg;
                }
            }
        }
    }
    public void defend_get_toxic(int t_dmg, float t_time, bool is_real)
    {
        // A new toxic effect replaces any running one rather than stacking.
        toxic_time = t_time;
        toxic_damage = t_dmg;
        toxic_real = is_real;
    }
    void check_toxic()
    {
        if (toxic_time > 0 && hp > 0)
        {
            hp -= toxic_damage;
            toxic_time -= 1;
            if (toxic_real)
            {
                damage_cache += toxic_damage;
            }
        }
        // hp falls back to hp_net if no direct hit landed in the last 0.3 s, so only damage passed
        // through defend_get_damage lasts; toxic damage still goes into damage_cache.
        if(Time.time - damage_time > 0.3f)
        {
            hp = hp_net;
        }
        check_state();
    }
    public void check_state()
    {
        if(hp_net <= 0)
        {
            hp = hp_net;
        }
        if(hp < 0)
        {
            hp = 0;
        }
        hp_white.text = hp.ToString();
        hp_black.text = hp_white.text;
        // Bar width is hp over max_hp, e.g. 8000 / 16000 gives 0.5.
        hp_owner.transform.localScale = new Vector3((float)hp / max_hp, 1, 1);
        hp_enemy.transform.localScale = hp_owner.transform.localScale;
        if (cam_con.team_id == team_id)
        {
            if(hp_owner_root.activeSelf == false)
            {
                hp_owner_root.SetActive(true);
                hp_enemy_root.SetActive(false);
            }
        }
        else
        {
            if (hp_enemy_root.activeSelf == false)
            {
                hp_owner_root.SetActive(false);
                hp_enemy_root.SetActive(true);
            }
        }
        // Batches hits: the total is shown and sent once 0.15 s pass with no new hit, then it
        // resets.
        if (Time.time - damage_time > 0.15f && damage_cache > 0)
        {
            if(team_id != cam_con.team_id)
            {
                cam_con.cc.show_blood(damage_cache, transform.position, 0);
            }
            scene_manager.scene_manager_report_defend_damage(damage_cache, team_id);
            damage_cache = 0;
        }

        if (hp <= 0)
        {
            defend_dead();
        }

    }
    public void reverse_hp_bar()
    {
        // Turns the bar half a turn about the vertical axis.
        hp_bar_root.Rotate(Vector3.up * 180);
    }
    public void defend_dead()
    {
        
    }
}

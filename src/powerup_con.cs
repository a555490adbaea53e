using UnityEngine;

/// <summary>
/// A powerup dropped by a broken box. The character that walks into it hits harder.
/// </summary>
public class powerup_con : MonoBehaviour
{
    public scene_manager scene_manager;
    public bool isdead;
    public int id;
    public int attack_add = 20;
    public int super_add = 40;
    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.tag == "Player" && isdead == false)
        {
            state_con sc = other.GetComponent<state_con>();
            if (sc != null && sc.is_dead == false)
            {
                isdead = true;
                sc.ani_con.attack_add += attack_add;
                sc.ani_con.super_add += super_add;
                if (sc.player_id == bs_class.player_id)
                {
                    effect_manager.e.play_sound("pk");
                }
                // Only the pickup by the locally owned hero is reported.
                scene_manager.scene_manager_powerup_dead(id, sc.netobj != null && sc.netobj.ismine);
                Destroy(gameObject);
            }
        }
    }
}

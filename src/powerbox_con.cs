using UnityEngine;

/// <summary>
/// A breakable box of the fire mode. Breaking it is reported so the server drops a powerup there.
/// </summary>
public class powerbox_con : MonoBehaviour
{
    public int id;
    public int hp = 3000;
    public bool isdead;
    public GameObject box;
    public scene_manager scene_manager;
    void Start()
    {
        scene_manager = FindObjectOfType<scene_manager>();
    }
    public void box_get_damage(int dmg, bool isreal)
    {
        if (isdead == false)
        {
            hp -= dmg;
            if (hp <= 0)
            {
                // Positions are reported in 0.05 units, as gems are.
                scene_manager.scene_manager_powerbox_dead(id, isreal, (int)(transform.position.x / 0.05f), (int)(transform.position.z / 0.05f));
                do_box_dead();
            }
        }
    }
    public void do_box_dead()
    {
        isdead = true;
        hp = 0;
        box.SetActive(false);
        GetComponent<Collider>().enabled = false;
    }
}

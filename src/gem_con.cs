/*
 * Runs a spawned pickup: it moves to a standable spot and spins. After a random delay of up to 0.4
 * s it shows itself, and 0.4 s later it turns on its trigger. A living Player with a state_con
 * that enters adds to gem_count and reports the pickup to scene_manager. The report is flagged
 * real only when the picker's netobj is locally owned. The pickup then rises until it is above y
 * 1.4 and is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class gem_con : MonoBehaviour
{
    public scene_manager scene_manager;
    public bool isdead;
    public int id;
    public Collider colliders;
    public GameObject gem;
    public AudioSource maudio;
    // Start is called before the first frame update
    void Start()
    {
        transform.position = cam_con.cc.find_stand_pos(transform.position);
        transform.Rotate(Vector3.up * Random.Range(0, 360));
        StartCoroutine(open_collider());
    }
    IEnumerator open_collider()
    {
        // The random delay staggers the appearance of pickups spawned together.
        yield return new WaitForSeconds(Random.value*0.4f);
        gem.SetActive(true);
        if(bs_class.player_data.player_settings.sound == 0)
        {
            maudio.Play();
        }
        // The trigger turns on 0.4 s after the gem appears, so it cannot be picked up the moment
        // it spawns.
        yield return new WaitForSeconds(0.4f);
        colliders.enabled = true;
    }
    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.up * 200 * Time.deltaTime);
        if (isdead)
        {
            // Rises at 11 units per second after pickup.
            transform.position += Vector3.up * Time.deltaTime * 11;
            if (transform.position.y > 1.4)
            {
                Destroy(gameObject);
            }
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.tag == "Player" && isdead == false)
        {
            state_con sc = other.GetComponent<state_con>();
            if (sc != null && sc.is_dead == false)
            {
                // Every copy that sees the contact counts the gem; only the owner's copy marks the
                // report as real.
                sc.gem_count++;
                if(sc.player_id == bs_class.player_id)
                {
                    effect_manager.e.play_sound("pk");
                }
                if (sc.netobj != null && sc.netobj.ismine)
                {
                    gem_do_dead(true);
                }
                else
                {
                    gem_do_dead(false);
                }
            }
        }
    }
    void gem_do_dead(bool isreal)
    {
        // The isdead guard makes sure each gem is reported to scene_manager only once.
        if (isdead == false)
        {
            isdead = true;
            scene_manager.scene_manager_gem_dead(id, isreal);
            colliders.enabled = false;
        }
    }
}

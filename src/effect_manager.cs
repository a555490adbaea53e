/*
 * Plays the scene's effects and sounds and is reached through the static e, set in Start.
 * do_effect turns short string codes into spawn calls. Most of these clone an inactive template
 * particle system at the position, while bullet_hit, gun_fire and grass_hit move and replay one
 * shared instance. play_sound swaps the clip on a single AudioSource, so a new sound cuts off the
 * last one. Once "end" has played, every code except "st" and "end" stays silent.
 */
using UnityEngine;

public class effect_manager : MonoBehaviour
{
    public ParticleSystem bullet_hit;
    public ParticleSystem exp_small;
    public ParticleSystem ground_break;
    public ParticleSystem jump_smoke;
    public ParticleSystem gun_fire;
    public ParticleSystem big_smoke;
    public ParticleSystem punch_smoke;
    public ParticleSystem dead_mark;
    public ParticleSystem dead_mark_red;
    public ParticleSystem grass_hit;
    public ParticleSystem heal;
    public ParticleSystem toxic;
    public ParticleSystem slow;
    public static effect_manager e;
    public AudioClip hit_sound;
    public AudioClip super_sound;
    public AudioClip start_sound;
    public AudioClip end_sound;
    public AudioClip pick_sound;
    public AudioSource maudio;
    public AudioClip countwin_sound;
    public AudioClip countlost_sound;
    bool isend = false;
    // Start is called before the first frame update
    void Start()
    {
        // The last instance to start wins, and callers such as gem_con see null before any Start
        // has run.
        e = this;
        isend = false;
    }
    public void play_sound(string sc)
    {
        // Sound plays only when player_settings.sound is 0, the same check effect_autodie and
        // gem_con use.
        if (maudio && bs_class.player_data.player_settings.sound == 0)
        {
            if (sc == "hit" && isend == false)
            {
                maudio.clip = hit_sound;
                maudio.Play();
            }
            else if (sc == "sp" && isend == false)
            {
                maudio.clip = super_sound;
                maudio.Play();
            }
            else if (sc == "pk" && isend == false)
            {
                maudio.clip = pick_sound;
                maudio.Play();
            }
            else if (sc == "cw" && isend == false)
            {
                maudio.clip = countwin_sound;
                maudio.Play();
            }
            else if (sc == "cl" && isend == false)
            {
                maudio.clip = countlost_sound;
                maudio.Play();
            }
            else if (sc == "st")
            {
                maudio.clip = start_sound;
                maudio.Play();
            }
            else if (sc == "end")
            {
                maudio.clip = end_sound;
                maudio.Play();
                isend = true;
            }
        }
    }
    /// <summary>
    /// Unknown codes do nothing; dir is passed on only to the hit, gun fire and punch effects.
    /// </summary>
    public void do_effect(string eff,Vector3 pos,Vector3 dir,float range)
    {
        if(eff == "es")
        {
            effect_exp_small(pos);
        }
        else if(eff == "gb")
        {
            effect_ground_break(pos);
        }
        else if(eff == "bh")
        {
            effect_bullet_hit(pos,dir);
        }
        else if(eff == "js")
        {
            effect_jump_smoke(pos);
        }
        else if(eff == "gf")
        {
            effect_gun_fire(pos, dir);
        }
        else if(eff == "bs")
        {
            effect_big_smoke(pos);
        }
        else if(eff == "ps")
        {
            effect_punch_smoke(pos, dir);
        }
        else if(eff == "dm")
        {
            effect_dead_mark(0, pos);
        }
        else if (eff == "dmr")
        {
            effect_dead_mark(1, pos);
        }
        else if (eff == "gh")
        {
            effect_grass_hit(pos);
        }
        else if (eff == "hl")
        {
            effect_heal(pos);
        }
        else if (eff == "po")
        {
            effect_toxic(pos);
        }
        else if (eff == "sl")
        {
            effect_slow(pos);
        }
    }
    public void effect_heal(Vector3 pos)
    {
        // Heal, toxic and slow spawn 2 units above pos; SetActive(true) shows the clone even
        // though it was copied from an inactive template.
        GameObject gb = Instantiate(heal.gameObject, pos + Vector3.up * 2, heal.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_toxic(Vector3 pos)
    {
        GameObject gb = Instantiate(toxic.gameObject, pos + Vector3.up * 2, toxic.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_slow(Vector3 pos)
    {
        GameObject gb = Instantiate(slow.gameObject, pos + Vector3.up * 2, slow.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_exp_small(Vector3 pos)
    {
        // Ground effects sit at a fixed height of 0.05 just above the floor, whatever pos.y is.
        pos.y = 0.05f;
        GameObject gb = Instantiate(exp_small.gameObject, pos, exp_small.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_ground_break(Vector3 pos)
    {
        pos.y = 0.05f;
        GameObject gb = Instantiate(ground_break.gameObject, pos, ground_break.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_bullet_hit(Vector3 pos,Vector3 dir)
    {
        // There is only one instance, so a new call moves and restarts it rather than adding a
        // second.
        bullet_hit.transform.position = pos;
        bullet_hit.transform.forward = dir;
        bullet_hit.Play();
    }
    public void effect_jump_smoke(Vector3 pos)
    {
        pos.y = 0.05f;
        GameObject gb = Instantiate(jump_smoke.gameObject, pos, jump_smoke.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_gun_fire(Vector3 pos, Vector3 dir)
    {
        gun_fire.transform.position = pos;
        gun_fire.transform.forward = dir;
        gun_fire.Play();
    }
    public void effect_big_smoke(Vector3 pos)
    {
        pos.y = 0.05f;
        GameObject gb = Instantiate(big_smoke.gameObject, pos, big_smoke.transform.rotation);
        gb.SetActive(true);
    }
    public void effect_punch_smoke(Vector3 pos, Vector3 dir)
    {
        // Punch smoke keeps the given height and points along dir.
        GameObject gb = Instantiate(punch_smoke.gameObject, pos, punch_smoke.transform.rotation);
        gb.transform.forward = dir;
        gb.SetActive(true);
    }
    public void effect_dead_mark(int r,Vector3 pos)
    {
        pos.y = 0.05f;
        // r of 0 spawns the normal mark; any other value spawns the red one.
        if (r == 0)
        {
            GameObject gb = Instantiate(dead_mark.gameObject, pos, dead_mark.transform.rotation);
            gb.SetActive(true);
        }
        else
        {
            GameObject gb = Instantiate(dead_mark_red.gameObject, pos, dead_mark.transform.rotation);
            gb.SetActive(true);
        }
    }
    public void effect_grass_hit(Vector3 pos)
    {
        grass_hit.transform.position = pos;
        grass_hit.Play();
    }
}

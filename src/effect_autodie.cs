/*
 * Plays its optional sound when the sound setting is 0, then destroys its object after t seconds.
 */
using UnityEngine;

public class effect_autodie : MonoBehaviour
{
    public AudioSource maudio;
    public float t = 2.5f;
    void Start()
    {
        if (maudio && bs_class.player_data.player_settings.sound == 0)
        {
            maudio.Play();
        }
        Destroy(gameObject, t);
    }
}

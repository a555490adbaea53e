using UnityEngine;

/// <summary>
/// Menu sounds and music, reached through the static a, which is set in Awake.
/// </summary>
public class audio_con : MonoBehaviour
{
    public static audio_con a;
    public AudioSource maudio;
    public AudioSource music;
    public AudioClip click_sound;
    void Awake()
    {
        a = this;
    }
    public void play_sound(string sc)
    {
        if (bs_class.player_data != null && bs_class.player_data.player_settings.sound == 0)
        {
            if (sc == "cl")
            {
                maudio.clip = click_sound;
                maudio.Play();
            }
        }
    }
    public void change_music()
    {
        if (bs_class.player_data.player_settings.music == 0)
        {
            music.Play();
        }
        else
        {
            music.Stop();
        }
    }
}

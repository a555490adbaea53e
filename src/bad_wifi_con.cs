using UnityEngine;

/// <summary>
/// Shows a slow-network notice for a few seconds, reached through the static b.
/// </summary>
public class bad_wifi_con : MonoBehaviour
{
    public static bad_wifi_con b;
    public UILabel bad_wifi_label;
    public float show_time;
    void Awake()
    {
        b = this;
        bad_wifi_label.gameObject.SetActive(false);
    }
    void Update()
    {
        if (bad_wifi_label.gameObject.activeSelf && Time.time - show_time > 3)
        {
            bad_wifi_label.gameObject.SetActive(false);
        }
    }
    public void show_bad_wifi(string str)
    {
        show_time = Time.time;
        bad_wifi_label.text = str;
        bad_wifi_label.gameObject.SetActive(true);
    }
}

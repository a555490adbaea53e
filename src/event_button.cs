using UnityEngine;

/// <summary>
/// Shows the mode and map of event id.
/// </summary>
public class event_button : MonoBehaviour
{
    public int id;
    public UILabel mode_label;
    public UILabel map_label;
    public string[] mode_str = { "GEM MODE", "HEAD MODE", "FIRE MODE", "ROBO MODE" };
    public void refresh_event()
    {
        mode_label.text = mode_str[bs_class.map_base_data[id].mode];
        map_label.text = "MAP " + bs_class.map_base_data[id].id.ToString();
    }
}

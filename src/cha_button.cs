using UnityEngine;

/// <summary>
/// One character slot of a room or a player profile.
/// </summary>
public class cha_button : MonoBehaviour
{
    public UITexture cha_tex;
    public Texture2D[] cha_tex_all;
    public UILabel name_label;
    public UILabel trophy_label;
    public UILabel trophy_lv_label;
    public UILabel up_lv_label;
    public void info_refresh(int id, int trophy, int trophy_lv, int up_lv, string name, int is_self)
    {
        cha_tex.mainTexture = cha_tex_all[id];
        name_label.text = name;
        trophy_label.text = trophy.ToString();
        trophy_lv_label.text = trophy_lv.ToString();
        up_lv_label.text = "LV." + up_lv.ToString();
        // The own entry is tinted green like the own rank row.
        if (is_self == 1)
        {
            name_label.color = Color.green;
        }
        else
        {
            name_label.color = Color.white;
        }
    }
}

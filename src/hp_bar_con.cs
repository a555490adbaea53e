using UnityEngine;

/// <summary>
/// A character's hp bar and name. It follows the character and goes away with it.
/// </summary>
public class hp_bar_con : MonoBehaviour
{
    public state_con state_con;
    public Transform hp_bar;
    public TextMesh hp_text;
    public TextMesh name_text;
    void Update()
    {
        if (!state_con)
        {
            Destroy(gameObject);
            return;
        }
        transform.position = state_con.transform.position;
        hp_bar.localScale = new Vector3((float)state_con.hp / state_con.data_con.cha_data.max_hp, 1, 1);
        hp_text.text = state_con.hp.ToString();
        name_text.text = state_con.player_name;
    }
}

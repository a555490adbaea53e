/*
 * Fills one ranking row with rank, name and trophy count. When clicked, it sends its player id to
 * ui_get_player_info on the root object, with no error if nothing there handles it.
 */
using UnityEngine;

public class rank_button : MonoBehaviour
{
	public void setup_rank_button(int rank, int id, int tro, string nm)
	{
		this.rank_label.text = rank.ToString();
		this.name_label.text = nm;
		this.trophy_label.text = tro.ToString();
		this.player_id = id;
		// Both colours are set on every call, so a reused row loses an earlier green tint.
		if (this.player_id == bs_class.player_id)
		{
			this.name_label.color = Color.green;
			this.rank_label.color = Color.green;
		}
		else
		{
			this.name_label.color = Color.white;
			this.rank_label.color = Color.white;
		}
	}

	private void OnClick()
	{
		this.transform.root.SendMessage("ui_get_player_info", this.player_id, SendMessageOptions.DontRequireReceiver);
	}

	public UILabel rank_label;

	public UILabel name_label;

	public UILabel trophy_label;

	public int player_id;
}

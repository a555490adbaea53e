/*
 * Shows or hides each character slot by whether the player's character data has an entry whose id
 * equals the slot's index, then re-lays out the grid; it runs on each enable once that data
 * exists.
 */
using UnityEngine;

public class event_cha_con : MonoBehaviour {

	public GameObject[] cha_all;
	public UIGrid uigrid;

	// Use this for initialization
	void OnEnable () {
		if(bs_class.cha_player_data != null){
			refresh();
		}
	}
	void refresh () {
		for(int i = 0 ; i < cha_all.Length ; i++){
			int id = get_cha_id(i);
			if(id != 99){
				cha_all[i].SetActive(true);
			}else{
				cha_all[i].SetActive(false);
			}
		}
		uigrid.Reposition();
	}
	int get_cha_id(int id){
		// 99 means no entry matched; otherwise the matching array position is returned.
		int index = 99;
		for(int i = 0 ; i < bs_class.cha_player_data.Length ; i++){
			if(bs_class.cha_player_data[i].id == id){
				index = i;
				break;
			}
		}
		return index;
	}
}

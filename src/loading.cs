using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class loading : MonoBehaviour {

	public static string scenename;

	// Use this for initialization
	void Start () {
		if(scenename == "battle"){
			string battle_scene_name = string.Empty;
			// The game mode picks the scene family; the scene id is appended except in fire mode,
			// which always loads one scene.
			if(scene_manager.game_mode == (int)GameMode.gem_mode){
				battle_scene_name = "bf_gem_" + scene_manager.scene_id.ToString();
			} else if(scene_manager.game_mode == (int)GameMode.head_mode){
				battle_scene_name = "bf_star_" + scene_manager.scene_id.ToString();
			}else if(scene_manager.game_mode == (int)GameMode.fire_mode){
				battle_scene_name = "bf_fire_0";
			}else if(scene_manager.game_mode == (int)GameMode.robo_mode){
				battle_scene_name = "bf_defend_" + scene_manager.scene_id.ToString();
			}
			scenename = battle_scene_name;
		}
		StartCoroutine(ld_loadlevel());
	}
	
	IEnumerator ld_loadlevel () {
		// The short delay lets the loading scene draw before the blocking load starts.
		yield return new WaitForSeconds(0.5f);
		SceneManager.LoadScene(scenename, LoadSceneMode.Single);
	}

}

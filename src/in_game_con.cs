/*
 * Drives the battle HUD. Start turns on the panel for the current game mode, registers with the
 * client manager, asks it for a battle login, and schedules refresh_ui every 0.1 s. refresh_ui
 * draws scores, robot HP and timers from fields that other code updates, swapping the two teams'
 * widgets when cam_con.team_id is not 0. It also plays a win or lose cue as the last seconds tick
 * and steps the server join handshake. Update eases the countdown labels back to normal size after
 * each pulse.
 */
using UnityEngine;

public class in_game_con : MonoBehaviour {
	
	public scene_manager scene_manager;
	public lanridex_client_manager lanridex_client_manager;

	public GameObject gem_mode, head_mode, fire_mode, robo_mode;
	public Transform[] team0_gem_point;
	public Transform[] team1_gem_point;
	public UILabel team0_gem_label, team1_gem_label, gem_count_time_label;

	/// <summary>
	/// These are static, so they can be reached without this instance; Start zeroes them because
	/// static values outlive a scene.
	/// </summary>
	public static int team0_gem, team1_gem;

	/// <summary>
	/// refresh_ui reads count_time and time_show; count_time_cache holds the last countdown second
	/// shown and keeps Update's easing on while it is 15 or less.
	/// </summary>
	public int count_time, count_time_cache, time_show;
	public UILabel team0_head_label, team1_head_label, head_count_time_label, head_time_label;

	public int team0_head, team1_head;

	public UILabel team0_robo_label, team1_robo_label, robo_time_label, robo_count_time_label;
	public Transform robo_hp_bar_team0, robo_hp_bar_team1;
	public int team0_robo, team1_robo;

	public int player_left;
	public UILabel fire_player_left_uilabel;

	/// <summary>
	/// Half-transparent tints for the countdown label: white when the viewing team leads, red
	/// otherwise.
	/// </summary>
	public Color win_color = new Color(1, 1, 1, 0.5f);
	public Color lost_color = new Color(1, 0, 0, 0.5f);

	/// <summary>
	/// This is 0 while waiting for a battle id and 1 once the id exists, after which refresh_ui
	/// keeps requesting an area join.
	/// </summary>
	public int server_step;


	// Use this for initialization
	void Start () {
		// 999 is above the 150 threshold, so the countdown labels stay blank until count_time is
		// lowered.
		count_time = 999;
		team0_gem = 0;
		team1_gem = 0;

		// All four panels are hidden first so at most one ends up active; an unknown mode leaves
		// all of them hidden.
		gem_mode.SetActive(false);
		head_mode.SetActive(false);
		fire_mode.SetActive(false);
		robo_mode.SetActive(false);
		if(scene_manager.game_mode == (int)GameMode.gem_mode){
			gem_mode.SetActive(true);
		}else if(scene_manager.game_mode == (int)GameMode.head_mode){
			head_mode.SetActive(true);
		}else if(scene_manager.game_mode == (int)GameMode.fire_mode){
			fire_mode.SetActive(true);
		}else if(scene_manager.game_mode == (int)GameMode.robo_mode){
			robo_mode.SetActive(true);
		}

		// A scene search replaces the inspector reference; when no manager exists, the handshake
		// in refresh_ui is skipped.
		lanridex_client_manager = FindObjectOfType<lanridex_client_manager>();
		if(lanridex_client_manager){
			lanridex_client_manager.in_game_con = this;
			lanridex_client_manager.lanridex_client.battle_login();
			server_step = 0;
		}

		gem_count_time_label.text = string.Empty;
		head_count_time_label.text = string.Empty;
		robo_count_time_label.text = string.Empty;

		// Starts at once and repeats every 0.1 s, so the UI follows field changes within about
		// that interval.
		InvokeRepeating("refresh_ui", 0.0f, 0.1f);
	}
	void Update () {
		// Each frame moves the label scales 10·deltaTime of the way back to 1, undoing the 1.3
		// pulse set in refresh_ui.
		if(count_time_cache <= 15){
			gem_count_time_label.transform.localScale = Vector3.Lerp(gem_count_time_label.transform.localScale, Vector3.one, Time.deltaTime * 10);
			head_count_time_label.transform.localScale = Vector3.Lerp(head_count_time_label.transform.localScale, Vector3.one, Time.deltaTime * 10);
			robo_count_time_label.transform.localScale = Vector3.Lerp(robo_count_time_label.transform.localScale, Vector3.one, Time.deltaTime * 10);
		}
	}
	public void refresh_ui () {
		fire_player_left_uilabel.text = player_left.ToString();
		// Negative HP is clamped to 0 so the percentages and bar widths do not go negative.
		if(team0_robo <= 0){
			team0_robo = 0;
		}
		if(team1_robo <= 0){
			team1_robo = 0;
		}
		if(cam_con.team_id == 0){
			// The percent is HP over scene_manager.max_robo_hp, rounded: 750 of 1000 shows 75%.
			// The bar's x scale uses the same ratio without rounding.
			team0_robo_label.text = Mathf.Round((float)team0_robo / scene_manager.max_robo_hp * 100f).ToString() + "%";
			team1_robo_label.text = Mathf.Round((float)team1_robo / scene_manager.max_robo_hp * 100f).ToString() + "%";
			robo_hp_bar_team0.localScale = new Vector3((float)team0_robo / scene_manager.max_robo_hp, 1, 1);
			robo_hp_bar_team1.localScale = new Vector3((float)team1_robo / scene_manager.max_robo_hp, 1, 1);
			team0_head_label.text = team0_head.ToString();
			team1_head_label.text = team1_head.ToString();
			team0_gem_label.text = team0_gem.ToString();
			team1_gem_label.text = team1_gem.ToString();
			// gem point refresh
			for(int i = 0 ; i < team0_gem_point.Length ; i++){
				// Fills the first team0_gem points and collapses the rest to zero width: with 3
				// gems and 5 points, points 0 to 2 show.
				if(i < team0_gem){
					team0_gem_point[i].localScale = new Vector3(1, 1, 1);
				}else{
					team0_gem_point[i].localScale = new Vector3(0, 1, 1);
				}
			}
			for(int i = 0 ; i < team1_gem_point.Length ; i++){
				if(i < team1_gem){
					team1_gem_point[i].localScale = new Vector3(1, 1, 1);
				}else{
					team1_gem_point[i].localScale = new Vector3(0, 1, 1);
				}
			}
		}else{
			// For any team_id other than 0, each value below goes on the opposite team's widgets.
			team0_robo_label.text = Mathf.Round((float)team1_robo / scene_manager.max_robo_hp * 100f).ToString() + "%";
			team1_robo_label.text = Mathf.Round((float)team0_robo / scene_manager.max_robo_hp * 100f).ToString() + "%";
			robo_hp_bar_team0.localScale = new Vector3((float)team1_robo / scene_manager.max_robo_hp, 1, 1);
			robo_hp_bar_team1.localScale = new Vector3((float)team0_robo / scene_manager.max_robo_hp, 1, 1);
			team0_head_label.text = team1_head.ToString();
			team1_head_label.text = team0_head.ToString();
			team0_gem_label.text = team1_gem.ToString();
			team1_gem_label.text = team0_gem.ToString();
			// gem point refresh
			for(int i = 0 ; i < team0_gem_point.Length ; i++){
				if(i < team1_gem){
					team0_gem_point[i].localScale = new Vector3(1, 1, 1);
				}else{
					team0_gem_point[i].localScale = new Vector3(0, 1, 1);
				}
			}
			for(int i = 0 ; i < team1_gem_point.Length ; i++){
				if(i < team0_gem){
					team1_gem_point[i].localScale = new Vector3(1, 1, 1);
				}else{
					team1_gem_point[i].localScale = new Vector3(0, 1, 1);
				}
			}
		}
		// count time show

		if(count_time <= 5){
			// Five or less counts as finished, so the shown countdown bottoms out at 1 (count_time
			// 6 rounds to 1).
			gem_count_time_label.text = "BATTLE OVER";
			head_count_time_label.text = "BATTLE OVER";
			robo_count_time_label.text = "BATTLE OVER";
		}else if(count_time <= 150){
			// The shown second is count_time rounded, so the sound, pulse and colour fire once
			// when it changes. Example: count_time 143 gives 14.3, shown as 14.
			if(count_time_cache != (int)(Mathf.Round(count_time * 0.1f))){
				count_time_cache = (int)(Mathf.Round(count_time * 0.1f));
				gem_count_time_label.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				gem_count_time_label.text = count_time_cache.ToString();
				head_count_time_label.text = count_time_cache.ToString();
				head_count_time_label.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				robo_count_time_label.text = count_time_cache.ToString();
				robo_count_time_label.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				// A tie counts as losing for the viewing team: with team_id 0 and 2 gems each, the
				// lose sound and lost_color are used. Modes not listed here, such as fire mode,
				// change neither sound nor colour.
				if(cam_con.team_id == 0){
					if(scene_manager.game_mode == (int)GameMode.gem_mode){
						if(team1_gem >= team0_gem){
							effect_manager.e.play_sound("cl");
							gem_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							gem_count_time_label.color = win_color;
						}
					}else if(scene_manager.game_mode == (int)GameMode.head_mode){
						if(team1_head >= team0_head){
							effect_manager.e.play_sound("cl");
							head_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							head_count_time_label.color = win_color;
						}
					}else if(scene_manager.game_mode == (int)GameMode.robo_mode){
						if(team1_robo >= team0_robo){
							effect_manager.e.play_sound("cl");
							robo_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							robo_count_time_label.color = win_color;
						}
					}

				}else{
					if(scene_manager.game_mode == (int)GameMode.gem_mode){
						if(team0_gem >= team1_gem){
							effect_manager.e.play_sound("cl");
							gem_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							gem_count_time_label.color = win_color;
						}
					}else if(scene_manager.game_mode == (int)GameMode.head_mode){
						if(team0_head >= team1_head){
							effect_manager.e.play_sound("cl");
							head_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							head_count_time_label.color = win_color;
						}
					}else if(scene_manager.game_mode == (int)GameMode.robo_mode){
						if(team0_robo >= team1_robo){
							effect_manager.e.play_sound("cl");
							robo_count_time_label.color = lost_color;
						}else{
							effect_manager.e.play_sound("cw");
							robo_count_time_label.color = win_color;
						}
					}
				}
			}
		}else{
			// Above 150 the countdown labels are blanked.
			head_count_time_label.text = string.Empty;
			gem_count_time_label.text = string.Empty;
			robo_count_time_label.text = string.Empty;
		}

		// time_show counts tenths of a second out of 1500 (150 s). Remaining tenths divided by 600
		// give minutes, and divided by 10 minus minutes·60 give seconds. Example: time_show 1000
		// leaves 500, which is 0 minutes and 50 seconds, shown as 00:50.
		if(1500 > time_show){
			// Seconds under 10 get a leading zero; the minute always gets one, so 2 minutes shows
			// as 02.
			if((1500 - time_show)/10-((1500 - time_show)/600)*60 >= 10){
				head_time_label.text = "0" + ((1500 - time_show)/600).ToString() + ":" + (((1500 - time_show)/10)-((1500 - time_show)/600)*60).ToString();
			}else{
				head_time_label.text = "0" + ((1500 - time_show)/600).ToString() + ":0" + (((1500 - time_show)/10)-((1500 - time_show)/600)*60).ToString();
			}
			robo_time_label.text = head_time_label.text;
		}else{
			head_time_label.text = "00:00";
			robo_time_label.text = head_time_label.text;
		}

		if(lanridex_client_manager){
			// Advances once the client reports a nonzero battle id; after that the join request is
			// sent on every refresh while lanridex_client.areas is empty.
			if(server_step == 0 && lanridex_client_manager.lanridex_client.battle_id != 0){
				server_step = 1;
			}
			if(server_step == 1 && lanridex_client.areas.Count == 0){
				lanridex_client_manager.lanridex_client.battle_join_area(scene_manager.room_id, scene_manager.game_mode, scene_manager.event_id);
			}
		}
	}
	/// <summary>
	/// Switches the camera controller into its super state and plays a sound cue.
	/// </summary>
	public void ui_super () {
		Debug.Log("change super!");
		cam_con.cc.change_super();
		effect_manager.e.play_sound("sp");
	}
}

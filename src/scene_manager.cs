/*
 * Sets up and runs one battle scene. Awake resets the shared battle statics, applies the graphics
 * setting to lights and props, and spawns a character and health bar for each listed player. It
 * also queues a network object per player and starts both team defences at full hp. After that,
 * check_scene runs every 0.1 s: it tests the fire-mode end conditions, sends batched gem and
 * power-up deaths, and shrinks the fire ring by server time. The scene_manager_ methods apply
 * network updates by player id or spawn pickups from packed id/x/z triples. Ending is guarded by a
 * static flag and loads battle_end through the loading scene after a short wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class scene_manager : MonoBehaviour
{
	public void Awake()
	{
		// These statics persist across scenes, so the timer, fire width, end flag, camera flag and
		// robot hp are reset on every load.
		scene_manager.server_time = 0;
		scene_manager.fire_width = 80f;
		lanridex_client_manager.unity_scene_id = 4;
		// Without loaded player data, the light and props keep their authored settings.
		if (bs_class.player_data != null)
		{
			if (this.sunlight)
			{
				// Graphic levels above 2 remove sun shadows, and levels above 3 also force vertex
				// lighting at intensity 1. Levels 0 to 2 use soft shadows.
				if (bs_class.player_data.player_settings.graphic > 2)
				{
					this.sunlight.shadows = LightShadows.None;
					if (bs_class.player_data.player_settings.graphic > 3)
					{
						this.sunlight.renderMode = LightRenderMode.ForceVertex;
						this.sunlight.intensity = 1f;
					}
				}
				else
				{
					this.sunlight.shadows = LightShadows.Soft;
				}
			}
			if (this.near_prop)
			{
				// Near props cast and receive shadows at level 0, only receive them at level 1,
				// and do neither at 2 and above. Far props keep both through level 1.
				if (bs_class.player_data.player_settings.graphic > 0)
				{
					if (bs_class.player_data.player_settings.graphic > 1)
					{
						this.near_prop.receiveShadows = false;
						this.near_prop.shadowCastingMode = ShadowCastingMode.Off;
					}
					else
					{
						this.near_prop.receiveShadows = true;
						this.near_prop.shadowCastingMode = ShadowCastingMode.Off;
					}
				}
				else
				{
					this.near_prop.receiveShadows = true;
					this.near_prop.shadowCastingMode = ShadowCastingMode.On;
				}
			}
			if (this.far_prop)
			{
				if (bs_class.player_data.player_settings.graphic > 0)
				{
					if (bs_class.player_data.player_settings.graphic > 1)
					{
						this.far_prop.receiveShadows = false;
						this.far_prop.shadowCastingMode = ShadowCastingMode.Off;
					}
					else
					{
						this.far_prop.receiveShadows = true;
						this.far_prop.shadowCastingMode = ShadowCastingMode.On;
					}
				}
				else
				{
					this.far_prop.receiveShadows = true;
					this.far_prop.shadowCastingMode = ShadowCastingMode.On;
				}
			}
		}
		scene_manager.in_game = true;
		scene_manager.max_robo_hp = 16000;
		this.manager = FindObjectOfType<lanridex_client_manager>();
		// Cached once here, so scene_manager_update_powerbox only matches boxes that existed at
		// load.
		this.all_powerbox = (UnityEngine.Object.FindObjectsOfType(typeof(powerbox_con)) as powerbox_con[]);
		if (this.manager)
		{
			this.manager.scene_manager = this;
		}
		// The camera rig is found from the main camera's root, and cam_con_get_cha later gives it
		// the local character.
		this.cam_con = Camera.main.transform.root.GetComponent<cam_con>();
		this.cha_state_list = new List<state_con>();
		// The per-scene respawn delay (default 5 s) is copied into a static.
		scene_manager.reborn_time = this.reborn_time_set;
		scene_manager.cam_reversed = false;
		scene_manager.battle_end = false;
		int pos_id = 0;
		// In fire mode the spawn start is room_id wrapped into born_pos, e.g. room_id 13 with 5
		// spawns starts at 3; an empty born_pos would loop forever.
		if (scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			pos_id = scene_manager.room_id;
			while (pos_id >= this.born_pos.Length)
			{
				pos_id -= this.born_pos.Length;
			}
		}
		// With no player list, nothing is spawned, and the camera target and defences are left
		// untouched.
		if (lanridex_client_manager.players != null)
		{
			int team_id = 0;
			for (int j = 0; j < lanridex_client_manager.players.Length; j++)
			{
				// team_id stays 0 unless the local player is on team 1. In that case, if
				// need_reverse is set, the camera and battle field are both turned 180 degrees and
				// cam_reversed is raised.
				if (lanridex_client_manager.players[j].player_id == lanridex_client.player_id && lanridex_client_manager.players[j].team_id == 1)
				{
					team_id = lanridex_client_manager.players[j].team_id;
					if (this.need_reverse)
					{
						scene_manager.cam_reversed = true;
						this.cam_con.transform.Rotate(Vector3.up * 180f);
						this.battle_field.transform.Rotate(Vector3.up * 180f);
					}
				}
			}
			// Team 1 is spawned first, and both passes share pos_id, which wraps to 0 after the
			// last point. For example, outside fire mode with 4 points, two team-1 players and
			// three others use points 0 and 1, then 2, 3 and 0.
			for (int k = 0; k < lanridex_client_manager.players.Length; k++)
			{
				if (lanridex_client_manager.players[k].team_id == 1)
				{
					// The prefab path comes from lanridex_client_manager.cha_name indexed by
					// cha_id, not from this component's cha_name.
					GameObject cha_obj = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("cha/" + lanridex_client_manager.cha_name[lanridex_client_manager.players[k].cha_id]), this.born_pos[pos_id].transform.position, this.born_pos[pos_id].transform.rotation);
					cha_obj.transform.position = this.born_pos[pos_id].transform.position;
					cha_obj.transform.rotation = this.born_pos[pos_id].transform.rotation;
					Debug.Log("pos id : " + pos_id);
					// Layer 9 marks characters on the other team from the local player. Layer 10
					// marks those on the same team, including the local one.
					if (lanridex_client_manager.players[k].team_id != team_id)
					{
						cha_obj.layer = 9;
					}
					else
					{
						cha_obj.layer = 10;
					}
					data_con cha_data = cha_obj.GetComponent<data_con>();
					cha_data.data_con_setup_cha(lanridex_client_manager.players[k]);
					state_con cha_state = cha_obj.GetComponent<state_con>();
					cha_state.manager = this.manager;
					this.cha_state_list.Add(cha_state);
					cha_data.bornpos = this.born_pos[pos_id].transform;
					pos_id++;
					// The local player's cha_con is kept for the camera and for the fire-mode
					// death check.
					if (lanridex_client_manager.players[k].player_id == lanridex_client.player_id)
					{
						this.cha_con_player = cha_obj.GetComponent<cha_con>();
					}
					GameObject hp_bar_obj = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("hp_bar"), cha_obj.transform.position, base.transform.rotation);
					hp_bar_con hp_bar = hp_bar_obj.GetComponent<hp_bar_con>();
					hp_bar.state_con = cha_state;
					// When the camera was reversed, each health bar is turned 180 degrees as well.
					if (scene_manager.cam_reversed)
					{
						hp_bar_obj.transform.Rotate(Vector3.up * 180f);
					}
					// Each spawned character adds a cha/netobj entry to manager.need_born_netobj,
					// with id and pid set to the player id and aid set to the room id. This needs
					// manager to be present.
					battle_netobj netobj = new battle_netobj();
					netobj.id = lanridex_client_manager.players[k].player_id;
					netobj.pid = lanridex_client_manager.players[k].player_id;
					netobj.aid = scene_manager.room_id;
					netobj.nm = "cha/netobj";
					netobj.atd = 0;
					netobj.inf = string.Empty;
					this.manager.need_born_netobj.Add(netobj);
				}
				if (pos_id >= this.born_pos.Length)
				{
					pos_id = 0;
				}
			}
			// Same steps for players not on team 1, continuing from the pos_id the first pass
			// left.
			for (int l = 0; l < lanridex_client_manager.players.Length; l++)
			{
				if (lanridex_client_manager.players[l].team_id != 1)
				{
					GameObject cha_obj = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("cha/" + lanridex_client_manager.cha_name[lanridex_client_manager.players[l].cha_id]), this.born_pos[pos_id].transform.position, this.born_pos[pos_id].transform.rotation);
					Debug.Log("pos id : " + pos_id);
					cha_obj.transform.position = this.born_pos[pos_id].transform.position;
					cha_obj.transform.rotation = this.born_pos[pos_id].transform.rotation;
					if (lanridex_client_manager.players[l].team_id != team_id)
					{
						cha_obj.layer = 9;
					}
					else
					{
						cha_obj.layer = 10;
					}
					data_con cha_data = cha_obj.GetComponent<data_con>();
					cha_data.data_con_setup_cha(lanridex_client_manager.players[l]);
					state_con cha_state = cha_obj.GetComponent<state_con>();
					cha_state.manager = this.manager;
					this.cha_state_list.Add(cha_state);
					cha_data.bornpos = this.born_pos[pos_id].transform;
					pos_id++;
					if (lanridex_client_manager.players[l].player_id == lanridex_client.player_id)
					{
						this.cha_con_player = cha_obj.GetComponent<cha_con>();
					}
					GameObject hp_bar_obj = UnityEngine.Object.Instantiate<GameObject>((GameObject)Resources.Load("hp_bar"), cha_obj.transform.position, base.transform.rotation);
					hp_bar_con hp_bar = hp_bar_obj.GetComponent<hp_bar_con>();
					hp_bar.state_con = cha_state;
					if (scene_manager.cam_reversed)
					{
						hp_bar_obj.transform.Rotate(Vector3.up * 180f);
					}
					battle_netobj netobj = new battle_netobj();
					netobj.id = lanridex_client_manager.players[l].player_id;
					netobj.pid = lanridex_client_manager.players[l].player_id;
					netobj.aid = scene_manager.room_id;
					netobj.nm = "cha/netobj";
					netobj.atd = 0;
					netobj.inf = string.Empty;
					this.manager.need_born_netobj.Add(netobj);
				}
				if (pos_id >= this.born_pos.Length)
				{
					pos_id = 0;
				}
			}
			this.cam_con.cam_con_get_cha(this.cha_con_player);
			// Each defence present gets this manager and starts at max_robo_hp (16000). A reversed
			// camera also flips its hp bar.
			if (this.defend_con_team0)
			{
				this.defend_con_team0.scene_manager = this;
				this.defend_con_team0.max_hp = scene_manager.max_robo_hp;
				this.defend_con_team0.hp = scene_manager.max_robo_hp;
				if (scene_manager.cam_reversed)
				{
					this.defend_con_team0.reverse_hp_bar();
				}
			}
			if (this.defend_con_team1)
			{
				this.defend_con_team1.scene_manager = this;
				this.defend_con_team1.max_hp = scene_manager.max_robo_hp;
				this.defend_con_team1.hp = scene_manager.max_robo_hp;
				if (scene_manager.cam_reversed)
				{
					this.defend_con_team1.reverse_hp_bar();
				}
			}
		}
		// check_scene first runs 1 s after load and then every 0.1 s.
		base.InvokeRepeating("check_scene", 1f, 0.1f);
		base.StartCoroutine(this.scene_sound());
	}

	private IEnumerator scene_sound()
	{
		// A reentry skips the start sound and its 2 s wait; music plays when the music setting
		// is 0, or by that default when no player data is loaded.
		if (!scene_manager.isreenter)
		{
			yield return new WaitForSeconds(0.1f);
			effect_manager.e.play_sound("st");
			yield return new WaitForSeconds(2f);
		}
		if (bs_class.player_data == null || bs_class.player_data.player_settings.music == 0)
		{
			this.music.Play();
		}
	}

	public void check_scene()
	{
		this.check_cha_state();
		// Deaths collect in gem_report_id and go out as one batch once 0.2 s pass with no new
		// death. For example, deaths at 1.00 s and 1.15 s are sent together on the first tick
		// after 1.35 s.
		if (Time.time - this.last_dead_gem_time > 0.2f && this.gem_report_id.Count > 0)
		{
			this.manager.lanridex_client.battle_gem_dead(this.gem_report_id);
			this.gem_report_id.Clear();
		}
		if (Time.time - this.last_dead_powerup_time > 0.2f && this.powerup_report_id.Count > 0)
		{
			this.manager.lanridex_client.battle_powerup_dead(this.powerup_report_id);
			this.powerup_report_id.Clear();
		}
		if (scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			this.update_fire();
		}
	}

	public void update_fire()
	{
		if (this.fire && scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			ParticleSystem.EmissionModule emission = this.fire.emission;
			ParticleSystem.ShapeModule shape = this.fire.shape;
			// The ring shrinks linearly over 1500 server_time units. At 750, the rate is
			// 750/5.1+5, about 152, with width 40, shape scale 43, box thickness about 0.185 and
			// fire_scale 0.39. From 1500 on, it holds width 0 with the smallest settings.
			if (scene_manager.server_time < 1500)
			{
				emission.rateOverTime = (1500 - scene_manager.server_time) / 5.1f + 5f;
				scene_manager.fire_width = 80f * ((1500f - scene_manager.server_time) / 1500f);
				shape.scale = new Vector3(3f + scene_manager.fire_width, 0f, 3f + scene_manager.fire_width);
				shape.boxThickness = new Vector3(6.6f / scene_manager.fire_width + 0.02f, 0f, 6.6f / scene_manager.fire_width + 0.02f);
				float scale = Mathf.Clamp(0.8f * (scene_manager.fire_width - 1f) / 80f, 0f, 1f);
				this.fire_scale.localScale = new Vector3(scale, scale, scale);
			}
			else
			{
				scene_manager.fire_width = 0f;
				emission.rateOverTime = 5f;
				shape.scale = new Vector3(3f, 0f, 3f);
				shape.boxThickness = new Vector3(1f, 0f, 1f);
			}
		}
	}

	public void scene_manager_cha_dead_net(int pid)
	{
		for (int i = 0; i < this.cha_state_list.Count; i++)
		{
			// Only the first character with this id is handled. Characters with a netobj are
			// skipped, and the others get state_dead(3).
			if (this.cha_state_list[i].player_id == pid)
			{
				if (!this.cha_state_list[i].netobj)
				{
					this.cha_state_list[i].state_dead(3);
				}
				break;
			}
		}
	}

	public void scene_manager_cha_reborn_net(int pid)
	{
		for (int i = 0; i < this.cha_state_list.Count; i++)
		{
			if (this.cha_state_list[i].player_id == pid)
			{
				// Every match is reborn, but only a character without a netobj has its rebirth
				// reported through the client.
				this.cha_state_list[i].state_get_reborn();
				if (this.manager && !this.cha_state_list[i].netobj)
				{
					this.manager.lanridex_client.battle_data_nonetobj_cha_reborn(pid);
				}
				break;
			}
		}
	}

	public void scene_manager_bullet_net(List<bullet_net> bnl)
	{
		for (int i = 0; i < this.cha_state_list.Count; i++)
		{
			// Only networked characters that are not ismine are touched. Their bullets are cleared
			// with ani_con_clear_bullet(1), then every bnl entry carrying their player id is
			// applied.
			if (this.cha_state_list[i].netobj && !this.cha_state_list[i].netobj.ismine)
			{
				this.cha_state_list[i].ani_con.ani_con_clear_bullet(1);
				for (int j = 0; j < bnl.Count; j++)
				{
					if (bnl[j].pid == this.cha_state_list[i].player_id)
					{
						this.cha_state_list[i].ani_con.ani_con_set_bullet_net(bnl[j].nm, bnl[j].atid, bnl[j].buid, bnl[j].posx, bnl[j].posz, bnl[j].hp);
					}
				}
			}
		}
	}

	public void scene_manager_born_gem(List<int> gem)
	{
		// gem holds triples of id, x and z in 1/20 units, so [7, 200, -100] spawns gem 7 at (10,
		// 0.05, -5). Ids already in borned_gem_id are skipped, so a resent list adds no copies,
		// and a trailing partial triple is ignored.
		if (gem != null && gem.Count >= 3)
		{
			for (int i = 0; i < gem.Count / 3; i++)
			{
				if (gem.Count > i * 3 + 2 && !this.check_gem(gem[i * 3]))
				{
					Vector3 position = new Vector3(gem[i * 3 + 1] * 0.05f, 0.05f, gem[i * 3 + 2] * 0.05f);
					GameObject original = (GameObject)Resources.Load("gem");
					GameObject gem_obj = UnityEngine.Object.Instantiate<GameObject>(original, position, base.transform.rotation);
					gem_con new_gem = gem_obj.GetComponent<gem_con>();
					new_gem.id = gem[i * 3];
					new_gem.scene_manager = this;
					this.borned_gem_id.Add(new_gem.id);
				}
			}
		}
	}

	public bool check_gem(int gid)
	{
		return this.borned_gem_id.Contains(gid);
	}

	public void scene_manager_gem_dead(int id, bool needreport)
	{
		// Only deaths flagged for reporting are queued, and check_scene sends them in batches.
		if (needreport)
		{
			this.gem_report_id.Add(id);
			this.last_dead_gem_time = Time.time;
		}
	}

	public void scene_manager_powerbox_dead(int id, bool needreport, int posx, int posz)
	{
		// Unlike gem and power-up deaths, a box death is sent at once, together with its position.
		if (needreport)
		{
			this.manager.lanridex_client.battle_powerbox_dead(id, posx, posz);
		}
	}

	public void scene_manager_update_powerbox(int[] deadid)
	{
		// Every cached box whose id appears in deadid runs do_box_dead.
		for (int i = 0; i < this.all_powerbox.Length; i++)
		{
			for (int j = 0; j < deadid.Length; j++)
			{
				if (deadid[j] == this.all_powerbox[i].id)
				{
					this.all_powerbox[i].do_box_dead();
					break;
				}
			}
		}
	}

	public void scene_manager_born_powerup(int[] powerup)
	{
		// Uses the same id/x/z triple layout and duplicate check as scene_manager_born_gem,
		// tracked in borned_powerup_id.
		for (int i = 0; i < powerup.Length / 3; i++)
		{
			if (powerup.Length > i * 3 + 2 && !this.borned_powerup_id.Contains(powerup[i * 3]))
			{
				Vector3 position = new Vector3(powerup[i * 3 + 1] * 0.05f, 0.05f, powerup[i * 3 + 2] * 0.05f);
				GameObject original = (GameObject)Resources.Load("powerup");
				GameObject powerup_obj = UnityEngine.Object.Instantiate<GameObject>(original, position, base.transform.rotation);
				powerup_con new_powerup = powerup_obj.GetComponent<powerup_con>();
				new_powerup.id = powerup[i * 3];
				new_powerup.scene_manager = this;
				this.borned_powerup_id.Add(new_powerup.id);
			}
		}
	}

	public void scene_manager_powerup_dead(int id, bool needreport)
	{
		if (needreport)
		{
			this.powerup_report_id.Add(id);
			this.last_dead_powerup_time = Time.time;
		}
	}

	public void scene_manager_report_defend_damage(int dmg, int team_id)
	{
		if (this.manager)
		{
			this.manager.lanridex_client.battle_report_defend_damage(dmg, team_id);
		}
	}

	public void scene_manager_update_defend(int hp0, int hp1)
	{
		if (this.defend_con_team0)
		{
			this.defend_con_team0.hp_net = hp0;
		}
		if (this.defend_con_team1)
		{
			this.defend_con_team1.hp_net = hp1;
		}
	}

	public void check_cha_state()
	{
		// Fire mode only. The battle ends when the local character's hp is 0 or less, or at most
		// one character is alive. Rank is 11 minus the living count (3 alive gives 8). It stops
		// updating once the local player dies, so it keeps the last living value.
		if (scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			int alive_count = 0;
			for (int i = 0; i < this.cha_state_list.Count; i++)
			{
				if (this.cha_state_list[i].hp > 0)
				{
					alive_count++;
				}
			}
			this.in_game_con.player_left = alive_count;
			if (this.cha_con_player.state_con.hp <= 0)
			{
				this.scene_manager_battle_end(0, 0);
			}
			else
			{
				this.player_rank = 11 - alive_count;
			}
			if (alive_count <= 1)
			{
				this.scene_manager_battle_end(0, 0);
			}
		}
	}

	public void scene_manager_battle_end(int winner, int star)
	{
		// The static flag makes repeated calls do nothing, which matters because check_cha_state
		// can call this on every tick.
		if (!scene_manager.battle_end)
		{
			if (this.defend_con_team0)
			{
				this.defend_con_team0.check_state();
			}
			if (this.defend_con_team1)
			{
				this.defend_con_team1.check_state();
			}
			scene_manager.battle_end = true;
			end_manager.winner_team = winner;
			end_manager.starplayer_id = star;
			end_manager.player_rank = this.player_rank;
			// winner is compared with cam_con.team_id, and the value 999 is logged as a draw.
			if (winner == cam_con.team_id)
			{
				Debug.Log("YOU WIN!");
			}
			else if (winner == 999)
			{
				Debug.Log("GAME DRAW!");
			}
			else
			{
				Debug.Log("YOU LOSE!");
			}
			battle_check.inbattle = false;
			effect_manager.e.play_sound("end");
			this.music.Stop();
			base.StartCoroutine(this.load_battle_end());
		}
	}

	private IEnumerator load_battle_end()
	{
		// 0.1 s after the end, the AI is stopped. 3 s later, the battle connection closes and
		// battle_end is loaded through the loading scene.
		yield return new WaitForSeconds(0.1f);
		this.manager.lanridex_client.battle_stop_ai();
		yield return new WaitForSeconds(3f);
		this.manager.lanridex_client.disconnect_battle();
		loading.scenename = "battle_end";
		SceneManager.LoadScene("loading", LoadSceneMode.Single);
	}

	public defend_con defend_con_team0;

	public defend_con defend_con_team1;

	public static int room_id;

	public static int scene_id;

	public static int game_mode;

	public static int event_id;

	public static int max_robo_hp;

	public static bool in_game;

	public Transform[] born_pos;

	public string[] cha_name;

	public cam_con cam_con;

	public GameObject battle_field;

	public bool need_reverse;

	public cha_con cha_con_player;

	public static float reborn_time;

	public lanridex_client_manager manager;

	public List<state_con> cha_state_list;

	public static bool cam_reversed;

	public static bool battle_end;

	public Light sunlight;

	public Renderer near_prop;

	public Renderer far_prop;

	public AudioSource music;

	public static bool isreenter;

	public static int server_time;

	public ParticleSystem fire;

	public Transform fire_scale;

	public static float fire_width;

	public List<int> borned_gem_id;

	public List<int> gem_report_id;

	/// <summary>
	/// Time of the latest queued gem death. The batch is held until 0.2 s after it.
	/// </summary>
	public float last_dead_gem_time;

	public powerbox_con[] all_powerbox;

	public List<int> borned_powerup_id;

	public List<int> powerup_report_id;

	public float last_dead_powerup_time;

	public in_game_con in_game_con;

	public int player_rank;

	public float reborn_time_set = 5f;
}

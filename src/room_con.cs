/*
 * Drives a room screen where the create, join, kick, ready, character and event buttons build or
 * update the local player's entry and send it through the lanridex client. setup_room and the
 * room_con_ handlers redraw the slots or show a join error. Start registers this component with
 * the client manager. The room id, player list, local entry and in-room flag are static, so they
 * outlive this scene, and when the screen loads again Start refreshes the local entry and cancels
 * ready. Starting a match hands the local entry to the client manager and loads matchup through
 * the loading scene.
 */
using System;
using UnityEngine;

public class room_con : MonoBehaviour
{
	private void Start()
	{
		this.lanridex_client_manager = FindObjectOfType<lanridex_client_manager>();
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.room_con = this;
		}
		this.join_warning.gameObject.SetActive(false);
		// A room joined before this scene loaded is still flagged, so the local entry is rebuilt
		// from current character stats and sent back as not ready.
		if (room_con.in_room && room_con.player_self != null)
		{
			this.refresh_player_self();
			this.ui_cancel_ready();
		}
	}

	/// <summary>
	/// Slot i uses index i of cha_button_all and of the kick, ready and not-ready arrays, so those
	/// arrays must be no shorter than cha_button_all. Slots past players.Length are hidden, and
	/// players[0] is treated as the host.
	/// </summary>
	public void setup_room(string frid, net_cha_data[] players, int mode, int event_id, int scene_id)
	{
		this.join_warning.gameObject.SetActive(false);
		this.join_room_bar.SetActive(false);
		this.room_bar.SetActive(true);
		this.room_id_label.text = frid;
		room_con.room_frid = frid;
		room_con.room_players = players;
		scene_manager.game_mode = mode;
		scene_manager.event_id = event_id;
		scene_manager.scene_id = scene_id;
		for (int i = 0; i < this.cha_button_all.Length; i++)
		{
			if (i < players.Length)
			{
				this.cha_button_all[i].gameObject.SetActive(true);
				this.kick_button_all[i].SetActive(false);
				this.ready_mark_all[i].SetActive(false);
				this.notready_mark_all[i].SetActive(false);
				this.change_event_button.SetActive(false);
				if (room_con.room_players[i].state == 0)
				{
					this.notready_mark_all[i].SetActive(true);
				}
				else
				{
					this.ready_mark_all[i].SetActive(true);
				}
				// When the local player is at index 0, kick buttons show on every other filled
				// slot and the event button shows. Each filled slot first switches the event
				// button off, so non-hosts keep it hidden.
				if (room_con.room_players[0].player_id == bs_class.player_id)
				{
					if (i != 0)
					{
						this.kick_button_all[i].SetActive(true);
					}
					this.change_event_button.SetActive(true);
				}
				int is_self = 0;
				// The local player's slot sets room_cha_pos_id and in_room, and its state picks
				// whether the ready or the cancel button shows.
				if (room_con.room_players[i].player_id == bs_class.player_id)
				{
					room_con.in_room = true;
					this.room_cha_pos_id = i;
					if (room_con.room_players[i].state == 0)
					{
						this.ready_button.SetActive(true);
						this.cancel_ready_button.SetActive(false);
					}
					else
					{
						this.ready_button.SetActive(false);
						this.cancel_ready_button.SetActive(true);
					}
					is_self = 1;
				}
				// The fourth argument is the level total hp + atk + super + 2*frag. For example,
				// levels 3, 2 and 1 with frag 4 give 3+2+1+8 = 14.
				this.cha_button_all[i].info_refresh(room_con.room_players[i].cha_id, room_con.room_players[i].cha_trophy, room_con.room_players[i].cha_trophy_lv, room_con.room_players[i].cha_hp_lv + room_con.room_players[i].cha_atk_lv + room_con.room_players[i].cha_super_lv + room_con.room_players[i].cha_frag_lv * 2, room_con.room_players[i].player_name, is_self);
			}
			else
			{
				this.kick_button_all[i].SetActive(false);
				this.ready_mark_all[i].SetActive(false);
				this.notready_mark_all[i].SetActive(false);
				this.cha_button_all[i].gameObject.SetActive(false);
			}
		}
		this.event_button.id = event_id;
		this.event_button.refresh_event();
	}

	public void ui_creat_room()
	{
		// A new room starts with character 0, the stats in cha_player_data[0], team 0 and state 0
		// (not ready). Joins use the same entry.
		room_con.player_self = new net_cha_data
		{
			player_id = bs_class.player_id,
			cha_id = 0,
			cha_trophy = bs_class.cha_player_data[0].trophy,
			cha_hp_lv = bs_class.cha_player_data[0].hp_lv,
			cha_atk_lv = bs_class.cha_player_data[0].atk_lv,
			cha_super_lv = bs_class.cha_player_data[0].super_lv,
			cha_frag_lv = bs_class.cha_player_data[0].frag_lv,
			cha_trophy_lv = bs_class.cha_player_data[0].trophy_lv,
			team_id = 0,
			player_name = bs_class.player_name,
			state = 0
		};
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_create_room(room_con.player_self, scene_manager.game_mode, scene_manager.event_id, scene_manager.scene_id, "localhost");
		}
	}

	public void ui_join_room()
	{
		this.join_warning.gameObject.SetActive(false);
		// The typed id is stored before the request so later kick, ready, event and leave calls
		// reuse it.
		room_con.room_frid = this.join_room_rid_label.text;
		room_con.player_self = new net_cha_data
		{
			player_id = bs_class.player_id,
			cha_id = 0,
			cha_trophy = bs_class.cha_player_data[0].trophy,
			cha_hp_lv = bs_class.cha_player_data[0].hp_lv,
			cha_atk_lv = bs_class.cha_player_data[0].atk_lv,
			cha_super_lv = bs_class.cha_player_data[0].super_lv,
			cha_frag_lv = bs_class.cha_player_data[0].frag_lv,
			cha_trophy_lv = bs_class.cha_player_data[0].trophy_lv,
			team_id = 0,
			player_name = bs_class.player_name,
			state = 0
		};
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_join_room(room_con.player_self, room_con.room_frid);
		}
	}

	public void ui_room_kick(int buttonid)
	{
		if (this.lanridex_client_manager)
		{
			// buttonid is a slot index into room_players, in the order setup_room drew the slots.
			this.lanridex_client_manager.lanridex_client.lobby_room_kick(room_con.room_players[buttonid].player_id, room_con.room_frid);
		}
	}

	public void ui_cancel_ready()
	{
		// State 0 is the not-ready value setup_room reads. The three trailing -1 arguments differ
		// from ui_room_select_event, which sends the chosen mode, event and scene in those places.
		room_con.player_self.state = 0;
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_change_room_state(room_con.player_self, room_con.room_frid, -1, -1, -1);
		}
	}

	public void refresh_player_self()
	{
		// Builds a fresh entry from the stats of the character whose id equals the current cha_id,
		// keeping that id and the ready state. The new object replaces player_self.
		net_cha_data data = new net_cha_data();
		data.player_id = bs_class.player_id;
		data.cha_id = room_con.player_self.cha_id;
		int store_id = this.get_store_id(data.cha_id);
		data.cha_trophy = bs_class.cha_player_data[store_id].trophy;
		data.cha_hp_lv = bs_class.cha_player_data[store_id].hp_lv;
		data.cha_atk_lv = bs_class.cha_player_data[store_id].atk_lv;
		data.cha_super_lv = bs_class.cha_player_data[store_id].super_lv;
		data.cha_frag_lv = bs_class.cha_player_data[store_id].frag_lv;
		data.cha_trophy_lv = bs_class.cha_player_data[store_id].trophy_lv;
		data.team_id = 0;
		data.player_name = bs_class.player_name;
		data.state = room_con.player_self.state;
		room_con.player_self = data;
	}

	public int get_store_id(int id)
	{
		// Linear search for the first cha_player_data index whose id matches. It returns 99 when
		// none does.
		int result = 99;
		for (int i = 0; i < bs_class.cha_player_data.Length; i++)
		{
			if (bs_class.cha_player_data[i].id == id)
			{
				result = i;
				break;
			}
		}
		return result;
	}

	public void ui_ready()
	{
		// State 1 is the ready value that setup_room shows with the ready mark.
		room_con.player_self.state = 1;
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_change_room_state(room_con.player_self, room_con.room_frid, -1, -1, -1);
		}
	}

	public void room_con_change_cha()
	{
		// Outside a room this does nothing. Inside one, the refreshed entry is sent and the picker
		// is closed.
		if (room_con.in_room && room_con.player_self != null)
		{
			this.refresh_player_self();
			this.cha_select_bar.SetActive(false);
			if (this.lanridex_client_manager)
			{
				this.lanridex_client_manager.lanridex_client.lobby_change_room_state(room_con.player_self, room_con.room_frid, -1, -1, -1);
			}
		}
	}

	public void ui_quit_room()
	{
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_leave_room(room_con.room_frid);
		}
	}

	public void ui_change_event()
	{
		Debug.Log("change event!");
		this.event_bar.SetActive(true);
	}

	public void ui_room_select_event(int id)
	{
		this.event_bar.SetActive(false);
		// id indexes map_base_data. Its mode and map id become the room's mode and scene, and they
		// are sent along with the local entry.
		scene_manager.game_mode = bs_class.map_base_data[id].mode;
		scene_manager.event_id = id;
		scene_manager.scene_id = bs_class.map_base_data[id].id;
		if (this.lanridex_client_manager)
		{
			this.lanridex_client_manager.lanridex_client.lobby_change_room_state(room_con.player_self, room_con.room_frid, scene_manager.game_mode, scene_manager.event_id, scene_manager.scene_id);
		}
	}

	public void ui_change_room_cha(int id)
	{
		// Only the local player's own slot opens the character picker.
		if (id == this.room_cha_pos_id)
		{
			this.cha_select_bar.SetActive(true);
		}
	}

	public void room_con_no_more()
	{
		// This handler and room_con_no_room both clear the flag, hide the room panel and show the
		// reason in join_warning.
		room_con.in_room = false;
		this.room_bar.SetActive(false);
		this.join_warning.gameObject.SetActive(true);
		this.join_warning.text = "ROOM IS FULL !";
	}

	public void room_con_no_room()
	{
		room_con.in_room = false;
		this.room_bar.SetActive(false);
		this.join_warning.gameObject.SetActive(true);
		this.join_warning.text = "WRONG ROOM ID";
	}

	public void room_con_left_room()
	{
		room_con.in_room = false;
		Debug.Log("left room");
		this.room_bar.SetActive(false);
	}

	public void room_con_kick_room()
	{
		room_con.in_room = false;
		Debug.Log("kick room");
		this.room_bar.SetActive(false);
	}

	public void room_con_go_match()
	{
		// Stored in a static so it stays reachable after this scene unloads.
		lanridex_client_manager.player_cha = room_con.player_self;
		match_up_con.is_friend_room = true;
		this.load_scene("matchup");
	}

	public void load_scene(string scenename)
	{
		// Every scene change in this component parks the target name in loading.scenename and
		// opens the loading scene instead.
		loading.scenename = scenename;
		UnityEngine.SceneManagement.SceneManager.LoadScene("loading");
	}

	public UILabel room_id_label;

	public cha_button[] cha_button_all;

	public GameObject[] kick_button_all;

	public GameObject[] ready_mark_all;

	public GameObject[] notready_mark_all;

	public GameObject ready_button;

	public GameObject cancel_ready_button;

	public GameObject change_event_button;

	public UILabel join_room_rid_label;

	public GameObject room_bar;

	public GameObject cha_select_bar;

	public GameObject join_room_bar;

	public UILabel join_warning;

	/// <summary>
	/// Index of the local player's slot, taken from the latest setup_room.
	/// </summary>
	public int room_cha_pos_id;

	/// <summary>
	/// Static, so it stays set across scene loads until a leave, kick or join-failure handler
	/// clears it.
	/// </summary>
	public static bool in_room;

	public lanridex_client_manager lanridex_client_manager;

	public static string room_frid;

	public static net_cha_data[] room_players;

	public static net_cha_data player_self;

	public GameObject event_bar;

	public event_button event_button;
}

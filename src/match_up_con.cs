/*
 * Drives the matchmaking screen: it registers with the scene's lanridex_client_manager, starts a
 * lobby match-up unless this is a friend room, and shows how many players were found. When
 * match_up_go_battle arrives, it stores room, mode and scene in scene_manager and connects to the
 * battle server. time_check then retries battle_login every 0.6 seconds until
 * match_up_battle_connected loads the battle through the loading scene.
 */
using UnityEngine;

public class match_up_con : MonoBehaviour 
{
	public UILabel found_uilabel;
	public GameObject cancel_button;
	
	public static bool is_friend_room = false;
	
	public lanridex_client_manager lanridex_client_manager;
	
	int player_found;
	int room_id;
	
	/// <summary>
	/// Set once the battle server address arrives; later go-battle messages are ignored.
	/// </summary>
	bool in_go_battle;
	/// <summary>
	/// Set on the first battle connection so login retries stop and the scene loads only once.
	/// </summary>
	bool connected_battle;
	
	void Start () 
	{
		lanridex_client_manager.unity_scene_id = 3;
		
		lanridex_client_manager = FindObjectOfType<lanridex_client_manager>();
		lanridex_client_manager.match_up_con = this;
	
		in_go_battle = false;
		
		battle_check.inbattle = true;
		
		// Fire mode fills rooms of 10, and every other mode rooms of 6. This must stay in step with
		// on_match_up_info.
		if(scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			found_uilabel.text = "? / 10";
		}
		else
		{
			found_uilabel.text = "? / 6";
		}
		
		
		if(!is_friend_room)
		{
			start_match_up();
		}
		
		
		InvokeRepeating("time_check",0.1f,0.6f);
	}
	
	public void start_match_up()
	{
		if(lanridex_client_manager)
		{
			lanridex_client_manager.lanridex_client.lobby_match_up(lanridex_client_manager.player_cha,scene_manager.game_mode,scene_manager.event_id,scene_manager.scene_id,"localhost");
		}
	}
	
	public void on_match_up_info(int pfd,int rid)
	{
		player_found = pfd;
		room_id = rid;
		found_uilabel.text = player_found.ToString();
		if(scene_manager.game_mode == (int)GameMode.fire_mode)
		{
			found_uilabel.text = found_uilabel.text + " / 10";
			if(player_found >= 10)
			{
				// Once the room is full, cancelling is no longer offered.
				cancel_button.SetActive(false);
			}
		}
		else
		{
			found_uilabel.text = found_uilabel.text + " / 6";
			if(player_found >= 6)
			{
				cancel_button.SetActive(false);
			}
		}
	}
	
	public void match_up_canceled()
	{
		
		loading.scenename = "mainbar";
		UnityEngine.SceneManagement.SceneManager.LoadScene("loading");
	}
	
	public void ui_cancel()
	{
		// With no lobby connection there is nothing to cancel on the server, so it returns to the
		// mainbar at once.
		if(lanridex_client_manager && lanridex_client.is_lobby_connected)
		{
			lanridex_client_manager.lanridex_client.lobby_cancel_match_up(scene_manager.game_mode,room_id);
		}
		else
		{
			match_up_canceled();
		}
	}
	
	
	public void match_up_go_battle(int rid,net_cha_data[] players,int mode,int scene_id,string battle_server,int port)
	{
		if(!in_go_battle)
		{
			in_go_battle = true;
			
			lanridex_client_manager.players = players;
			
			scene_manager.game_mode = mode;
			scene_manager.scene_id = scene_id;
			scene_manager.room_id = rid;
			
			lanridex_client_manager.lanridex_client.connect_to_battle(battle_server,port);
		}
		
	}
	
	public void time_check()
	{
		if(in_go_battle && !connected_battle)
		{
			lanridex_client_manager.lanridex_client.battle_login();
		}
	}
	
	public void match_up_battle_connected()
	{
		if(!connected_battle)
		{
			connected_battle = true;
			scene_manager.isreenter = false;
			load_battle_scene();
		}
	}
	
	public void load_battle_scene()
	{
		loading.scenename = "battle";
		UnityEngine.SceneManagement.SceneManager.LoadScene("loading");
		
	}
}

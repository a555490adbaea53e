/*
 * Sends the main menu's account actions to the game server as POST forms and copies the replies
 * into the static bs_class state. These actions are character upgrade, daily shop, daily reward,
 * settings, name or password change, account switch, ranking and full refresh. Most forms carry
 * account_id and password from PlayerPrefs plus bs_class.game_code. A reply other than "error" is
 * parsed as net_data, and its data string is parsed again as data_collect. When that holds at
 * least one character, the map, player and character data are replaced and mainbar_refresh_net is
 * sent. Several requests first start wait_for_refresh, a 6 second watchdog.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

/// <summary>
/// One ranking row; rank_bar passes its i, t and n fields to each rank button.
/// </summary>
[System.Serializable]
public class rank_data
{
	public int t;
	public int i;
	public string n;
}

public class mainbar_net : MonoBehaviour
{
	/// <summary>
	/// Last data_collect parsed from a reply, whichever request produced it.
	/// </summary>
	public data_collect data_back;
	/// <summary>
	/// 0 until net_get_rank handles a parsable reply, then 1; this class never sets it back, so
	/// later calls reuse the cached ranking unless bs_class.rank_data is empty.
	/// </summary>
	public int scene_life_rank_refresh;
	/// <summary>
	/// Time.time of that handled rank reply, used for the 5 second throttle.
	/// </summary>
	public float last_refresh_rank_time;

	/// <summary>
	/// Id of the watchdog currently armed by wait_for_refresh; a handled reply sets it to 0 so the
	/// pending watchdog finds no match and does nothing.
	/// </summary>
	public int globe_refresh_id;
	/// <summary>
	/// Counter that gives each watchdog a fresh id, so a newer request takes over the older
	/// watchdog's claim.
	/// </summary>
	public int refreshidcount;


    void Start()
    {
    }



	#region  player change///////////////////////////////////////////////////////////////
	/// <summary>
	/// Asks the server to upgrade a character, passing up_type and cha_id through as given; on
	/// success it also sends room_con_change_cha.
	/// </summary>
	public IEnumerator net_cha_upgrade(int up_type,int cha_id)
	{
		// Armed before the request so a reply that never arrives triggers a full refresh after 6
		// seconds.
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);
		form.AddField("up_type",up_type);
		form.AddField("cha_id",cha_id);

		WWW www = new WWW(bs_class.server_url+"bs_upgrade.php",form);
		yield return www;
		print(www.text);
		
		// Any text other than "error" counts as an answer, so the watchdog is disarmed here even
		// if the JSON later fails to parse.
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			// If parsing throws, rd stays the blank instance made above and the account_id check
			// decides what happens.
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				// The reply's data field is itself a JSON string; a parse failure or missing array
				// is swallowed and leaves bs_class as it was.
				try
				{
					data_back = JsonConvert.DeserializeObject<data_collect>(rd.data);
					
					// Only a reply with at least one character replaces the cached state, so an
					// empty list never wipes the player's characters.
					if(data_back.cha_player_data.Length > 0)
					{	
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
						
						// SendMessage calls the named method on every component of this
						// GameObject; DontRequireReceiver keeps it silent when none has one.
						this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
						this.gameObject.SendMessage("room_con_change_cha",SendMessageOptions.DontRequireReceiver);
					}
				}catch{}


			}
		}

	}
	#endregion

	#region  daily shop ///////////////////////////////////////////////////////////////
	/// <summary>
	/// Requests a new daily shop listing and applies the same state update as the upgrade, without
	/// room_con_change_cha.
	/// </summary>
	public IEnumerator net_refresh_daily_shop()
	{
		
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	

		WWW www = new WWW(bs_class.server_url+"bs_refresh_daily_shop.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				try
				{
					data_back = JsonConvert.DeserializeObject<data_collect>(rd.data);
					
					if(data_back.cha_player_data.Length > 0)
					{
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
						
						this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
					}
				}catch{}


			}
		}

	}

	/// <summary>
	/// Buys daily item id; the reply carries the full updated player data, so nothing is deducted
	/// locally.
	/// </summary>
	public IEnumerator net_buy_daily_item(int id)
	{
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	
		form.AddField("item_id",id);
	
		WWW www = new WWW(bs_class.server_url+"bs_buy_daily_item.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				try
				{
					data_back = JsonConvert.DeserializeObject<data_collect>(rd.data);
					
					if(data_back.cha_player_data.Length > 0)
					{	
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
						
						this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
					}
				}catch{}


			}
		}
	}

	/// <summary>
	/// Claims the daily reward of reward_type and refreshes the cached state from the reply.
	/// </summary>
	public IEnumerator net_get_daily_reward(int reward_type)
	{
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	
		form.AddField("reward_type",reward_type);

		WWW www = new WWW(bs_class.server_url+"bs_get_daily_reward.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				try
				{
					data_back = JsonConvert.DeserializeObject<data_collect>(rd.data);
					
					if(data_back.cha_player_data.Length > 0)
					{
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
						
						this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
					}
				}catch{}


			}
		}
	}

	#endregion
	// setting
	public IEnumerator net_save_setting()
	{
		// Sends bs_class.player_data.player_settings serialized as JSON in the settings field; no
		// watchdog is armed and the reply is only printed.
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	
		
		string settings_str = JsonConvert.SerializeObject(bs_class.player_data.player_settings);
		form.AddField("settings",settings_str);

		WWW www = new WWW(bs_class.server_url+"bs_save_setting.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null)
		{

		}
	}

	/// <summary>
	/// Changes the display name; on success the name is taken from the reply's name field and 50
	/// gems are subtracted from the local count instead of reloading player data.
	/// </summary>
	public IEnumerator net_change_name(string name)
	{
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	
		form.AddField("name",name);
		form.AddField("gem",1);	
		
		
		WWW www = new WWW(bs_class.server_url+"bs_change_name.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				bs_class.player_name = rd.name;
				
				bs_class.player_data.gem -= 50;
				this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
				this.gameObject.SendMessage("room_con_change_cha",SendMessageOptions.DontRequireReceiver);
			}
		}

	}

	/// <summary>
	/// Sets a new password; the reply's data becomes the stored password and is written to
	/// PlayerPrefs, so every later request in this class sends it.
	/// </summary>
	public IEnumerator net_change_password(string password)
	{
		StartCoroutine(wait_for_refresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);	
		form.AddField("new_password",password);
		
		WWW www = new WWW(bs_class.server_url+"bs_change_password.php",form);
		yield return www;
		
		if(www.text != null && www.text != "error")
		{
			globe_refresh_id = 0;
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				// succeed
				bs_class.player_password = rd.data;
				PlayerPrefs.SetString("password",bs_class.player_password);
				this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
			}
		}

	}

	/// <summary>
	/// Logs into another account using the arguments rather than PlayerPrefs, and arms no watchdog.
	/// </summary>
	public IEnumerator net_login_other_account(int account,string password)
	{
		WWWForm form = new WWWForm();
		form.AddField("account_id",account);
		form.AddField("password",password);	
		form.AddField("game_code",bs_class.game_code);	
		WWW www = new WWW(bs_class.server_url+"bs_login_other_account.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			// The two failure replies are plain strings, so they are checked before any JSON
			// parsing and shown through mainbar_setting_relogin_info.
			if(www.text == "passwordwrong")
			{
				this.gameObject.SendMessage("mainbar_setting_relogin_info","PASSWORD WRONG!",SendMessageOptions.DontRequireReceiver);
			}
			else if(www.text == "noaccount")
			{
				this.gameObject.SendMessage("mainbar_setting_relogin_info","ACCOUNT WRONG!",SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				
				net_data rd = new net_data();
				try
				{
					rd = JsonConvert.DeserializeObject<net_data>(www.text);
				}catch{}
	
				if(rd != null && rd.account_id != 0)
				{
					// succeed
					bs_class.player_password = password;
					bs_class.player_id = account;
					// Saving both values to PlayerPrefs makes every later request, here and in the
					// next session, use the new account; mainbar_need_restart is sent afterwards.
					PlayerPrefs.SetString("password",bs_class.player_password);
					PlayerPrefs.SetInt("account_id",bs_class.player_id);
					this.gameObject.SendMessage("mainbar_need_restart",SendMessageOptions.DontRequireReceiver);
	
				}
			}
		}

	}

	// rank 
	public IEnumerator net_get_rank()
	{
		// Fetches only when the last fetch is over 5 seconds old and no rank reply has been
		// handled yet, or when no ranking is cached; otherwise the else branch only asks listeners
		// to redraw. For example, after one handled reply scene_life_rank_refresh is 1, so calls
		// skip the network while bs_class.rank_data has rows.
		if(((Time.time - last_refresh_rank_time > 5 && scene_life_rank_refresh == 0)) || bs_class.rank_data.Length == 0)
		{	
			WWWForm form = new WWWForm();
			form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
			form.AddField("password",PlayerPrefs.GetString("password"));	
			form.AddField("game_code",bs_class.game_code);
			
			WWW www = new WWW(bs_class.server_url+"bs_get_rank.php",form);
			yield return www;
			print(www.text);
			
			if(www.text != null && www.text != "error")
			{
				net_data rd = new net_data();
				try
				{
					rd = JsonConvert.DeserializeObject<net_data>(www.text);
				}catch{}
	
				// Any parsable reply marks the ranking as fetched, even if rank_str is empty or
				// fails to parse.
				if(rd != null)
				{
					scene_life_rank_refresh = 1;
					last_refresh_rank_time = Time.time;
					if(rd.rank_str != string.Empty)
					{	
						rank_data[] rkd = null;
						try
						{
							rkd = JsonConvert.DeserializeObject<rank_data[]>(rd.rank_str);
						}catch{}
						// Rows, rank and trophy total are replaced together, and only when at
						// least one row parsed.
						if(rkd != null && rkd.Length > 0)
						{
							bs_class.rank_data = rkd;
							bs_class.rank = rd.rank;
							bs_class.total_trophy = rd.total_trophy;
							this.gameObject.SendMessage("mainbar_refresh_rank",SendMessageOptions.DontRequireReceiver);
						}
						
					}
	
	
				}
			}
		}
		else
		{
			this.gameObject.SendMessage("mainbar_refresh_rank",SendMessageOptions.DontRequireReceiver);
		}

	}

	/// <summary>
	/// Each call takes the next id and claims globe_refresh_id; after 6 seconds it acts only if the
	/// id is unchanged. Example: request A arms id 3, then request B arms id 4 before A answers;
	/// A's watchdog sees 4 and quits, and B's fires unless a reply set the id to 0.
	/// </summary>
	public IEnumerator wait_for_refresh()
	{
		refreshidcount++;
		int refresh_id = refreshidcount;
		globe_refresh_id = refresh_id;

		yield return new WaitForSeconds(6);

		if(globe_refresh_id == refresh_id)
		{
			bad_wifi_con.b.show_bad_wifi("mairbar net slow.");
			Debug.Log("waited too long,refersh!");
			// net_refresh_player arms no watchdog of its own, so this fallback does not repeat by
			// itself.
			StartCoroutine(net_refresh_player());
		}
	}

	/// <summary>
	/// Reloads map, player and character data plus the player name, without touching
	/// globe_refresh_id.
	/// </summary>
	public IEnumerator net_refresh_player()
	{
		WWWForm form = new WWWForm();
		form.AddField("account_id",PlayerPrefs.GetInt("account_id"));
		form.AddField("password",PlayerPrefs.GetString("password"));	
		form.AddField("game_code",bs_class.game_code);
		
		WWW www = new WWW(bs_class.server_url+"bs_refresh_player.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			net_data rd = new net_data();
			try
			{
				rd = JsonConvert.DeserializeObject<net_data>(www.text);
			}catch{}

			if(rd != null && rd.account_id != 0)
			{
				try
				{
					data_back = JsonConvert.DeserializeObject<data_collect>(rd.data);
					
					if(data_back.cha_player_data.Length > 0)
					{
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
						bs_class.player_name = rd.name;
						this.gameObject.SendMessage("mainbar_refresh_net",SendMessageOptions.DontRequireReceiver);
					}
				}catch{}


			}
		}
	}




	void system_restart()
	{
	}

}

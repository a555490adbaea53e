/*
 * Runs the startup sequence. It connects the client manager to the lobby, fetches base game data,
 * logs in over HTTP with the stored or a new account, and then asks the lobby to log in. It leaves
 * through the loading scene to name entry, the main scene, a battle or the busy scene. done_id
 * records progress (1 data check, 2 login, 3 lobby login, 4 lobby answered, 10 update, 99 busy),
 * and wait_reset and server_busy test it. Without a client manager it loads the manager scene
 * instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class logo_con : MonoBehaviour {

	/// <summary>
	/// Set when no account id is stored at login; lobby_good then routes to name entry.
	/// </summary>
	public static bool isnew;

	public net_data net_data;
	public data_collect data_back;
	public base_data_collect base_data_collect;

	public lanridex_client_manager lanridex_client_manager;

	/// <summary>
	/// Static so it survives the login scene reload done by wait_reset; it is reset to 0 once the
	/// lobby reports servers.
	/// </summary>
	public static int tried_time;
	public int done_id;

	// Use this for initialization
	void Start () {
		battle_check.inbattle = false;
		done_id = 0;
		lanridex_client_manager.unity_scene_id = 1;
		lanridex_client_manager = FindObjectOfType<lanridex_client_manager>();
		if(lanridex_client_manager){
			lanridex_client_manager.logo_con = this;
			lanridex_client_manager.lanridex_client.connect_to_lobby(bs_class.lobby_ip, bs_class.lobby_port);
			// for some times lobby not call back
			StartCoroutine(wait_reset());
			// wait_reset runs alongside check_data and login as a 6 s deadline for reaching
			// done_id 4.
			StartCoroutine(check_data());
		}else{
			loading.scenename = "manager";
			SceneManager.LoadScene("loading", LoadSceneMode.Single);
		}
	}

	IEnumerator check_data () {
		done_id = 1;
		WWWForm form = new WWWForm();
		form.AddField("game_version", bs_class.game_version);
		form.AddField("game_platform", bs_class.game_platform);
		form.AddField("game_code", bs_class.game_code);
		WWW www = new WWW(bs_class.server_url + "bs_check_data.php", form);
		yield return www;
		print(www.text);
		// A null body, the literal error reply, an unknown type or empty map data each end in
		// server_busy; a failed parse is swallowed and leaves net_data unchanged.
		if(www.text != null){
			if(www.text != "error"){
				try{
					net_data = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
				}catch{}
				if(net_data != null){
					// An update reply opens the URL in data and stops at done_id 10, which also
					// keeps wait_reset from acting.
					if(net_data.type == "update"){
						done_id = 10;
						Application.OpenURL(net_data.data);
					}else if(net_data.type == "data"){
						base_data_collect = Newtonsoft.Json.JsonConvert.DeserializeObject<base_data_collect>(net_data.data);
						if(base_data_collect.map_base_data.Length>0){
							bs_class.map_base_data = base_data_collect.map_base_data;
							bs_class.player_base_data = base_data_collect.player_base_data;
							bs_class.cha_base_data = base_data_collect.cha_base_data;
							// Stored as text: the current local time plus day_time_left seconds.
							bs_class.day_end_time = System.DateTime.Now.AddSeconds(base_data_collect.day_time_left).ToString();
							ready_to_login();
						}else{
							server_busy();
						}
					}else{
						server_busy();
					}
				}else{
					server_busy();
				}
			}else{
				server_busy();
			}
		}else{
			server_busy();
		}
	}

	void ready_to_login () {
		done_id = 2;
		StartCoroutine(login());
	}

	IEnumerator login () {
		Debug.Log("start to login");
		WWWForm form = new WWWForm();
		// A stored account id of 0 means there is no account yet; 0 is still sent to the server,
		// and isnew is set.
		if(PlayerPrefs.GetInt("account_id") == 0){
			isnew = true;
		}
		form.AddField("account_id", PlayerPrefs.GetInt("account_id"));
		// A random 5-character password is made once and saved, so later logins reuse it.
		if(PlayerPrefs.GetString("password") == string.Empty){
			PlayerPrefs.SetString("password", rand_str());
		}
		form.AddField("password", PlayerPrefs.GetString("password"));
		form.AddField("name", PlayerPrefs.GetString("name"));
		form.AddField("game_code", bs_class.game_code);

		WWW www = new WWW(bs_class.server_url + "bs_login.php", form);
		yield return www;
		print(www.text);
		if(www.text != null){
			if(www.text != "error"){
				try{
					net_data = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
				}catch{}
				if(net_data != null){
					// Success needs a nonzero account id and at least one character record; the
					// account id is then saved, so later runs are not new.
					if(net_data.account_id != 0){
						try{
							data_back = Newtonsoft.Json.JsonConvert.DeserializeObject<data_collect>(net_data.data);
						}catch{}
						if(data_back.cha_player_data.Length > 0){
							bs_class.map_player_data = data_back.map_player_data;
							bs_class.player_data = data_back.player_data;
							bs_class.cha_player_data = data_back.cha_player_data;
							bs_class.player_id = net_data.account_id;
							bs_class.player_password = PlayerPrefs.GetString("password");
							bs_class.player_name = net_data.name;
							PlayerPrefs.SetInt("account_id", net_data.account_id);
							print("login ready");
							done_id = 3;
							lobby_login();
						}else{
							server_busy();
						}
					}else{
						server_busy();
					}
				}else{
					server_busy();
				}
			}else{
				server_busy();
			}
		}else{
			server_busy();
		}
	}
	
	string rand_str () {
		 string s = "abcdefghjkmnpqrtwxyz2346789";
		string val = string.Empty;
		byte[] bytes = new byte[5];
		using(System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider()){
			rng.GetBytes(bytes);
		}
		// Each of the 5 random bytes picks a character by modulo 27, the alphabet length: byte 200
		// gives 200 % 27 = 11, the twelfth character.
		for(int i = 0 ; i < 5 ; i++){
			val += s[bytes[i] % s.Length];
		}
		return val;
	}
	public void lobby_login () {
		if(lanridex_client_manager){
			lanridex_client.player_id = bs_class.player_id;
			lanridex_client_manager.lanridex_client.lobby_login();
		}
	}

	public void need_go_battle () {
		// Marks a re-entry before taking the battle path; loading turns the battle name into a
		// scene chosen by game mode.
		scene_manager.isreenter = true;
		load_battle_scene();
	}

	public void load_battle_scene () {
		battle_check.inbattle = true;
		loading.scenename = "battle";
		SceneManager.LoadScene("loading");
	}

	public void lobby_good (int server_count) {
		done_id = 4;
		// A server_count of 0 means no battle server is available and leads to the busy scene.
		if(server_count > 0){
			tried_time = 0;
			if(isnew){
				loading.scenename = "setname";
				SceneManager.LoadScene("loading", LoadSceneMode.Single);
			}else{
				loading.scenename = "mainbar";
				SceneManager.LoadScene("loading", LoadSceneMode.Single);
			}
		}else{
			server_busy();
			Debug.Log("battle server all die");
		}
	}

	public IEnumerator wait_reset () {
		yield return new WaitForSeconds(6.0f);
		// If the lobby has not answered after 6 s, the first timeout reloads the login scene to
		// retry and the second goes busy; the update and busy states (10, 99) are not below 4 and
		// are left alone.
		if(done_id < 4){
			tried_time++;
			if(tried_time < 2){
				loading.scenename = "login";
				SceneManager.LoadScene("loading", LoadSceneMode.Single);
			}else{
				Debug.Log("lobby not call back");
				server_busy();
			}
		}
	}

	public void server_busy () {
		// The 99 guard means several failing paths load the busy scene only once.
		if(done_id != 99){
			done_id = 99;
			loading.scenename = "busy";
			SceneManager.LoadScene("loading", LoadSceneMode.Single);
		}
	}
}

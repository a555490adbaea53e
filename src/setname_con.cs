using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class setname_con : MonoBehaviour
{
	private void Start()
	{
		this.name_label.text = "PLAYER" + bs_class.player_id.ToString();
	}

	public void ui_set_name()
	{
		base.StartCoroutine(this.net_change_name(this.name_label.text));
	}

	public IEnumerator net_change_name(string name)
	{
		// The confirm button stays hidden for 6 s so one name change is not sent twice.
		this.confirmbutton.SetActive(false);
		base.StartCoroutine(this.waitrefresh());
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("account_id", PlayerPrefs.GetInt("account_id"));
		wwwform.AddField("password", PlayerPrefs.GetString("password"));
		wwwform.AddField("game_code", bs_class.game_code);
		wwwform.AddField("name", name);
		wwwform.AddField("gem", 0);
		WWW www = new WWW(bs_class.server_url + "bs_change_name.php", wwwform);
		yield return www;
		MonoBehaviour.print(www.text);
		// A reply of "error" or one that cannot be parsed leaves the player on this screen.
		if (www.text != null && www.text != "error")
		{
			net_data result = new net_data();
			try
			{
				result = JsonConvert.DeserializeObject<net_data>(www.text);
			}
			catch
			{
			}
			// An account id of 0 is taken as a failed change.
			if (result != null && result.account_id != 0)
			{
				bs_class.player_name = result.name;
				loading.scenename = "mainbar";
				SceneManager.LoadScene("loading", LoadSceneMode.Single);
			}
		}
		yield break;
	}

	public IEnumerator waitrefresh()
	{
		yield return new WaitForSeconds(6f);
		this.confirmbutton.SetActive(true);
		yield break;
	}

	public UILabel name_label;

	public GameObject confirmbutton;
}

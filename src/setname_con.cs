/*
 * Lets the player pick a display name, prefilled as PLAYER plus their id, and posts it with the
 * stored account credentials. A reply that parses with a nonzero account_id stores the name and
 * loads mainbar through the loading scene.
 */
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
		this.confirmbutton.SetActive(false);
		// The confirm button stays hidden for 6 s whatever the reply, so an error or unparsed
		// reply leaves the player here able to try again.
		base.StartCoroutine(this.waitrefresh());
		WWWForm form = new WWWForm();
		form.AddField("account_id", PlayerPrefs.GetInt("account_id"));
		form.AddField("password", PlayerPrefs.GetString("password"));
		form.AddField("game_code", bs_class.game_code);
		form.AddField("name", name);
		form.AddField("gem", 0);
		WWW www = new WWW(bs_class.server_url + "bs_change_name.php", form);
		yield return www;
		print(www.text);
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
			if (result != null && result.account_id != 0)
			{
				bs_class.player_name = result.name;
				loading.scenename = "mainbar";
				SceneManager.LoadScene("loading", LoadSceneMode.Single);
			}
		}
	}

	public IEnumerator waitrefresh()
	{
		yield return new WaitForSeconds(6f);
		this.confirmbutton.SetActive(true);
	}

	public UILabel name_label;

	public GameObject confirmbutton;
}

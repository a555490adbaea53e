/*
 * Drives the title screen: on start it asks the server whether this version may play, then shows
 * either an update prompt with a download link or the account bar filled from saved credentials.
 * Logging in posts the typed account and password; on success they are saved to PlayerPrefs and
 * the login scene loads. Starting as new clears the saved credentials first. Every scene change
 * goes through the loading scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

public class start_con : MonoBehaviour
{
    public GameObject login_button;
    public GameObject playasnew_button;
    public GameObject loading_mark;
    public UILabel account_label;
    public UILabel password_label;
    public UIInput password_input;
    public GameObject wrong_mark;
    public GameObject connecting_label;
    public GameObject account_bar;
    public GameObject suernew_bar;
    public GameObject update_bar;
    public string update_url;
	void Start ()
    {
        loading_mark.SetActive(false);
        connecting_label.SetActive(true);
        account_bar.SetActive(false);
        update_bar.SetActive(false);
        wrong_mark.SetActive(false);
        StartCoroutine(check_server());
    }

	/// <summary>
	/// Sends the version, platform and game code. A reply typed "update" carries the download URL
	/// in data, and "ok" opens the account bar.
	/// </summary>
	IEnumerator check_server()
	{

		WWWForm form = new WWWForm();

        form.AddField("game_version", bs_class.game_version);
        form.AddField("game_platform", bs_class.game_platform);
        form.AddField("game_code", bs_class.game_code);

        WWW www = new WWW(bs_class.server_url + "bs_check_server.php", form);

		yield return www;


		print(www.text);

        if (www.text != null)
        {
            
            if (www.text != "error")
            {
                net_data snd = new net_data();

                try
                {
                    snd = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
                }
                catch
                {
                }
                if (snd != null)
                {
                    if (snd.type == "update")
                    {
                        update_url = snd.data;
                        update_bar.SetActive(true);
                        connecting_label.SetActive(false);
                    }
                    else if (snd.type == "ok")
                    {
                        account_bar.SetActive(true);
                        connecting_label.SetActive(false);
                        setup_account_bar();
                    }
                }
            }
        }



        // connecting_label is still on when no reply arrived, the reply was "error" or unparsable,
        // or its type was neither "update" nor "ok"; all these cases go to the busy scene.
        if (connecting_label.activeSelf)
        {
            loadscene("busy");
        }
    }
	
	/// <summary>
	/// The password label is masked, while the input holds the real stored password used for login.
	/// </summary>
	public void setup_account_bar()
    {
        account = PlayerPrefs.GetInt("account_id");
        password = PlayerPrefs.GetString("password");

        account_label.text = account.ToString();
        password_label.text = "******";
        password_input.value = PlayerPrefs.GetString("password");
    }

    public int account;
    public string password;
    public void ui_login()
    {
        wrong_mark.SetActive(false);
        StartCoroutine(check_account());
    }

	/// <summary>
	/// Hides the buttons and shows a spinner during the request. "passwordwrong" and "noaccount"
	/// show the wrong mark. A parsed reply with a nonzero account_id stores the credentials
	/// globally and in PlayerPrefs, then leaves for the login scene. Every other outcome falls
	/// through and restores the buttons.
	/// </summary>
	public IEnumerator check_account()
	{
        login_button.SetActive(false);
        playasnew_button.SetActive(false);
        loading_mark.SetActive(true);

        WWWForm form = new WWWForm();
        // The account comes from the label and the password from the input, so an edited password
        // is what gets sent.
        account = int.Parse(account_label.text);
        password = password_input.value;
        form.AddField("account_id", account);
        form.AddField("password", password);
        form.AddField("game_code", bs_class.game_code);

		WWW www = new WWW(bs_class.server_url + "bs_login_other_account.php", form);

		yield return www;


		print(www.text);

        if (www.text != null) {
            loading_mark.SetActive(false);
            if (www.text != "error")
            {

                if (www.text == "passwordwrong")
                {
                    wrong_mark.SetActive(true);
                    login_button.SetActive(true);
                    playasnew_button.SetActive(true);
                }
                else if (www.text == "noaccount")
                {
                    wrong_mark.SetActive(true);
                    login_button.SetActive(true);
                    playasnew_button.SetActive(true);
                }
                else
                {
                    net_data snd = new net_data();

                    try
                    {
                        snd = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
                    }
                    catch
                    {
                    }
                    if (snd != null) {
                        if (snd.account_id != 0)
                        {
                            bs_class.player_password = password;
                            bs_class.player_id = account;
                            PlayerPrefs.SetString("password", bs_class.player_password);
                            PlayerPrefs.SetInt("account_id", bs_class.player_id);
                            loadscene("login");
                            // Stops here so the buttons are not shown again while the scene
                            // changes.
                            yield break;
                        }
                    }
                }
            }
		}

        loading_mark.SetActive(false);
        login_button.SetActive(true);
        playasnew_button.SetActive(true);
	}


    public void ui_playasnew()
    {
        suernew_bar.SetActive(true);
    }
    public void ui_newno()
    {
        suernew_bar.SetActive(false);
    }
    /// <summary>
    /// Overwrites the saved credentials with account id 0 and an empty password before moving to
    /// the login scene.
    /// </summary>
    public void ui_newyes()
    {
        PlayerPrefs.SetString("password", string.Empty);
        PlayerPrefs.SetInt("account_id", 0);
        loadscene("login");
    }

    public void ui_update()
    {
        Application.OpenURL(update_url);
    }

    public void ui_quitgame()
    {
        Application.Quit();
    }


    /// <summary>
    /// Stores the target in loading.scenename, then replaces the current scene with the scene named
    /// loading.
    /// </summary>
    public void loadscene(string sn)
    {
        loading.scenename = sn;
        SceneManager.LoadScene("loading");
    }

}

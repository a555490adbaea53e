/*
 * Fetches a player's profile by account id and fills a stats panel, with one button per owned
 * character. While the request runs, a mask is shown and the close button hidden.
 * reset_mask_button restores both after 1.2 seconds whether or not a reply came, and a parsed
 * reply hides the mask sooner through refresh_player_info. ui_get_playerself_info uses the current
 * player's id and sends mainbar_cha_off first.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

[System.Serializable]
public class player_info
{
	public int id;
	public string name;
	public int lv;
	public int exp;
	
	public int total_trophy;
	public int high_trophy;
	public int total_win;
	public int total_fire;
	public int total_star;
	
	/// <summary>
	/// One entry per owned character; its length is shown against the size of
	/// bs_class.cha_base_data.
	/// </summary>
	public cha_info[] cha_info_all;
}

[System.Serializable]
public class cha_info
{
	public int id;
	public int tro;
	public int trolv;
	public int cha_up;
}


public class player_info_con : MonoBehaviour 
{
	public GameObject mask;
	public GameObject close_button;
	public GameObject player_info_bar;
	public UILabel player_name_label;
	public UILabel player_lv_label;
	public UILabel player_exp_label;
	public Transform player_exp_bar;
	
	public UILabel total_trophy_label;
	public UILabel high_trophy_label;
	public UILabel total_win_label;
	public UILabel total_fire_label;
	public UILabel total_star_label;
	public UILabel cha_count_label;
	
	public cha_button[] cha_button_all;
	
	public player_info player_info;
	
	public UIGrid uigrid;
	
	public void ui_get_playerself_info()
	{
		this.gameObject.SendMessage("mainbar_cha_off",SendMessageOptions.DontRequireReceiver);
		StartCoroutine(net_get_player_info(bs_class.player_id));
	}
	
	public void ui_get_player_info(int id)
	{
		StartCoroutine(net_get_player_info(id));
	}
	
	public IEnumerator net_get_player_info(int id)
	{
		mask.SetActive(true);
		
		close_button.SetActive(false);
		
		StartCoroutine(reset_mask_button());
		
		WWWForm form = new WWWForm();
		form.AddField("game_code",bs_class.game_code);
		form.AddField("account_id",id);
		WWW www = new WWW(bs_class.server_url+"bs_get_playerinfo.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			try
			{
				// A parse failure sets player_info to null so the panel is not redrawn from the
				// previous profile.
				player_info = JsonConvert.DeserializeObject<player_info>(www.text);
			}catch{ player_info = null; }
			
			if(player_info != null)
			{
				refresh_player_info();
			}
		}
	}
	
	public IEnumerator reset_mask_button()
	{
		yield return new WaitForSeconds(1.2f);
		close_button.SetActive(true);
		mask.SetActive(false);
	}
	
	public void refresh_player_info()
	{
		mask.SetActive(false);
		
		player_name_label.text = player_info.name;
		player_lv_label.text = "LV." + player_info.lv.ToString();
		// Level n needs (n-1)*10+20 exp, and get_full_exp gives the total spent before the current
		// level. For example, lv 3 with exp 70: full exp for 2 levels is 20+30 = 50, so the label
		// reads "20 / 40" and the bar is at 0.5.
		player_exp_label.text = (player_info.exp - get_full_exp(player_info.lv-1)).ToString() + " / " + ((player_info.lv-1)*10 + 20).ToString();
		player_exp_bar.localScale = new Vector3(((float)player_info.exp - get_full_exp(player_info.lv-1))/((player_info.lv-1)*10 + 20),1,1);
		
		total_trophy_label.text = player_info.total_trophy.ToString();
		high_trophy_label.text = player_info.high_trophy.ToString();
		total_win_label.text = player_info.total_win.ToString();
		total_fire_label.text = player_info.total_fire.ToString();
		total_star_label.text = player_info.total_star.ToString();
		cha_count_label.text = player_info.cha_info_all.Length.ToString() + " / " + bs_class.cha_base_data.Length.ToString();
		
		// Buttons beyond the owned characters are hidden; characters beyond the number of buttons
		// get none.
		for(int i = 0; i < cha_button_all.Length ; i++)
		{
			if(i < player_info.cha_info_all.Length)
			{
				cha_button_all[i].gameObject.SetActive(true);
				cha_button_all[i].info_refresh(player_info.cha_info_all[i].id,player_info.cha_info_all[i].tro,player_info.cha_info_all[i].trolv,player_info.cha_info_all[i].cha_up,string.Empty,0);
				
				// Ids under 10 get a leading zero, so names such as 05 and 12 sort in id order up
				// to 99.
				if(player_info.cha_info_all[i].id >= 10)
				{
					cha_button_all[i].gameObject.name = player_info.cha_info_all[i].id.ToString();
				}
				else
				{
					cha_button_all[i].gameObject.name = "0" + player_info.cha_info_all[i].id.ToString();
				}
			}
			else
			{
				cha_button_all[i].gameObject.SetActive(false);
			}
		}
		player_info_bar.SetActive(true);
		// Repositioned after the buttons are shown or hidden so the layout matches the new set.
		uigrid.enabled = true;
		uigrid.Reposition();
	}
	
	/// <summary>
	/// Total exp for the first lv levels, summing 20, 30, 40 and so on; lv 0 or less gives 0, and
	/// lv 4 gives 20+30+40+50 = 140.
	/// </summary>
	public int get_full_exp(int lv)
	{
		int total = 0;
		for(int i = 0 ; i < lv ; i++)
		{
			total+= (i*10 + 20);    
		}
		return total;
	}
	
}

/*
 * Runs the shop: spends coins or gems locally, asks the server to open a box, replaces the cached
 * player data with the server's reply, then plays a chest-by-chest reveal of the returned item
 * list. Opening is a tap-driven cycle in which play_drop_chest_ani, play_open_chest_ani,
 * next_chest and show_item_info pass control back and forth through is_opened and opened_id, while
 * skip_10chest plays the remaining items automatically. Every network request starts
 * wait_for_refresh, which reloads the player from the server if no reply clears globe_refresh_id
 * within six seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class shop_bar : MonoBehaviour
{
	public AudioClip coinchest_sound;
	public AudioClip gemchest_sound;
	public AudioSource maudio;

	public GameObject ui_to_hide;
	public GameObject mask;

	public mainbar mainbar;

	/// <summary>
	/// Set to 1 once skipping starts; while nonzero, play_open_chest_ani ignores taps. Reset to 0
	/// for each new box.
	/// </summary>
	public int skiped;

	public UITexture shock_wave;
	public Color[] shock_rank_color;
	/// <summary>
	/// Item codes from the server for the current box, one per chest revealed; show_item_info
	/// decides how each code is displayed.
	/// </summary>
	public int[] box_item;
	public GameObject chest_gem;
	public GameObject chest_coin;
	public Animation drop_ani;
	/// <summary>
	/// Index 0 animates the coin chest, index 1 the gem chest.
	/// </summary>
	public Animation[] open_ani;

	/// <summary>
	/// Index into box_item of the next item to reveal.
	/// </summary>
	public int opened_id;
	/// <summary>
	/// Chest state: 0 dropped and waiting for a tap, 1 opening, 2 open and waiting for a tap to
	/// continue.
	/// </summary>
	public int is_opened;
	public GameObject chest_button;
	public GameObject skip_button;
	public UISprite item_info_bar;
	public UISprite icon_item;
	public UILabel amount_label;
	public UITexture cha_tex;
	public UITexture cha_coin_tex;
	public UILabel cha_name_label;
	public GameObject amount_item;
	public GameObject cha_item;


	/// <summary>
	/// Token of the latest pending request; a reply sets it to 0 so the matching wait_for_refresh
	/// timer does nothing.
	/// </summary>
	public int globe_refresh_id;
	/// <summary>
	/// Counter that makes each wait_for_refresh token unique.
	/// </summary>
	public int refreshidcount;

	/// <summary>
	/// Type 0 costs 100 coins, 1 costs 15 gems and 2 costs 100 gems. The cost is deducted locally
	/// before the request, and a reply carrying player data replaces these values. Insufficient
	/// funds or any other type does nothing.
	/// </summary>
	void shop_open_box(int type)
	{
		if (type == 0)
		{ 
		if(bs_class.player_data.coin>=100)
			{
				bs_class.player_data.coin -= 100;
                StartCoroutine(open_box(0));
			}
		}
		else  if (type == 1)
		{
		if(bs_class.player_data.gem>=15)
			{
				bs_class.player_data.gem -= 15;
				StartCoroutine(open_box(1));
			}
		} else if (type == 2)
		{
		if(bs_class.player_data.gem>=100)
			{
				bs_class.player_data.gem -= 100;
				StartCoroutine(open_box(2));
			}
		}

    }



	/// <summary>
	/// Sends the box type with the stored credentials and shows the mask to block input until the
	/// request ends. The reply is parsed in two stages: an outer net_data whose data string holds
	/// the player snapshot and whose box_item string holds a JSON int array. A parse failure, an
	/// account_id of 0 or an empty character list leaves everything unchanged except the mask.
	/// </summary>
	IEnumerator open_box(int type)
	{
		StartCoroutine(wait_for_refresh());
		mask.SetActive(true);

        WWWForm form = new WWWForm();
        form.AddField("account_id", PlayerPrefs.GetInt("account_id"));
        form.AddField("password", PlayerPrefs.GetString("password"));
        form.AddField("game_code", bs_class.game_code);
        form.AddField("type", type);

        WWW www = new WWW(bs_class.server_url + "bs_open_box.php", form);

        yield return www;


        print(www.text);

        if (www.text != null)
        {
			// Any non-null reply, including "error", cancels the slow-network timer.
			globe_refresh_id = 0;
			if (www.text != "error")
            {

                net_data snd = new net_data();
                data_collect data_back = new data_collect();

                try
                {
                    snd = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
                }
                catch
                {
                }
                if (snd != null)
                {
                    if (snd.account_id != 0)
                    {
                        try
                        {
                            data_back = Newtonsoft.Json.JsonConvert.DeserializeObject<data_collect>(snd.data);
                        }
                        catch
                        {
                        }
                        if (data_back != null && data_back.cha_player_data != null && data_back.cha_player_data.Length > 0)
                        {
                            bs_class.map_player_data = data_back.map_player_data;
                            bs_class.player_data = data_back.player_data;
                            bs_class.cha_player_data = data_back.cha_player_data;
                           // Lets other components on this object redraw from the new cached data;
                           // no receiver is required.
                           gameObject.SendMessage("mainbar_refresh_net", SendMessageOptions.DontRequireReceiver);
                            // Cleared first so a failed parse cannot replay the previous box.
                            box_item = null;
                            try
                            {
                                box_item = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(snd.box_item);
                            }
                            catch
                            {
                            }
                            if (box_item != null && box_item.Length > 0)
                            {
								ui_to_hide.SetActive(false);
								mainbar.refresh_player();
								opened_id = 0;
								skiped = 0;
                                skip_button.SetActive(false);
								// Only the first chest uses the requested type's look; later
								// chests are always dropped as gem chests because
								// play_open_chest_ani passes 1.
								play_drop_chest_ani(type);
                            }

                        }
                    }
                }
            }
		}

		mask.SetActive(false);
    }



	/// <summary>
	/// Shows the coin chest for type 0 and the gem chest otherwise, rewinds the matching open
	/// animation to its closed pose, drops it and resets is_opened to 0.
	/// </summary>
	void play_drop_chest_ani(int type)
	{
		if (type==0)
		{
			chest_gem.SetActive(false);
			chest_coin.SetActive(true);
			maudio.clip = coinchest_sound;
		}
		else
		{
			chest_gem.SetActive(true);
			chest_coin.SetActive(false);
			maudio.clip = gemchest_sound;
		}

		// chest_gem was just set, so this picks open_ani[1] exactly when type is not 0.
		if (chest_gem.activeSelf)
		{
			open_ani[1].Play("close");
		}
		else
		{
			open_ani[0].Play("close");
		}

		drop_ani.Play();
		is_opened = 0;
		StartCoroutine(ready_to_open());

	}

	/// <summary>
	/// The tap button and chest sound appear only after 0.25 s, so the drop animation is already
	/// running.
	/// </summary>
	IEnumerator ready_to_open()
	{
		yield return new WaitForSeconds(0.25F);
		chest_button.SetActive(true);
		maudio.Play();
	}

	/// <summary>
	/// Blocks input for 0.3 s after the reveal ends, while ui_to_hide comes back.
	/// </summary>
	IEnumerator reset_mask()
	{
		mask.SetActive(true);
		yield return new WaitForSeconds(0.3F);
		mask.SetActive(false);
	}

	/// <summary>
	/// Handles a tap on the chest. With three items: tap 1 opens the chest, item 0 shows after 0.3
	/// s, opened_id becomes 1 and skip appears, and after 0.35 s is_opened is 2. Tap 2 drops the
	/// next chest, tap 3 opens it and shows item 1, and so on. Once opened_id reaches 3, the next
	/// tap in state 2 hides the chests and restores the UI. Taps in state 1 are ignored.
	/// </summary>
	void play_open_chest_ani(int type)
	{
		if (skiped == 0)
		{
			if (is_opened == 0)
			{
				is_opened = 1;
				if (chest_gem.activeSelf)
				{
					open_ani[1].Play("open");
				}
				else
				{
					open_ani[0].Play("open");
				}
				StartCoroutine(next_chest());
				StartCoroutine(show_item_info(opened_id));
				opened_id++;
				// Skipping is offered only when more than one item exists.
				if (box_item.Length > 1)
				{
					skip_button.SetActive(true);
				}
			}
			else if (is_opened == 2)
			{
				chest_button.SetActive(false);
				item_info_bar.gameObject.SetActive(false);
				if (opened_id < box_item.Length)
				{
					play_drop_chest_ani(1);
				}
				else
				{
					skip_button.SetActive(false);
					open_ani[0].Stop();
					open_ani[1].Stop();
					drop_ani.Stop();
					chest_gem.SetActive(false);
					chest_coin.SetActive(false);
					ui_to_hide.SetActive(true);
					StartCoroutine(reset_mask());
				}
			}
		}
	}


	/// <summary>
	/// Taps are ignored until 0.35 s after opening begins.
	/// </summary>
	IEnumerator next_chest()
	{
		yield return new WaitForSeconds(0.35F);
		is_opened = 2;
	}

	/// <summary>
	/// Waits 0.3 s, then fills the info bar for box_item[id]. Codes 1 to 6 are soulstone amounts
	/// 20, 40, 80, 160, 320 and 640, each double the last, coloured by ranks 0 to 5; for example,
	/// code 3 shows 80 in rank color 2. Otherwise the code minus 100 indexes the character texture,
	/// coin texture, name and base data, and that entry's rank picks the colors; for example, code
	/// 104 shows character 4.
	/// </summary>
	IEnumerator show_item_info(int id)
	{
		yield return new WaitForSeconds(0.3F);
		item_info_bar.gameObject.SetActive(true);
		if (box_item[id] < 99)
		{
			amount_item.SetActive(true);
			cha_item.SetActive(false);
			if (box_item[id] < 10)
			{
				icon_item.spriteName = "icon_soulstone";
			}
			if (box_item[id] == 1)
			{
				amount_label.text = "20";
				item_info_bar.color = mainbar.cha_rank_color[0];
				shock_wave.color = shock_rank_color[0];
			}
			else if (box_item[id] == 2)
			{
				amount_label.text = "40";
				item_info_bar.color = mainbar.cha_rank_color[1];
				shock_wave.color = shock_rank_color[1];
			}
			else if (box_item[id] == 3)
			{
				amount_label.text = "80";
				item_info_bar.color = mainbar.cha_rank_color[2];
				shock_wave.color = shock_rank_color[2];
			}
			else if (box_item[id] == 4)
			{
				amount_label.text = "160";
				item_info_bar.color = mainbar.cha_rank_color[3];
				shock_wave.color = shock_rank_color[3];
			}
			else if (box_item[id] == 5)
			{
				amount_label.text = "320";
				item_info_bar.color = mainbar.cha_rank_color[4];
				shock_wave.color = shock_rank_color[4];
			}
			else if (box_item[id] == 6)
			{
				amount_label.text = "640";
				item_info_bar.color = mainbar.cha_rank_color[5];
				shock_wave.color = shock_rank_color[5];
			}
		}
		else
		{
			amount_item.SetActive(false);
			cha_item.SetActive(true);
			cha_tex.mainTexture = mainbar.cha_tex_all[box_item[id] - 100];
			cha_coin_tex.mainTexture = mainbar.cha_coin_tex_all[box_item[id] - 100];
			cha_name_label.text = mainbar.cha_name_all[box_item[id] - 100];
			item_info_bar.color = mainbar.cha_rank_color[bs_class.cha_base_data[box_item[id] - 100].rank];
			shock_wave.color = shock_rank_color[bs_class.cha_base_data[box_item[id] - 100].rank];
		}
	}


	/// <summary>
	/// Marks the reveal as skipped so taps are ignored, then reveals the rest automatically.
	/// </summary>
	void skip_10chest()
	{
		skiped = 1;
		skip_button.SetActive(false);
		StartCoroutine(quick_show_10_chest());

	}

	/// <summary>
	/// An item already on screen stays 0.4 s before hiding. Each remaining item from opened_id
	/// onward then plays the gem chest open animation, shows after show_item_info's 0.3 s delay,
	/// stays 0.4 s and is hidden; the normal UI returns at the end.
	/// </summary>
	IEnumerator quick_show_10_chest()
	{
		if (item_info_bar.gameObject.activeSelf)
		{
			yield return new WaitForSeconds(0.4F);
			item_info_bar.gameObject.SetActive(false);
		}

		for (int i = opened_id; i < box_item.Length; i++)
		{
			open_ani[1].Play("open");
			// Yielding the coroutine runs it to completion before the loop continues, so items
			// appear one at a time.
			yield return show_item_info(i);
			yield return new WaitForSeconds(0.4F);
			item_info_bar.gameObject.SetActive(false);
		}
		chest_button.SetActive(false);
		item_info_bar.gameObject.SetActive(false);
		chest_gem.SetActive(false);
		chest_coin.SetActive(false);
		ui_to_hide.SetActive(true);
		StartCoroutine(reset_mask());
	}


	//IAP上面
	void shop_buy_gem(int id)
	{
		StartCoroutine(shop_iap_net(id));
	}


	/// <summary>
	/// Uses the same request and two-stage parse as open_box but calls the purchase endpoint with
	/// iap_id, and only refreshes the cached player data, with no mask or reveal. The timer is
	/// cleared only when the reply is not "error".
	/// </summary>
	IEnumerator shop_iap_net(int iap_id)
	{
		StartCoroutine(wait_for_refresh());

		WWWForm form = new WWWForm();
		form.AddField("account_id", PlayerPrefs.GetInt("account_id"));
		form.AddField("password", PlayerPrefs.GetString("password"));
		form.AddField("game_code", bs_class.game_code);
		form.AddField("iap_id", iap_id);
		WWW www = new WWW(bs_class.server_url + "bs_iap_test.php", form);
		yield return www;

		print(www.text);

		if (www.text != null)
		{
			if (www.text != "error")
			{
				globe_refresh_id = 0;
				net_data snd = new net_data();
				data_collect data_back = new data_collect();


				try
				{
					snd = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
				}
				catch
				{
				}
				if (snd != null && snd.account_id != 0)
				{

					try
					{
						data_back = Newtonsoft.Json.JsonConvert.DeserializeObject<data_collect>(snd.data);
					}
					catch
					{
					}
					if (data_back != null && data_back.cha_player_data != null && data_back.cha_player_data.Length > 0)
					{
						bs_class.map_player_data = data_back.map_player_data;
						bs_class.player_data = data_back.player_data;
						bs_class.cha_player_data = data_back.cha_player_data;
                        gameObject.SendMessage("mainbar_refresh_net", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
    }

	/// <summary>
	/// Each call takes a fresh token and makes it the current one. After 6 s, if no reply has set
	/// globe_refresh_id to 0 and no newer call replaced it, it shows the slow-network notice and
	/// reloads the player. For example, with calls holding tokens 3 then 4, the timer for 3 finds 4
	/// and does nothing, so only 4 can fire.
	/// </summary>
	public IEnumerator wait_for_refresh()
	{

		refreshidcount++;
		int refresh_id = refreshidcount;
		globe_refresh_id = refresh_id;
		yield return new WaitForSeconds(6.0f);

		if (globe_refresh_id == refresh_id)
		{
			bad_wifi_con.b.show_bad_wifi("shop net slow");
			Debug.Log("waited too long,refersh!");
			StartCoroutine(net_refresh_player());

		}

	}

	/// <summary>
	/// Closes any chest reveal and restores the normal UI before asking the server for a fresh
	/// player snapshot, which also updates the cached player name. Here the length check sits
	/// inside the try, so a null snapshot is caught and ignored.
	/// </summary>
	public IEnumerator net_refresh_player()
	{
		chest_button.SetActive(false);
		item_info_bar.gameObject.SetActive(false);
		chest_gem.SetActive(false);
		chest_coin.SetActive(false);
		ui_to_hide.SetActive(true);

		WWWForm form = new WWWForm();
		form.AddField("account_id", PlayerPrefs.GetInt("account_id"));
		form.AddField("password", PlayerPrefs.GetString("password"));
		form.AddField("game_code", bs_class.game_code);

		WWW www = new WWW(bs_class.server_url + "bs_refresh_player.php", form);

		yield return www;


		print(www.text);

		if (www.text != null)
		{
			if (www.text != "error")
			{

				net_data snd = new net_data();
				data_collect data_back = new data_collect();

				try
				{
					snd = Newtonsoft.Json.JsonConvert.DeserializeObject<net_data>(www.text);
				}
				catch
				{
				}
				if (snd != null)
				{
					if (snd.account_id != 0)
					{

						try
						{
							data_back = Newtonsoft.Json.JsonConvert.DeserializeObject<data_collect>(snd.data);

							if (data_back.cha_player_data.Length > 0)
							{
								bs_class.map_player_data = data_back.map_player_data;
								bs_class.player_data = data_back.player_data;
								bs_class.cha_player_data = data_back.cha_player_data;
								bs_class.player_name = snd.name;
								gameObject.SendMessage("mainbar_refresh_net", SendMessageOptions.DontRequireReceiver);
							}
						}
						catch
						{
						}

					}
				}
			}
		}



	}




}

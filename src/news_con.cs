/*
 * Loads the news list from the server, builds one button per item by cloning a hidden template,
 * and shows a detail panel for the chosen item. Title pictures load lazily: every second
 * check_need_download turns the scroll position into a row count and asks those buttons to
 * download. The detail panel keeps one cached picture and ignores downloads that finish after
 * another item was picked.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

[System.Serializable]
public class news_collect
{
	public string title;
	public string title_pic;
	public string info;
	public string info_pic;
	public string link;
	public string timestr;
}

public class news_con : MonoBehaviour 
{
	public news_collect[] news_collect;
	public news_button_con news_button_con_org;
	public news_button_con[] news_button_con_all;
	
	public UIGrid news_uigrid;
	public Transform news_bar;
	public GameObject news_info_bar;
	public UILabel news_info_title_label;
	public UILabel news_info_label;
	public UITexture news_info_tex;
	public GameObject news_info_link_button;
	
	public Texture2D news_tex_cache;
	public int last_news_id;
	void Start () 
	{
		// -1 matches no index, so the first detail request always fills the panel.
		last_news_id= -1;
		news_button_con_org.gameObject.SetActive(false);
		InvokeRepeating("check_need_download",1,1);
	}
	
	public IEnumerator net_get_news()
	{
		
		WWWForm form = new WWWForm();

		form.AddField("game_code",bs_class.game_code);
		
		form.AddField("type","android_eng");
		
		WWW www = new WWW(bs_class.server_url+"bs_get_news.php",form);
		yield return www;
		print(www.text);
		
		if(www.text != null && www.text != "error")
		{
			try
			{
				news_collect = JsonConvert.DeserializeObject<news_collect[]>(www.text);
			}catch{}
			
			if(news_collect.Length > 0)
			{
				setup_news();
			}
		}
	}
	
	public void setup_news()
	{
		news_button_con_all = new news_button_con[news_collect.Length];
		for(int i = 0;i<news_collect.Length;i++)
		{
			GameObject nb = Instantiate(news_button_con_org.gameObject,news_button_con_org.transform.position,news_button_con_org.transform.rotation);
        	nb.transform.parent = news_button_con_org.transform.parent;
        	nb.transform.localScale = news_button_con_org.transform.localScale;
			
			news_button_con_all[i] = nb.GetComponent<news_button_con>();
			news_button_con_all[i].setup_news_button(news_collect[i],i);
			// Pads names to four digits so name order matches index order, e.g. 7 becomes 0007 and
			// 42 becomes 0042.
			if(i < 10)
			{
				nb.name = "000" + i.ToString();
			}
			else if(i < 100)
			{
				nb.name = "00" + i.ToString();
			}
			else if(i < 1000)
			{
				nb.name = "0" + i.ToString();
			}
			else
			{
				nb.name = i.ToString();
			}
			
			nb.SetActive(true);
		}
		
		news_uigrid.Reposition();
	}
	
	public void check_need_download()
	{
		// Converts the scroll offset into a row count with rows 250 units tall; at y 0, nd is 1380
		// and now is 5, so five rows download, and at y 500 now is 7.
		int nd = (int)news_bar.transform.localPosition.y + 1250 + 130;
		int now = nd/250;
		
		for(int n = 0 ; n < now ; n++)
		{
			// The length check stops now from indexing past the buttons when it exceeds the list.
			if(n < news_button_con_all.Length && news_button_con_all[n].gameObject.activeInHierarchy)
			{
				news_button_con_all[n].download_title_texture();
			}
		}
	}
	
	// news_info
	
	public void ui_show_news_info(int id)
	{
		news_info_bar.SetActive(true);
		// Reopening the same item only shows the panel and keeps the texture already loaded.
		if(last_news_id != id)
		{
			last_news_id = id;
			news_info_title_label.text = news_collect[id].title;
			news_info_label.text = news_collect[id].info;
			
			// A link of 3 characters or fewer counts as no link; ui_open_news_link applies the
			// same test.
			if(news_collect[id].link.Length > 3)
			{
				news_info_link_button.SetActive(true);
				ui_button ub = news_info_link_button.GetComponent<ui_button>();
				ub.values = id;
			}
			else
			{
				news_info_link_button.SetActive(false);
			}
			
			StartCoroutine(download_info_tex(news_collect[id].info_pic));
		}
	}
	
	public IEnumerator download_info_tex(string url)
	{
		// The previous picture is destroyed first so only one detail texture is held.
		Destroy(news_tex_cache);
		WWW www = new WWW(url);
		yield return www;
		// Applied only if this item is still selected, so a slow download cannot overwrite a newer
		// choice.
		if(url == news_collect[last_news_id].info_pic && www.texture)
		{
			news_tex_cache = www.texture;
			news_info_tex.mainTexture = news_tex_cache;
		}
	}
	
	public void ui_open_news_link(int id)
	{
		if(news_collect[id].link.Length>3)
		{
			Application.OpenURL(news_collect[id].link);
		}
	}
	
}

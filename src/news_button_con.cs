/*
 * One news row: setup_news_button fills the labels and stores the row index in ui_button.values,
 * and download_title_texture fetches the title picture once, on demand, while the row is active.
 */
using UnityEngine;
using System.Collections;

public class news_button_con : MonoBehaviour 
{
	public news_collect news_collect;
	public UILabel title_uilabel;
	public UITexture title_pic;
	public UILabel time_uilabel;
	public Texture2D title_tex;
	
	public bool indownload;
	public int news_id;
	
	public void setup_news_button(news_collect n,int i)
	{
		news_collect = n;
		title_uilabel.text = news_collect.title;
		time_uilabel.text = news_collect.timestr;
		news_id = i;
		ui_button ub = this.GetComponent<ui_button>();
		ub.values = news_id;
	}
	
	/// <summary>
	/// A deactivated GameObject stops its coroutines, so a download cut off that way would
	/// otherwise leave indownload stuck at true.
	/// </summary>
	public void OnEnable()
	{
		indownload = false;
	}
	
	public void download_title_texture()
	{
		if(!indownload && this.gameObject.activeInHierarchy && !title_tex)
		{
			title_pic.mainTexture = null;
			StartCoroutine(download_tex());
		}
	}
	
	public IEnumerator download_tex()
	{
		indownload = true;
		WWW www = new WWW(news_collect.title_pic);
		yield return www;
		title_tex = www.texture;
		if(title_tex)
		{
			title_pic.mainTexture = title_tex;
		}
		else
		{
			print("no texture!");
		}
		
		
		indownload = false;
	}
}

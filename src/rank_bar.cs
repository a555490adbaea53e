/*
 * Shows the ranking: Start clones a hidden template into 100 rows once, and refresh_rank fills
 * them from bs_class.rank_data and writes the player's own name, trophies and place. wait_refresh
 * hides every row.
 */
using UnityEngine;

public class rank_bar : MonoBehaviour 
{
	public UILabel rank_label;
	public UILabel name_label;
	public UILabel trophy_label;

	public UIGrid uigrid;
	public GameObject rank_button_org;
	public rank_button[] all_rank_button;
	
    // Use this for initialization
    void Start ()
    {
        all_rank_button = new rank_button[100];
		for(int i = 0 ; i < 100 ; i++)
		{
			GameObject nrb = Instantiate(rank_button_org,rank_button_org.transform.position,rank_button_org.transform.rotation);
        	nrb.transform.parent = rank_button_org.transform.parent;
        	nrb.transform.localPosition = rank_button_org.transform.localPosition;
        	nrb.transform.localScale = rank_button_org.transform.localScale;
			
			// Three-digit names such as 007 and 042 keep name order equal to row order.
			if(i < 10)
			{
				nrb.name = "00" + i.ToString();
			}
			else if(i < 100)
			{
				nrb.name = "0" + i.ToString();
			}
			else
			{
				nrb.name = i.ToString();
			}
			
			all_rank_button[i] = nrb.GetComponent<rank_button>();
		}
		
		rank_button_org.SetActive(false);
		uigrid.Reposition();
    }
	
	public void wait_refresh()
	{
		for(int i = 0 ; i < all_rank_button.Length ; i++)
		{
			all_rank_button[i].gameObject.SetActive(false);
		}
	}
	
	public void refresh_rank()
	{
		for(int i = 0 ; i < all_rank_button.Length ; i++)
		{
			if(bs_class.rank_data.Length > i)
			{
				// Row i shows place i+1, so the first entry is place 1.
				all_rank_button[i].setup_rank_button(i+1,bs_class.rank_data[i].i,bs_class.rank_data[i].t,bs_class.rank_data[i].n);
				all_rank_button[i].gameObject.SetActive(true);
			}
			else
			{
				all_rank_button[i].gameObject.SetActive(false);
			}
		}
		uigrid.Reposition();
		
		
		name_label.text = bs_class.player_name;
		trophy_label.text = bs_class.total_trophy.ToString();
		
		// Below 10 trophies a dash replaces the place; otherwise the zero-based bs_class.rank is
		// shown plus one.
		if(bs_class.total_trophy < 10)
		{
			rank_label.text = "-";
		}
		else
		{
			rank_label.text = (bs_class.rank + 1).ToString();
		}
		
	}
	
}

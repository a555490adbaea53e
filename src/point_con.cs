/*
 * Turns on the first amount point objects and the rest off; an amount above the array length shows
 * all, and zero or less shows none.
 */
using UnityEngine;

public class point_con : MonoBehaviour 
{
	public GameObject[] points;
	
	public void refresh_point(int amount)
	{
		for(int i = 0 ; i < points.Length ; i++)
		{
			points[i].SetActive(false);
		}
		for(int i = 0 ; i < amount ; i++)
		{
			if(i < points.Length)
			{
				points[i].SetActive(true);
			}
		}
	}
	
}

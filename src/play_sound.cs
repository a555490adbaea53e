/*
 * Plays the "cl" sound through audio_con.a whenever this object receives OnClick.
 */
using UnityEngine;

public class play_sound : MonoBehaviour {

	void OnClick()
	{
		audio_con.a.play_sound("cl");
	}
    
}

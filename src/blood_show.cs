/*
 * Floats a damage number, written into two text meshes, upward from 2.5 units above a point and
 * destroys it after 0.9 seconds.
 */
using UnityEngine;

public class blood_show : MonoBehaviour {
	public TextMesh bl;
	public TextMesh bl2;
	public float starttime;
	
	
	public void setup_blood(int dmg,Vector3 pos)
	{
		bl.text = dmg.ToString();
		bl2.text = dmg.ToString();
		transform.position = pos+Vector3.up*2.5f;
		starttime = Time.time;
	}
	
	void Update () {
		transform.Translate(Vector3.up*0.7f*Time.deltaTime,Space.Self);
		
		if(Time.time - starttime > 0.9f)
		{
			Destroy(gameObject);
		}
	}
}

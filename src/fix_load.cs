/*
 * After waittime seconds it loads scenename, or, when that is empty, the login scene if no account
 * id is stored and the start scene otherwise.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class fix_load : MonoBehaviour {

	public string scenename;
	public float waittime;

	// Use this for initialization
	void Start () {
		StartCoroutine(load());
	}
	IEnumerator load () {
		yield return new WaitForSeconds(waittime);
		if(scenename == string.Empty){
			if(PlayerPrefs.GetInt("account_id") == 0){
				SceneManager.LoadScene("login", LoadSceneMode.Single);
			}else{
				SceneManager.LoadScene("start", LoadSceneMode.Single);
			}	
		}else{
			SceneManager.LoadScene(scenename, LoadSceneMode.Single);
		}
	}
}

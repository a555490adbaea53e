/*
 * Hides the retry button, shows it after 3 s, and on click goes back to the start scene by way of
 * the loading scene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class server_busy : MonoBehaviour
{
	private void Start()
	{
		this.tryagain_button.SetActive(false);
		base.StartCoroutine(this.show_button());
	}

	public IEnumerator show_button()
	{
		yield return new WaitForSeconds(3f);
		this.tryagain_button.SetActive(true);
	}

	public void ui_try_again()
	{
		loading.scenename = "start";
		SceneManager.LoadScene("loading", LoadSceneMode.Single);
	}

	public GameObject tryagain_button;
}

/*
 * Turns a UI click into a SendMessage call named fun on the root, passing values.
 */
using UnityEngine;

public class ui_button : MonoBehaviour
{
    //very important class, use to communicate with other game objects. (打通界面和内部逻辑
	public int values=0;
    public string fun = "";
	void OnClick()
	{
		transform.root.SendMessage(fun,values,SendMessageOptions.DontRequireReceiver);
	}
}

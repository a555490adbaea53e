// Stand-in for NGUI: the widgets the game uses keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;

    public float alpha
    {
        get => color.a;
        set => color.a = value;
    }

    public void MarkAsChanged()
    {
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName = "";
    public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIProgressBar : MonoBehaviour
{
    public float value = 1f;
}

// Typing into an input sets value, which its label shows.
public class UIInput : MonoBehaviour
{
    public UILabel label;
    [SerializeField] string current = "";

    public string value
    {
        get => current;
        set
        {
            current = value ?? "";
            if (label)
            {
                label.text = current;
            }
        }
    }
}

// Reposition lays the active children out in name order, one cell apart down the vertical axis.
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;

    void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform)
        {
            if (!hideInactive || t.gameObject.activeSelf)
            {
                list.Add(t);
            }
        }
        list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        for (int i = 0; i < list.Count; i++)
        {
            list[i].localPosition = new Vector3(0f, -i * cellHeight, 0f);
        }
    }
}

// NGUI's button that shows (or hides) its target when clicked, with no script of the game behind it.
public class UIButtonActivate : MonoBehaviour
{
    public GameObject target;
    public bool state = true;

    void OnClick()
    {
        target.SetActive(state);
    }
}

// Stand-in for NGUI 3 UIPopupList, headless: keeps its items and the chosen value.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();

    [SerializeField]
    private string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set { mSelectedItem = value; }
    }

    public void Clear()
    {
        items.Clear();
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}

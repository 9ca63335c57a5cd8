/*
 * Shows a title and a description by activating its content panel, and hides them by deactivating
 * it. Scripts reach it through the static Instance, which FindObjectOfType fills on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class BillboardDisplayer : MonoBehaviour
{
    public static BillboardDisplayer instance;

    public GameObject content;
    public Text titleUI;
    public Text descriptionUI;

    public static BillboardDisplayer Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<BillboardDisplayer>();

            return instance;
        }
    }

    public void Display(string title, string description)
    {
        content.SetActive(true);
        titleUI.text = title;
        descriptionUI.text = description;
    }

    public void Close()
    {
        content.SetActive(false);
    }
}

/*
 * Shows a text panel on demand and hides it three seconds after the last Display call; Instance
 * finds the scene's object by search the first time and caches it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InfoDisplayer : MonoBehaviour
{
    public static InfoDisplayer instance;

    public GameObject content;
    public Text descriptionUI;

    public static InfoDisplayer Instance {
        get {
            if (instance == null)
                instance = FindObjectOfType<InfoDisplayer>();

            return instance;
        }
    }

    // Use this for initialization
    void Start () {
		
	}

    public void Display (string description)
    {
        content.SetActive(true);
        descriptionUI.text = description;

        // Stopping by name before restarting resets the three-second timer, so a new message gets
        // its full duration even if the panel is already showing.
        StopCoroutine("CloseDelayed");
        StartCoroutine("CloseDelayed");
    }

    public void Close()
    {
        content.SetActive(false);
    }

    IEnumerator CloseDelayed()
    {
        yield return new WaitForSeconds(3f);

        content.SetActive(false);
    }

}

/*
 * Writes a time in seconds to timerText as two-digit minutes and seconds, both rounded down, so
 * 125.7 shows as 02:05. Instance finds the timer on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDownTimer : MonoBehaviour
{
    public static CountDownTimer instance;

    public Text timerText;

    public static CountDownTimer Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<CountDownTimer>();

            return instance;
        }
    }

    public void DisplayTimer(float seconds)
    {
        int minutes = Mathf.FloorToInt(seconds / 60f);
        timerText.text = minutes.ToString("00") + ":" + Mathf.FloorToInt(seconds - minutes * 60).ToString("00");
    }
}

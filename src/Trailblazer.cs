/*
 * A cone the player car knocks out during a game hides itself and adds one to the count. When the
 * count reaches totalTrailblazers, GameOver(true) is called.
 */
using UnityEngine;

public class Trailblazer : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (!other.GetComponent<PlayerManager>() || !LevelManager.Instance.gameStarted)
            return;

        gameObject.SetActive(false);
        LevelManager.Instance.totalTrailblazerDestroyed++;

        if (LevelManager.Instance.totalTrailblazerDestroyed >= LevelManager.Instance.totalTrailblazers)
            LevelManager.Instance.GameOver(true);
    }
}

/*
 * Each cop registers with LevelManager on Start. Each frame it counts one pursuit when the player
 * comes within pursuitDistance during a game, and it keeps that reach in inPursue so the next
 * frame can see it end.
 */
using UnityEngine;

public class CopCarSwitcher : MonoBehaviour
{
    public float pursuitDistance = 100f;
    internal bool inPursue;

    void Start()
    {
        LevelManager.Instance.copCars.Add(this);
    }

    void Update()
    {
        LevelManager levelManager = LevelManager.Instance;
        bool inReach = levelManager.gameStarted && Vector3.Distance(transform.position, levelManager.player.transform.position) <= pursuitDistance;

        if (inReach && !inPursue)
            levelManager.totalPursuits++;

        //Out of the cop's reach in Gateway - the player escaped
        if (inPursue && !inReach && levelManager.gameStarted && levelManager.gameMode == LevelManager.GameMode.Gateway)
            levelManager.GameOver(true);

        inPursue = inReach;
    }
}

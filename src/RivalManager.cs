/*
 * Adds the relative speed of each collision to the rival's damage.
 */
using UnityEngine;

public class RivalManager : MonoBehaviour
{
    public float damage;

    void OnCollisionEnter(Collision collision)
    {
        damage += collision.relativeVelocity.magnitude;
    }
}

/*
 * On Awake, gives the particle system a random seed from 1 to 999 and restarts its simulation from
 * time zero.
 */
using UnityEngine;

public class ParticleReSeed : MonoBehaviour
{
    private ParticleSystem system;

    // Use this for initialization
    void Awake()
    {
        system = GetComponent<ParticleSystem>();
        system.randomSeed = (uint)Random.Range(1, 1000);
        system.Simulate(0, true, true);
    }
}

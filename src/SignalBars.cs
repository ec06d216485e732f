/*
 * Every 10 seconds, starting at once, shows a random number of bars from one to all of them and
 * hides the rest.
 */
using UnityEngine;

public class SignalBars : MonoBehaviour
{
    public GameObject[] bars;

    public void Start()
    {
        InvokeRepeating("RandomizeSignal", 0, 10);
    }

    void RandomizeSignal()
    {
        // The int range excludes its upper bound, hence Length + 1.
        var level = Random.Range(1, bars.Length + 1);

        for (var i = 0; i < bars.Length; i++)
        {
            if (i < level)                          bars[i].SetActive(true);
            else bars[i].SetActive(false);
        }

    }

    private void Update()
    {
    }
}

/*
 * Once enabled, flashes the glitch object on for glitchDuration seconds after timeToFirstGlitch,
 * then again after random waits between minGlitchRepeat and maxGlitchRepeat. With the defaults: a
 * 1 s wait, a 0.15 s flash, then a flash every 1 to 2 s.
 */
using System.Collections;

using UnityEngine;

public class FalseDeath : MonoBehaviour
{
    public GameObject glitch;
    public float timeToFirstGlitch = 1;
    public float minGlitchRepeat = 1;
    public float maxGlitchRepeat = 2;
    public float glitchDuration = 0.15f;

    void OnEnable()
    {
        StartCoroutine(FirstGlitch());
    }

    IEnumerator FirstGlitch()
    {
        yield return new WaitForSeconds(timeToFirstGlitch);
        glitch.SetActive(true);
        yield return new WaitForSeconds(glitchDuration);
        glitch.SetActive(false);
        StartCoroutine(repeatingGlitch());
    }

    IEnumerator repeatingGlitch()
    {
        // The loop has no exit; it ends only when Unity stops the coroutine, as when the object is
        // deactivated.
        while (true)
        {
            yield return new WaitForSeconds(
                Random.Range(minGlitchRepeat, maxGlitchRepeat));

            glitch.SetActive(true);
            yield return new WaitForSeconds(glitchDuration);
            glitch.SetActive(false);
        }
    }
}

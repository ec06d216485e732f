/*
 * Drives a LayoutElement's preferred and flexible sizes from startValue to endValue over duration,
 * with x feeding the width fields and y the height fields, each gated by its own flag. Start
 * caches the LayoutElement and writes the start values, so Animate must run after Start. Reverse
 * swaps the two ends so a later Animate plays the opposite way.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class AnimatePreferedValues : MonoBehaviour
{
    public bool animatePreferredWidth = true;
    public bool animatePreferredHeight = true;
    public bool animateFlexibleWidth = true;
    public bool animateFlexibleHeight = true;

    public Vector2 startValue;
    public Vector2 endValue;
    public float duration;
    public GameObject target;
    public bool animateOnStart;

    private LayoutElement layout;
    private float timer = 0;
    private Vector2 value;
    
    void Start ()
    {
        layout = GetComponent<LayoutElement>();

        if (animatePreferredWidth)
        {
            layout.preferredWidth = startValue.x;
        }

        if (animatePreferredHeight)
        {
            layout.preferredHeight = startValue.y;
        }

        if (animateFlexibleWidth)
        {
            layout.flexibleWidth = startValue.x;
        }

        if (animateFlexibleHeight)
        {
            layout.flexibleHeight = startValue.y;
        }

        if (animateOnStart)
        {
            StartCoroutine(Animate());
        }
		
	}

    public void Reverse()
    {
        var tmpValue = startValue;
        startValue = endValue;
        endValue = tmpValue;
    }

    /// <summary>
    /// Public coroutine that callers must run through StartCoroutine; each call restarts the timer
    /// from zero.
    /// </summary>
    public IEnumerator Animate()
    {
        timer = 0;
        while (true)
        {
            yield return new WaitForSeconds(0.01f);

            // Mathf.Lerp clamps its fraction, so values stay between the two ends; e.g. start
            // (0,0), end (100,50), duration 0.5 and timer 0.25 give (50,25).
            value.x = Mathf.Lerp(startValue.x, endValue.x, timer / duration);
            value.y = Mathf.Lerp(startValue.y, endValue.y, timer / duration);


            if (animatePreferredWidth)
            {
                layout.preferredWidth = value.x;
            }

            if (animatePreferredHeight)
            {
                layout.preferredHeight = value.y;
            }

            if (animateFlexibleWidth)
            {
                layout.flexibleWidth = value.x;
            }

            if (animateFlexibleHeight)
            {
                layout.flexibleHeight = value.y;
            }


            // Checked after writing, so the last pass writes the clamped endValue before the loop
            // stops.
            if (timer / duration > 1)
            {
                yield break;
            }

            timer += Time.deltaTime;
        }
    }
}

/*
 * Shows a choice as selected by turning its text black and growing a caret rectangle from zero to
 * the text's width, and undoes this on deselect. Select sets up the caret and starts the Animate
 * coroutine, which reads the timer that Select resets.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimateChoiceButtonCaret : MonoBehaviour
{
    public TextMeshProUGUI text;
    public RectTransform caret;
    public float duration = 0.2f;
    public GameObject blinkCaret;

    public Color deselectedColor;

    private float timer = 0;
    private bool selected = false;

    /// <summary>
    /// Animate the carot and choice button's text.
    /// </summary>
    /// <param name="value">If is <c>true</c>, animations begin, 
    /// otherwise, animations end/do not occur</param>
    public void Select(bool value)
    {
        // Reset before the early return below, so a repeated Select(true) while Animate still runs
        // restarts the growth from zero width; once Animate has ended it has no effect.
        timer = 0;

        if (selected)
        {
            if (value)
            {
                return;
            }
        }

        selected = value;

        blinkCaret.SetActive(false);

        if (!value)
        {
            text.color = deselectedColor;
            caret.gameObject.SetActive(false);
            // Stops a growth still in progress so it can't keep widening the now hidden caret.
            StopAllCoroutines();
            return;
        }        
        
        text.color = Color.black;
        
        caret.gameObject.SetActive(true);
        caret.anchoredPosition = 
            new Vector2(text.rectTransform.sizeDelta.x, 0);

        caret.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);

        StartCoroutine(Animate());
    }


    private IEnumerator Animate()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.02f);

            // Example: duration 0.2, text width 300 and timer 0.1 give factor 0.5 and width 150;
            // the clamp holds the width at the text width once timer passes duration.
            float factor = Mathf.Clamp01(timer / duration);

            float width =  text.rectTransform.sizeDelta.x * factor;

            caret.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            if (timer >= duration)
            {
                yield break;
            }
            
            // Each step waits at least 0.02 s but adds only one frame's deltaTime to the timer.
            timer += Time.deltaTime;
        }
    }
}

/*
 * Fades a target's Image color, or its TextMeshProUGUI color when it has no Image, between
 * startColor and endColor each frame. With blink set the fade ping-pongs by flipping sign at each
 * end; without it the fade runs once and stops. Toggle pauses or resumes, and while paused a
 * blinking target is held at startColor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BlinkScript : MonoBehaviour
{
    public Color startColor;
    public Color endColor;
    public float period = 1f;
    public GameObject target;
    public bool hardFlash;
    

    public bool blink = true;
    public bool isAnimating = true;

    float timer;

    private float sign = 1;
    
    void Start ()
    {
        Image img = target.GetComponent<Image>();
        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (img != null)
        {
            img.color = startColor;
        }
        else
        {
            text.color = startColor;
        }
    }

    private void Update()
    {
        Image img = target.GetComponent<Image>();
        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (isAnimating)
        {
            Color color;

            if (hardFlash)
            {
                // Hard flash jumps between the ends: sign 1 gives fraction 1 (endColor) and sign
                // -1 gives 0 (startColor).
                color = Color.Lerp(startColor, endColor, (sign + 1) * 0.5f);
            }
            else
            {
                color = Color.Lerp(startColor, endColor, timer / period);
            }

            if (img != null)
            {
                img.color = color;
            }
            else
            {
                text.color = color;
            }

            // With period 1, timer counts up to just past 1, then sign turns to -1 and timer
            // counts down past 0, where sign turns back to 1.
            if (timer > period)
            {
                if (!blink)
                {
                    timer = 0;
                    isAnimating = false;
                    return;
                }
                sign = -1;
                timer = period;
            }

            if (timer < 0)
            {
                sign = 1;
                timer = 0;
            }

            timer += Time.deltaTime * sign;
            return;
        }

        if (blink)
        {
            
            if (img != null)
            {
                img.color = startColor;
            }
            else
            {
                text.color = startColor;
            }

        }

		
    }

	public void Toggle ()
	{
		isAnimating = !isAnimating;
	}
}

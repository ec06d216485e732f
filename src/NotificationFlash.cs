/*
 * Fades the target Image from its starting color to fully transparent over each period, then snaps
 * back, looping forever.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationFlash : MonoBehaviour
{
    public GameObject target;
    public float period = 1f;
    private Color startColor;
    private Color endColor;
    private float timer;
    private Image img;

    // Use this for initialization
    private void Start()
    {
        img = target.GetComponent<Image>();
        startColor = endColor = img.color;
        endColor.a = 0;
    }

    // Update is called once per frame
    private void Update()
    {
        var val = Color.Lerp(startColor, endColor, timer / period);
        img.color = val;
        timer += Time.deltaTime;
        // Wrapping restarts the fade, e.g. period 1 and timer 1.2 gives 0.2.
        timer %= period;
    }
}

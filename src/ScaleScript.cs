/*
 * Animates the target RectTransform's scale from startScale to endScale over duration seconds, in
 * steps every 0.01 s. The run starts on Start and resumes on re-enable if it was cut off midway.
 */
using UnityEngine;
using System.Collections;

public class ScaleScript : MonoBehaviour
{
    public Vector2 startScale;
    public Vector2 endScale;
    public float duration;
    public GameObject target;
    public bool animateOnStart;

    private RectTransform rectTransform;
    private float timer;
    private Vector3 scale = new Vector3(1, 1, 1);

    // Use this for initialization
    private void Start()
    {
        rectTransform = target.GetComponent<RectTransform>();
        rectTransform.localScale = startScale;
        timer = 0;

        if (animateOnStart)
            StartCoroutine(Scale());
    }

    private IEnumerator Scale()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.01f);

            scale.x = Mathf.Lerp(startScale.x, endScale.x, timer / duration);
            scale.y = Mathf.Lerp(startScale.y, endScale.y, timer / duration);
            rectTransform.localScale = scale;
            // Mathf.Lerp clamps t, so the last step sets endScale exactly before the loop ends.
            if (timer / duration > 1f) yield break;
            timer += Time.deltaTime;
        }
    }

    void OnEnable()
    {
        // Disabling the object stops the coroutine; this resumes it from the saved timer. On the
        // first enable, before Start, timer is 0, so it does not start twice.
        if (animateOnStart && timer > 0 && timer < duration)
            StartCoroutine(Scale());
    }
}

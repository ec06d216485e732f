/*
 * Turns a held mouse button or a new touch into an animator trigger. The screen point is moved
 * into the world through the debug object, that object's anchored position is tested against each
 * area, and the first match fires the trigger named after that area. A flag blocks further
 * triggers until a coroutine clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TouchTilt : MonoBehaviour
{
    public GameObject debug;
    public List<RectTransform> areas;
    public Animator animator;
    public bool isTilting;

    private void Update()
    {
        // True on every frame the button is held, so the flag limits repeats.
        if (Input.GetMouseButton(0))
        {
            Tilt(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 7.2f));
        }

        if (Input.touchCount > 0)
        {
            // Only the most recent touch is read, and only in its first frame.
            var touch = Input.GetTouch(Input.touchCount - 1);
            if (touch.phase == TouchPhase.Began)
            {
                var position = touch.position;
                Tilt(new Vector3(position.x, position.y, 7.2f));
            }
        }
    }

    private void Tilt(Vector3 position)
    {
        if (isTilting)
        {
            return;
        }
        
        debug.transform.position = Camera.main.ScreenToWorldPoint(position);
        var rectTransform = debug.GetComponent<RectTransform>();
        foreach (var item in areas)
        {
            if (IsInsideRect(rectTransform.anchoredPosition, item))
            {
                animator.SetTrigger(item.name);
                isTilting = true;
                break;
            }
        }
        // Scheduled even when no area matched.
        StartCoroutine(RemoveTilt());
    }

    private IEnumerator RemoveTilt()
    {
        yield return new WaitForSeconds(0.1f);
        isTilting = false;
    }

    private bool IsInsideRect(Vector3 position, RectTransform rectTransform)
    {
        var rect = rectTransform.rect;
        var x = rectTransform.anchoredPosition.x;
        var y = rectTransform.anchoredPosition.y;
        // Edges are excluded: with anchored x of 100 and a 50-wide centered rect, only 75 < x <
        // 125 counts.
        return position.x > x + rect.xMin && position.x < x + rect.xMax &&
               position.y > y + rect.yMin && position.y < y + rect.yMax;
    }
}

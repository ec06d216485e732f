using DG.Tweening;
using MyExtensions;
using UnityEngine;

/// <summary>
/// Moves a view between the centre of the screen and one screen off in the named direction. Where
/// setActive is true, a view that moves in is activated first, and a view that moves out is
/// deactivated once it is out.
/// </summary>
public class AnimateScreen : MonoBehaviour
{
    public float duration = 0.3f;

    public void AnimateUpFromCenter(bool setActive = false)
    {
        Animate(new Vector2(0, 0), new Vector2(0, Height()), false, setActive);
    }

    public void AnimateLeftFromRight(bool setActive = false)
    {
        Animate(new Vector2(Width(), 0), new Vector2(0, 0), setActive, false);
    }

    public void AnimateLeftFromCenter(bool setActive = false)
    {
        Animate(new Vector2(0, 0), new Vector2(-Width(), 0), false, setActive);
    }

    public void AnimateRightFromLeft(bool setActive = false)
    {
        Animate(new Vector2(-Width(), 0), new Vector2(0, 0), setActive, false);
    }

    public void AnimateRightFromCenter(bool setActive = false)
    {
        Animate(new Vector2(0, 0), new Vector2(Width(), 0), false, setActive);
    }

    public void Center(bool setActive = false)
    {
        Animate(GetComponent<RectTransform>().anchoredPosition, new Vector2(0, 0), setActive, false);
    }

    private float Width()
    {
        return GetComponent<RectTransform>().GetWidth();
    }

    private float Height()
    {
        return GetComponent<RectTransform>().GetHeight();
    }

    private void Animate(Vector2 from, Vector2 to, bool activateFirst, bool deactivateAfter)
    {
        if (activateFirst)
        {
            gameObject.SetActive(true);
        }

        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition = from;
        Tweener tween = rectTransform.DOAnchorPos(to, duration);
        if (deactivateAfter)
        {
            tween.OnComplete(() => gameObject.SetActive(false));
        }
    }
}

using UnityEngine;

/// <summary>
/// A screen that ViewController shows and moves between. It takes clicks only while it is the
/// current view, and none while it goes.
/// </summary>
public class View : MonoBehaviour
{
    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    public void Enter()
    {
        SetInteractable(true);
    }

    public void Exit()
    {
        SetInteractable(false);
    }

    private void SetInteractable(bool value)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.interactable = value;
        canvasGroup.blocksRaycasts = value;
    }
}

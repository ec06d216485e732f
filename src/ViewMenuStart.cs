using UnityEngine.UI;

/// <summary>
/// The start menu, whose continue button shows only when there is a story to continue.
/// </summary>
public class ViewMenuStart : View
{
    public Button continueButton;

    public void ShowContinue(bool value)
    {
        continueButton.gameObject.SetActive(value);
    }
}

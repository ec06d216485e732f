/*
 * Fills the shared dialog's three texts, gives each of its two buttons one handler that hides the
 * dialog and then calls that button's callback, and shows the dialog. The dialog, texts and
 * buttons must be set on the component before CreateDialog is called, and each call replaces the
 * callbacks of the call before it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Singleton dialog that asks the player to confirm or cancel. Either button hides the dialog and
/// calls its own callback.
/// </summary>
public class ModalController : MonoBehaviour
{
    public static ModalController instance;

    public GameObject dialog;
    public TextMeshProUGUI title;
    public TextMeshProUGUI message;
    public TextMeshProUGUI confirmLabel;
    public Button confirmButton;
    public Button cancelButton;

    void Awake()
    {
        // The first instance to wake becomes the singleton and is kept across scene loads; any
        // later one removes only its own component, not its GameObject.
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    public void CreateDialog(string title, string message, string confirmLabel, UnityAction onCancel, UnityAction onConfirm)
    {
        this.title.text = title;
        this.message.text = message;
        this.confirmLabel.text = confirmLabel;
        SetCallback(cancelButton, onCancel);
        SetCallback(confirmButton, onConfirm);
        dialog.SetActive(true);
    }

    private void SetCallback(Button button, UnityAction callback)
    {
        // Clearing first keeps the callbacks of an earlier dialog from firing along with the new
        // one.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            // Hiding before the callback lets a callback that opens another dialog leave that new
            // dialog shown.
            dialog.SetActive(false);
            callback();
        });
    }
}

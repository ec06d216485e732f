/*
 * Toggles the indicators on one contact entry: an unread marker, a separate write marker and a
 * typing animation. Select hides the unread marker and the typing animation but leaves the write
 * marker shown, and only ClearWriteNotification hides that one.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContactHelper: MonoBehaviour {

    public TextMeshProUGUI name;
    public Image notificationImage;
    public Image writeNotificationImage;
    public Image portrait;
    public GameObject writingAnimation;

    public void Select() {
        notificationImage.gameObject.SetActive(false);
        writingAnimation.SetActive(false);
    }

    public void Notify() {
        notificationImage.gameObject.SetActive(true);
    }

    public void ClearWriteNotification() {
        writeNotificationImage.gameObject.SetActive(false);
    }

    public void NotifyWrite() {
        writeNotificationImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Run through StartCoroutine. It shows the typing animation for the given number of scaled
    /// seconds and then hides it.
    /// </summary>
    public IEnumerator AnimateWriting(float duration) {
        writingAnimation.SetActive(true);
        yield return new WaitForSeconds(duration);
        writingAnimation.SetActive(false);
    }
}

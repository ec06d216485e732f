/*
 * Shows a message through the animator's show trigger and, alongside it, turns the shared music
 * down, holds for the action's duration, then turns it back up.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class FadeToBlack : MonoBehaviour
{
    public TextMeshProUGUI message;
    public Animator animator;

    public void Animate(FadeToBlackAction action)
    {
        message.text = action.text;
        animator.SetTrigger("show");
        StartCoroutine(AnimateSounds(action));
    }

    IEnumerator AnimateSounds(FadeToBlackAction action)
    {
        var instance = SoundController.instance;
        // Yielding a StartCoroutine call waits for that ChangeVolume to finish before the next
        // step runs.
        yield return StartCoroutine(instance.ChangeVolume(instance.music, 0.08f, 1.0f));
        yield return new WaitForSeconds(action.duration);
        yield return StartCoroutine(instance.ChangeVolume(instance.music, 1, 1.0f));
    }
}

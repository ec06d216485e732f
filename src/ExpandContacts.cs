/*
 * Expands or collapses the contact list through animator triggers, and allows that only when at
 * least three contacts exist. Presses are ignored for 0.4 seconds after each toggle, while the
 * shared raycaster is off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpandContacts : MonoBehaviour
{
    public static ExpandContacts instance;

    public Animator animator;
    public Button button;
    public ScrollRect scrollRect;
    private bool isVisible = false;
    private bool justPressed = false;

    void Awake()
    {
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

    void Update()
    {
        // Checked each frame, so the button turns on as the third contact arrives and off if the
        // list drops below three.
        if (button.IsInteractable() && Contacts.instance.contacts.Count < 3)
        {
            button.interactable = false;
        }
        else if (!button.IsInteractable() && Contacts.instance.contacts.Count >= 3)
        {
            button.interactable = true;
        }
    }

    public void Contract()
    {
        if (isVisible)
            Toggle();
    }

    public void Toggle()
    {
        // A press during the delay is dropped.
        if (justPressed) return;

        justPressed = true;
        if (isVisible)
        {
            // Collapsing resets the scroll to normalized (1, 1) and disables scrolling before the
            // contract animation.
            scrollRect.normalizedPosition = new Vector2(1, 1);
            scrollRect.enabled = false;
            animator.SetTrigger("contract_contacts");
        }
        else
        {
            scrollRect.enabled = true;
            animator.SetTrigger("expand_contacts");
        }
        isVisible = !isVisible;

        StartCoroutine(DelayJustPressed());
    }

    IEnumerator DelayJustPressed()
    {
        GameController.instance.raycaster.enabled = false;
        yield return new WaitForSeconds(0.4f);
        GameController.instance.raycaster.enabled = true;
        justPressed = false;
    }
}

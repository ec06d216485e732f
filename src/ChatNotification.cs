/*
 * Shows a timed pop-up with a portrait and a line of text from a single persistent instance, one
 * pop-up at a time. Both public calls start a coroutine that waits while another pop-up is
 * playing, fills the portrait and message, fires the animator's show trigger, waits two seconds,
 * fires hide and frees the slot half a second later. New-contact pop-ups read the contact's entry
 * from the story variables to pick the portrait and the wording.
 */
using System.Collections;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatNotification : MonoBehaviour
{
    public static ChatNotification instance;

    public Animator animator;

    public TextMeshProUGUI message;
    public Image portrait;

    /// <summary>
    /// Set with no yield between it and the wait loop, so when several waiting coroutines resume in
    /// the same frame the first claims the slot and the rest keep waiting; cleared only after the
    /// hide delay, so each pop-up takes 2.5 seconds.
    /// </summary>
    bool animating = false;

    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            // Destroys only this component, not its GameObject, so a second copy stops acting
            // while the first stays the static instance.
            Destroy(this);
        }
    }

    public void ShowGeneralNotification(string image, string text)
    {
        StartCoroutine(AnimateGeneralNotification(image, text));
    }

    public void ShowNewContact(string name)
    {
        if(name == "izzy")
        {
            return;
        }

        StartCoroutine(AnimateNewContact(name));
    }

    IEnumerator AnimateNewContact(string name)
    {
        while (animating)
        {
            yield return null;
        }

        Hashtable variables = StoryController.instance.GetCurrentVariables();
        Hashtable contactInfo = variables.GetHashtable("$contact_" + name);

        if (contactInfo == null)
        {
            // Thrown inside the coroutine, this ends it before animating is set, so later pop-ups
            // are not blocked.
            throw new UnityException("Contact " + name + " doesn't exist!");
        }

        ResourceController rc = ResourceController.instance;

        bool identified = contactInfo.GetBool("identified");
        bool existing = contactInfo.GetBool("existing");

        Sprite sprite = identified == false ? rc.LoadSprite("ProfilePictures/portrait_none") : rc.LoadMultipleSprite(contactInfo.GetString("portrait"), "portrait");
        portrait.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        Color nameColor = Utility.UIntToColor(contactInfo.GetUInt("bubble_name_color"));

        // A group name wins over existing, and existing wins over identified.
        if (name.Contains("group"))
        {
            message.text = "You were invited to a group chat.";
        }
        else if (existing == true)
        {
            message.text = contactInfo.GetString("name") + " sent you a message.";
        }
        else if (identified == true)
        {
            message.text = contactInfo.GetString("name") + " was added to your contacts.";
        }
        else
        {
            message.text = "Message recieved from unknown contact.";
        }

        animating = true;
        animator.SetTrigger("show");
        yield return new WaitForSeconds(2f);
        animator.SetTrigger("hide");
        yield return new WaitForSeconds(0.5f);
        animating = false;
    }

    IEnumerator AnimateGeneralNotification(string image, string text)
    {
        while (animating)
        {
            yield return null;
        }

        ResourceController rc = ResourceController.instance;

        Sprite sprite = rc.LoadSprite(image);
        portrait.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        message.text = text;

        animating = true;
        animator.SetTrigger("show");
        yield return new WaitForSeconds(2f);
        animator.SetTrigger("hide");
        yield return new WaitForSeconds(0.5f);
        animating = false;
    }
}

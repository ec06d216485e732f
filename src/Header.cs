/*
 * Fills the chat header for one contact from that contact's story variables: name, portrait,
 * background, overlay, colors and bio. Group chats show the group name in place of the name and
 * hide the bio button; the log chat also hides the portrait; unidentified contacts get placeholder
 * images and the label Unknown. ToggleBio expands or collapses the bio for the contact last passed
 * to UpdateHeader, with the same 0.4-second press lock as the contact list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OrbCreationExtensions;

public class Header : MonoBehaviour
{
    public static Header instance;

    public Image gradient;
    public Image headerGradient;
    public Image portraitIcon;
    public Image portraitBar;
    public GameObject portraitGameObject;
    public Image background;
    public Image overlay;
    public Image divider;

    public TextMeshProUGUI name;
    public TextMeshProUGUI groupName;

    public Button bioButton;
    public Animator animator;
    public TextMeshProUGUI bioText;

    Hashtable contactInfo;
    string contactName;
    bool isBioVisible = false;
    bool justPressed = false;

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

    public void UpdateHeader(string name)
    {
        // Stored for ToggleBio, so UpdateHeader must run before the first ToggleBio; the name is
        // stored even when the lookup below fails.
        contactName = name;
        Hashtable variables = StoryController.instance.GetCurrentVariables();
        contactInfo = variables.GetHashtable("$contact_" + name);

        if (contactInfo == null) 
        {
            Debug.LogWarning("The header contact " + name + " doesn't exist in variables.");
            return;
        }

        bool identified = contactInfo.GetBool("identified");

        // The Unknown label carries TextMeshPro size and vertical-offset tags; the layout branches
        // below depend only on the name.
        this.name.text = identified == false ? "<size=140><voffset=-142px>Unknown" : contactInfo.GetString("name");
        this.name.gameObject.SetActive(true);
        groupName.gameObject.SetActive(false);

        if (name.Contains("group"))
        {
            bioButton.gameObject.SetActive(false);
            groupName.gameObject.SetActive(true);
            groupName.text = contactInfo.GetString("name");
            // Breaks the group name after each plus sign, so "A+B" becomes two lines.
            groupName.text = groupName.text.Replace("+", "+\n");
            portraitGameObject.SetActive(true);
            this.name.gameObject.SetActive(false);
        }
        else if (name == "log")
        {
            portraitGameObject.SetActive(false);
            bioButton.gameObject.SetActive(false);
            groupName.gameObject.SetActive(true);
            groupName.text = contactInfo.GetString("name");
            groupName.text = groupName.text.Replace(" ", "\n");
            this.name.gameObject.SetActive(false);
        }
        else
        {
            portraitGameObject.SetActive(true);
            bioButton.gameObject.SetActive(true);
        }

        ResourceController rc = ResourceController.instance;

        Sprite sprite = identified == false ? rc.LoadSprite("ProfilePictures/portrait_none") : rc.LoadMultipleSprite(contactInfo.GetString("portrait"), "portrait");
        portraitIcon.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        sprite = identified == false ? rc.LoadSprite("ProfilePictures/background_none") : rc.LoadMultipleSprite(contactInfo.GetString("background"), "background");
        background.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        // The overlay is loaded from the variables whether or not the contact is identified.
        sprite = rc.LoadSprite(contactInfo.GetString("overlay"));
        overlay.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        Color color = Utility.UIntToColor(contactInfo.GetUInt("gradient_color"));
        Color bioColor = Utility.UIntToColor(contactInfo.GetUInt("header_name_color"));

        // The gradients keep the alpha of the stored color; the divider and portrait bar get the
        // same color fully opaque.
        gradient.color = color;
        headerGradient.color = color;
        color.a = 1;
        divider.color = color;
        portraitBar.color = color;

        bioText.color = bioColor;
        // Recolored only when shown, which leaves out the group and log layouts;
        // GetComponentInParent checks the button's own GameObject first.
        if (bioButton.IsActive())
        {
            bioButton.GetComponentInParent<Image>().color = bioColor;
        }
        this.name.color = bioColor;
        groupName.color = bioColor;
    }

    public void ToggleBio()
    {
        if (justPressed) return;

        // Group and log chats have no bio, which matches their hidden button.
        if (contactName == "log") return;
        if (contactName.Contains("group")) return;

        justPressed = true;
        if (isBioVisible)
            animator.SetTrigger("contract");
        else
            animator.SetTrigger("expand");
        isBioVisible = !isBioVisible;

        // The bio text is refreshed on both expand and collapse.
        bioText.text = contactInfo.GetString("bio", bioText.text);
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

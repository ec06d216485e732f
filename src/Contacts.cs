/*
 * Keeps the on-screen contact list as a name-to-row table plus a list whose order is the display
 * order, with index 0 the selected contact. Rows are built from the story variables, and clicking
 * one switches the chat. Notify brings an incoming contact to the slot just under the top, and
 * Select moves a contact to the top. Every reorder goes through SortToPosition, which rebuilds the
 * container's children in list order and can animate a copy of the portrait flying to the header.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MyExtensions;
using OrbCreationExtensions;

public class Contacts : MonoBehaviour
{
    public static Contacts instance;

    public CanvasGroup contactGroup;
    public GameObject container;
    public GameObject contactPrefab;
    public GameObject placeholderPrefab;
    public GameObject flyingPrefab;

    public float animationDuration = 0.2f;

    /// <summary>
    /// Maps contact name to its row GameObject; the Hashtable indexer gives null for an unknown
    /// name, which HasContact relies on.
    /// </summary>
    public Hashtable name2contact = new Hashtable();
    /// <summary>
    /// Kept in step with name2contact, except for a temporary placeholder during an animated move.
    /// </summary>
    public List<GameObject> contacts = new List<GameObject>();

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

    public bool HasContact(string name)
    {
        return (name2contact[name] != null);
    }

    public void AddContact(string name)
    {
        if (HasContact(name)) return;

        GameObject newContact = Instantiate(contactPrefab);
        newContact.transform.SetParent(container.transform, false);
        // GetTopContactName recovers the contact name from this "contact_" prefix.
        newContact.name = "contact_" + name;
        name2contact.Add(name, newContact);
        contacts.Add(newContact);

        ContactHelper helper = newContact.GetComponent<ContactHelper>();
        UpdateContact(helper, name);

        // The lambda captures this row's name, so each button opens its own chat.
        newContact.GetComponent<Button>().onClick.AddListener(
            () => 
                { 
                    Chat.instance.ChangeContact(name, true); 
                });
    }

    public void UpdateContact(string name)
    {
        // The name must already have been added; an unknown one gives a null row, and GetComponent
        // then throws.
        GameObject go = (GameObject)name2contact[name];
        ContactHelper helper = go.GetComponent<ContactHelper>();
        UpdateContact(helper, name);
    }

    void UpdateContact(ContactHelper contactHelper, string name)
    {
        Hashtable variables = StoryController.instance.GetCurrentVariables();
        Hashtable contactInfo = variables.GetHashtable("$contact_" + name);

        if (contactInfo == null) 
        {
            Debug.LogWarning("The contact " + name + " doesn't exist in variables.");
            return;
        }

        bool identified = contactInfo.GetBool("identified");
        if (identified && !name.Contains("group")) 
        {
            // Runs on each update of an identified non-group contact, not only the first.
            CameraRollController.instance.AddImage(contactInfo.GetString("portrait"));
        }

        ResourceController rc = ResourceController.instance;

        Sprite sprite = identified == false ? rc.LoadSprite("ProfilePictures/portrait_none") : rc.LoadMultipleSprite(contactInfo.GetString("portrait"), "portrait");
        contactHelper.portrait.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

        contactHelper.name.text = identified == false ? "Unknown" : contactInfo.GetString("name");
    }

    public void Notify(string name, bool notifyWrite=false)
    {
        if (string.IsNullOrEmpty(name)) return;

        Debug.Log("Notify Contact");
        Debug.Log(name);
        // A new contact is appended at the end and then moved up below.
        if (!name2contact.ContainsKey(name))
        {
            AddContact(name);
        }
        GameObject newContact = (GameObject)name2contact[name];
        if (newContact == null) return;

        // Example: with [A, B, C] and C notified, C moves to index 1, giving [A, C, B]; the top
        // contact itself stays in place.
        if (contacts[0] != newContact && contacts.Count > 1) 
        {
            SortToPosition(newContact, 1);
        }

        ContactHelper contactHelper = newContact.GetComponent<ContactHelper>();
        if (notifyWrite)
        {
            contactHelper.NotifyWrite();
        }
        else
        {
            contactHelper.Notify();
        }
    }

    public void Select(string name, bool animate = false)
    {
        GameObject newContact = (GameObject)name2contact[name];
        if (newContact == null) 
        {
            // With no such row, only the current order is re-applied.
            SortToPosition(null, 0);
            return;
        }
        ExpandContacts.instance.Contract();
        ContactHelper contactHelper = newContact.GetComponent<ContactHelper>();
        contactHelper.Select();
        SortToPosition(contactHelper.gameObject, 0, animate);
    }

    public void ClearWriteNotifications()
    {
        foreach(GameObject contact in contacts)
        {
            ContactHelper helper = contact.GetComponent<ContactHelper>();
            helper.ClearWriteNotification();
        }
    }
 
    public void RemoveAllContacts()
    {
        foreach (string key in name2contact.Keys)
        {
            GameObject go = (GameObject)name2contact[key];
            Destroy(go);
        }
        name2contact = new Hashtable();
        contacts.Clear();
    }

    private void SortToPosition(GameObject contactGo, int position, bool animate=false)
    {
        GameObject placeHolder = null;
        int index = 0;

        if (contactGo != null)
        {
            if (animate)
            {
                placeHolder = Instantiate(placeholderPrefab);
                placeHolder.transform.SetParent(container.transform, false);

                // The old index is kept so the placeholder can fill that slot and the flying copy
                // can start from it.
                index = contacts.IndexOf(contactGo);

                contactGroup.interactable = false;
            }

            // Example: moving C in [A, B, C] to 0 with animate gives index 2; removing gives [A,
            // B], the placeholder at 2 gives [A, B, P], and C at 0 gives [C, A, B, P].
            contacts.Remove(contactGo);

            if (animate)
            {
                contacts.Insert(index, placeHolder);
            }

            contacts.Insert(position, contactGo);
        }

        // Detaching every row and reattaching it in list order makes the container's sibling
        // order, and so the layout, match the list, since reparenting puts a child last.
        foreach(GameObject contact in contacts)
        {
            contact.transform.SetParent(null);
            contact.SetActive(true);
        }
        foreach(GameObject contact in contacts)
        {
            contact.transform.SetParent(container.transform, false);
            contact.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        }

        if (contactGo != null)
        {   
            if (animate)
            {
                LayoutElement layoutElement = contactGo.GetComponent<LayoutElement>();
                float height = layoutElement.preferredHeight;
                GameObject flyingContact = Instantiate(flyingPrefab);
                flyingContact.transform.SetParent(container.transform, false);
                flyingContact.GetComponent<LayoutElement>().ignoreLayout = true;

                ContactHelper helper = flyingContact.GetComponent<ContactHelper>();
                helper.portrait.sprite = contactGo.GetComponent<ContactHelper>().portrait.sprite;

                // Scale that makes the row portrait as wide as the header icon, e.g. 100 / 50 = 2.
                float scale = Header.instance.portraitIcon.rectTransform.GetWidth() / helper.portrait.rectTransform.GetWidth();
                helper.portrait.rectTransform.DOScale(new Vector3(scale, scale, 1), animationDuration).Play();

                // Starts at the old row and assumes each row is height tall, e.g. height 80 and
                // index 2 give y = -175.
                flyingContact.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, -height * index - 15, 5);
                flyingContact.GetComponent<RectTransform>().DOAnchorPos(
                    new Vector2(14, -52), animationDuration, true);

                Header.instance.portraitIcon.gameObject.SetActive(false);

                // The moved row grows from zero height at the top while the placeholder shrinks at
                // the old slot, so the rows between slide smoothly.
                contactGo.transform.localScale = new Vector3(1, 0, 1);
                contactGo.transform.DOScaleY(1, animationDuration).Play();
                layoutElement.preferredHeight = 0;
                layoutElement.DOPreferredSize(new Vector2(0f, height), animationDuration, false).Play();

                placeHolder.transform.localScale = new Vector3(1, 1, 1);
                placeHolder.transform.DOScaleY(0, animationDuration).Play();
                GameController.instance.raycaster.enabled = false;
                layoutElement = placeHolder.GetComponent<LayoutElement>();
                // Cleanup waits for the placeholder tween: only then is the header icon shown
                // again, the placeholder dropped from the list and destroyed, and input
                // re-enabled. Until then the list holds the placeholder.
                layoutElement.DOPreferredSize(new Vector2(0f, 0f), animationDuration, false).Play().
                    OnComplete( 
                        () => { 
                            Header.instance.portraitIcon.gameObject.SetActive(true);
                            contacts.Remove(placeHolder);
                            Destroy(placeHolder);
                            if (flyingContact != null) {
                                Destroy(flyingContact);
                            }
                            contactGroup.interactable = true;
                            GameController.instance.raycaster.enabled = true;                      
                        } );
            }
        }
    }

    public void AnimateWriting(string contact, float duration)
    {
        GameObject newContact = (GameObject)name2contact[contact];
        // No writing animation plays for the contact already at the top, unless the log chat is
        // open.
        if (newContact == null || (contacts.Count > 0 && newContact == contacts[0] && Chat.instance.activeContact != "log")) 
        {
            return;
        }

        StartCoroutine(newContact.GetComponent<ContactHelper>().AnimateWriting(duration));
    }

    public string GetTopContactName()
    {
        // An empty list throws from the indexer before the null check.
        GameObject topContact = contacts[0];
        if (topContact == null)
        {
            throw new System.Exception("no top contact");
        }
        string[] toks = topContact.name.Split('_');
        // A name with its own underscore, such as "contact_a_b", splits into three parts and
        // throws.
        if (toks.Length != 2)
        {
            throw new System.Exception("name is wrong for top contact");
        }
        return toks[1];
    }
}

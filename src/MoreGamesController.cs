/*
 * Builds a list of clickable buttons from the JSON response that Pops.instance.LoadNewsFeed hands
 * back. LoadAndRender stores that response and starts a coroutine that downloads each entry's
 * image in turn, caching one sprite per entry title. Only after every download does it call
 * Render. Render destroys the previous buttons, then instantiates the prefab for each entry whose
 * platform mentions android, setting its title, sprite and link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MoreGamesController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance removes its own component instead.
    /// </summary>
    public static MoreGamesController instance;
    public GameObject entries;
    public GameObject entryPrefab;

    private JSONObject feedData;
    private List<GameObject> children = new List<GameObject>();
    /// <summary>
    /// Sprites are keyed by entry title, so entries that share a title all show the last sprite
    /// downloaded for that title.
    /// </summary>
    private Hashtable entrySprites = new Hashtable();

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

    public void LoadAndRender()
    {
        Pops.instance.LoadNewsFeed((JSONObject response) =>
        {
            feedData = response;
            StartCoroutine(LoadSpritesAndRender());
        });
    }

    IEnumerator LoadSpritesAndRender()
    {
        foreach (JSONObject entry in feedData.GetField("entries").list)
        {
            WWW www = new WWW(entry.GetField("imageurl").str);
            // Images download one after another; each yield waits for the current request to
            // finish before the next one starts.
            yield return www;
            // The sprite covers the whole downloaded texture and has a centred pivot.
            entrySprites[entry.GetField("title").str] = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            www.Dispose();
        }
        Render();
    }

    void Render()
    {
        foreach (GameObject child in children)
        {
            child.GetComponent<Button>().onClick.RemoveAllListeners();
            Destroy(child);
        }
        children.Clear();

        foreach (JSONObject entry in feedData.GetField("entries").list)
        {
            bool addNew = false;
            string platform = entry.GetField("platform").str;
            // The test ignores case and matches substrings, so "Android, iOS" is shown and "iOS"
            // alone is skipped.
            if (platform.ToLower().Contains("android")) addNew = true;
            if (!addNew) continue;

            GameObject child = Instantiate(entryPrefab);
            child.transform.SetParent(entries.transform, false);
            child.GetComponentInChildren<TextMeshProUGUI>().text = entry.GetField("title").str;
            child.GetComponent<Button>().onClick.AddListener(CreateClick(entry));
            // A title missing from the cache makes the Hashtable lookup return null, which leaves
            // the image without a sprite.
            child.GetComponentInChildren<Image>().sprite = (Sprite)entrySprites[entry.GetField("title").str];
            children.Add(child);
        }
    }

    UnityAction CreateClick(JSONObject entry)
    {
        // Each button gets its own closure over its own entry, so clicking it opens that entry's
        // url.
        return delegate
        {
            Application.OpenURL(entry.GetField("url").str);
        };
    }
}

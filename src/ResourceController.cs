/*
 * Loads story files, sprites and sounds from fixed Resources folders through one persistent
 * instance. LoadStories parses every text asset in the stories folder and keeps the results in a
 * list. GetStories returns that list whole or filtered by name. The list is created in Start, so
 * LoadStories must run after Start. The sprite loaders fall back to a placeholder image when a
 * name is not found.
 */
using System.Collections;
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;

public class ResourceController : MonoBehaviour
{
    public const string PATH_BASIC_SPRITES = "Images/";
    public const string PATH_STORIES = "Stories/";
    public const string PATH_BASIC_SOUNDS = "Sounds/";

    public static ResourceController instance;

    List<Story> stories;

    void Awake()
    {
        if(instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    void Start()
    {
        stories = new List<Story>();
    }
    
    public void LoadStories()
    {
        // Once any story has been loaded, later calls return at once, so the folder is parsed only
        // one time.
        if (stories.Count > 0) return;

        LoadingScreenController.instance.Show("Loading main story ...");
        TextAsset[] storyAssets = Resources.LoadAll<TextAsset>(PATH_STORIES);
        foreach(TextAsset storyAsset in storyAssets)
        {
            // Only the tw-storydata element is passed to the XML importer.
            string minimizedStory = MinimizeStory(storyAsset.text);

            Hashtable hashStory = SimpleXmlImporter.Import(minimizedStory, false);
            Hashtable storyData = hashStory.GetHashtable("tw-storydata");

            Story story = new Story();
            story.ParseTwine(storyData);
            stories.Add(story);
        }
    }

    /// <summary>
    /// Cuts from the opening tag through the end of the closing tag, so both tags are expected in
    /// the text. For "ab&lt;tw-storydata x&gt;&lt;/tw-storydata&gt;z", idxStart is 2 and idxEnd is
    /// 33, which drops "ab" and "z".
    /// </summary>
    private string MinimizeStory(string html)
    {
        int idxStart = html.IndexOf("<tw-storydata");
        int idxEnd = html.IndexOf("</tw-storydata>") + "</tw-storydata>".Length;
        return html.Substring(idxStart, idxEnd - idxStart);
    }

    public Sprite LoadSprite(string name)
    {
        Sprite sprite = Resources.Load<Sprite>(PATH_BASIC_SPRITES + name);
        if(sprite == null)
        {
            sprite = Resources.Load<Sprite>(PATH_BASIC_SPRITES + "placeholder");
        }
        return sprite;
    }

    /// <summary>
    /// You need to use the format Grid assets to edit the pattern.
    /// </summary>
    public Sprite LoadMultipleSprite(string name, string pattern)
    {
        Sprite[] sprites = Resources.LoadAll<Sprite>(PATH_BASIC_SPRITES + name);
        if(sprites == null)
        {
            sprites = Resources.LoadAll<Sprite>(PATH_BASIC_SPRITES + "placeholder");
        }

        foreach(Sprite sprite in sprites)
        {
            // Returns the first sub-sprite whose name contains the pattern as a substring, in the
            // order LoadAll returns them.
            if (sprite.name.Contains(pattern)) return sprite;
        }

        return LoadSprite("placeholder");
    }

    public bool HasSprite(string name)
    {
        // Existence is checked by doing a full load.
        Sprite sprite = Resources.Load<Sprite>(PATH_BASIC_SPRITES + name);
        if (sprite == null) return false;
        return true;
    }

    public AudioClip LoadSound(string name)
    {
        return Resources.Load<AudioClip>(PATH_BASIC_SOUNDS + name);
    }

    public List<Story> GetStories()
    {
        return stories;
    }

    public List<Story> GetStories(List<string> filter)
    {
        // A null filter returns the held list itself, not a new list.
        if (filter == null) return stories;

        List<Story> filteredStories = new List<Story>();
        foreach(Story story in stories)
        {
            foreach(string s in filter)
            {
                if(story.Name.Equals(s))
                {
                    filteredStories.Add(story);
                    // Names must match exactly, case included, and the break adds each story at
                    // most once even if the filter repeats a name.
                    break;
                }
            }
        }
        return filteredStories;
    }
}

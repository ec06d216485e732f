/*
 * Holds a parsed Twine story. ParseTwine reads the name and start node, then turns each entry of
 * "tw-passagedata" into a Passage and keeps them in document order. A passage named storydata, in
 * any letter case, is also fed to the StoryData parser and still stays in the passage list.
 * Lookups and the victory and gameover counts scan that list one passage at a time and re-parse
 * the links on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;

[System.Serializable]
public class Story {
    private string name = string.Empty;
    private int startNode;

    private List<Passage> passages = new List<Passage>();
    public StoryData data = new StoryData();
    /// <summary>
    /// Not initialised here, so it stays null until something assigns it.
    /// </summary>
    public Dictionary<string, byte[]> embeddedTextureBytes;

    public Story() {
    }

    public void ParseTwine(Hashtable storyObject) {
        name = storyObject.GetString("name");
        startNode = Convert.ToInt32(storyObject.GetString("startnode"));

        var passageDataObject = storyObject.GetArrayList("tw-passagedata");
        // The typed foreach casts each element, so an entry that is not a Hashtable throws
        // InvalidCastException.
        foreach(Hashtable passageObj in passageDataObject) {
            var newPassage = new Passage();
            newPassage.ParseTwine(passageObj);

            if(newPassage.Name.ToLower() == "storydata") {
                data.ParsePassageData(newPassage.Text);
            }

            // Calling ParseTwine twice appends to the same list instead of replacing it.
            passages.Add(newPassage);
        }
    }

    public string Name {
        get {
            return name;
        }
    }
    public int StartNode {
        get {
            return startNode;
        }
    }

    public List<Passage> Passages {
        get {
            return passages;
        }
    }

    /// <summary>
    /// Returns the first passage whose name matches exactly and case-sensitively, or null if none
    /// does.
    /// </summary>
    public Passage GetPassageByName(string name) {
        foreach(Passage p in Passages) {
            if(name == p.Name)
                return p;
        }

        return null;
    }

    /// <summary>
    /// Counts links, not passages, so a passage with two links to victory adds 2. Each link is
    /// compared by its target name after any requirement has been stripped.
    /// </summary>
    public int GetTotalNrOfVictories() {
        var count = 0;
        foreach(Passage passage in Passages) {
            var links = FormatParser.ParsePassageLinks(passage.Text);
            foreach(PassageLink link in links.links) {
                if(link.Name == "victory")
                    count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts gameover links in the same way as the victory count.
    /// </summary>
    public int GetTotalNrOfGameOvers() {
        var count = 0;
        foreach(Passage passage in Passages) {
            var links = FormatParser.ParsePassageLinks(passage.Text);
            foreach(PassageLink link in links.links) {
                if(link.Name == "gameover")
                    count++;
            }
        }

        return count;
    }
}

/*
 * Holds one Twine passage's id, name, tags and text. The values are set either through the
 * constructor or by ParseTwine from a parsed hashtable, and are exposed only through read-only
 * properties.
 */
using System;
using System.Collections;
using OrbCreationExtensions;
using UnityEngine;

[System.Serializable]
public class Passage {
    private int pid;
    private string name;
    private string tags;
    private string text;

    public Passage() {

    }

    public Passage(int pid, string name, string tags, string text) {
        this.pid = pid;
        this.name = name;
        this.tags = tags;
        this.text = text;
    }

    public void ParseTwine(Hashtable passageObj) {
        // Convert.ToInt32 throws FormatException on non-numeric text and turns a null string into
        // 0.
        pid = Convert.ToInt32(passageObj.GetString("pid"));
        name = passageObj.GetString("name");
        tags = passageObj.GetString("tags");
        // The passage body is read from the "tw-passagedata" key.
        text = passageObj.GetString("tw-passagedata");
    }

    public int PID {
        get {
            return pid;
        }
    }
    public string Name {
        get {
            return name;
        }
    }
    public string Tags {
        get {
            return tags;
        }
    }

    public string Text {
        get {
            return text;
        }
    }
}

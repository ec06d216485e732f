/*
 * Chat message entry built from a bracketed tag: ParseTag fills sender, recipient, time and voice
 * flag, and Contact returns the party other than "you".
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using DarkTonic.MasterAudio;

[System.Serializable]
public class Bubble : Entry {
  public bool voice;
  public string message = string.Empty;
  public string time = "--:-- am";
  
  public Bubble(string tag) {
    ParseTag(tag);
  }

  public void ParseTag(string tag) {
    string[] args = tag.Replace(@"\[|\]", string.Empty).Replace("]", string.Empty).Split(new char[] { ' ' });
    
    string[] names = args[1].ToLower().Split(new char[] { '_' });
    // A single name such as "alex" means the message is to "you", while "alex_sam" gives sender
    // alex and recipient sam.
    to = (names.Length > 1) ? names[1] : "you";
    sender = names[0];
    
    // Puts a space before the last two characters, so "9:30am" becomes "9:30 am".
    time = args[2].Insert(args[2].Length - 2, " ");

    if (args.Length > 3 && args[3] == "voice") {
      voice = true;
    }
  }

  public string Contact() {
    if (sender == "you") return to;
    else if (to == "you") return sender;
    else return to;
  }

  public override string ToString() {
    string printLog = "# Bubble #";
    printLog += "\n" + message;
    printLog += "\n" + time;

    return printLog;
  }
}

/*
 * Fade-to-black action whose tag supplies a quoted text and a duration, both filled by ParseTag.
 */
using System;
using System.Globalization;
using UnityEngine;

[System.Serializable]
public class FadeToBlackAction : ActionEntry {
  public string text;
  
  public FadeToBlackAction(ActionType type, string tag) : base(type, tag) {
    
  }

  public override void ParseTag(string tag) {
    text = FormatParser.ParseQuotedString(tag);
    // The second space-separated token is read with invariant culture, so "1.5" gives 1.5 in any
    // locale, and a non-numeric token throws FormatException.
    duration = Convert.ToSingle(tag.Split(new char[] { ' ' })[1], CultureInfo.InvariantCulture);
  }

  public override string ToString() {
    string printLog = "# Fade to Black Action #";
    printLog += "\ntype: " + type;
    printLog += "\ntext: " + text;

    return printLog;
  }
}

/*
 * Time action that reads a contact name and a time string from its bracketed tag.
 */
using UnityEngine;
using System.Text.RegularExpressions;

[System.Serializable]
public class TimeAction : ActionEntry {
  public string time = string.Empty;
  public string contact = string.Empty;
  
  public TimeAction(ActionType type, string tag) : base(type, tag) {
    
  }

  public override void ParseTag(string tag) {
    // Unlike Bubble, the regex strips both brackets, and the time is kept unchanged, so "[time Sam
    // 9:30am]" gives contact "Sam" and time "9:30am".
    string[] args = Regex.Replace(tag, @"\[|\]", string.Empty).Split(new char[] { ' ' });
    
    contact = args[1];
    time = args[2];
  }

  public override string ToString() {
    string printLog = "# Time Action #";
    printLog += "\ntype: " + type;
    printLog += "\ntime: " + time;
    printLog += "\ncontact: " + contact;

    return printLog;
  }
}

/*
 * Checkpoint action that holds nothing beyond ActionEntry and prints only its header.
 */
using UnityEngine;

[System.Serializable]
public class Checkpoint : ActionEntry {
  public Checkpoint(ActionType type, string tag) : base(type, tag) {
    
  }

  public override string ToString() {
    string printLog = "# Checkpoint #";
    return printLog;
  }
}

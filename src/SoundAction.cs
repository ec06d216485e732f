/*
 * Sound action whose tag is turned into a SoundEffect by FormatParser; ToString prints that
 * effect's type and sound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[System.Serializable]
public class SoundAction : ActionEntry {
  public SoundEffect soundEffect;
  
  public SoundAction(ActionType type, string tag) : base(type, tag) {
    
  }

  public override void ParseTag(string tag) {
    soundEffect = FormatParser.ParseSoundEffectFromTag(tag);
  }

  public override string ToString() {
    string printLog = "# Sound Action #";
    printLog += "\ntype: " + type;
    printLog += "\naction: " + soundEffect.type;
    printLog += "\nsound: " + soundEffect.sound;

    return printLog;
  }
}

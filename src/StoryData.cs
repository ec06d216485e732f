/*
 * Holds story metadata with default values, which ParsePassageData overwrites from the text of the
 * storydata passage. The text is cut at every $ sign. Each piece that starts with a known key sets
 * that field to the rest of the piece, trimmed. Title, description, author and music are also
 * XML-decoded. Pieces with unknown keys are ignored, and a key that appears twice keeps its last
 * value.
 */
using System.Text.RegularExpressions;
using OrbCreationExtensions;
using UnityEngine;

[System.Serializable]
public class StoryData {
    public string title = "No title yet";
    public string description = "No description yet";
    public string coverImage = "placeholder";
    public string shareImage = "placeholder";
    public string steamImage = "placeholder";
    public string author = "Unknown";
    public string music = string.Empty;
    public void ParsePassageData(string text) {
        // Example "$title Night Walk $music rain" sets the title to "Night Walk" and the music to
        // "rain".
        string[] lines = Regex.Split(text, "\\$");

        foreach(string l in lines) {
            // Keys match only at the very start of a piece and act as prefixes, so a piece "titles
            // x" sets the title to "s x", and a piece with a leading space matches no key.
            if(Regex.Match(l, @"^title").Success) {
                title = Regex.Replace(l, @"^title", string.Empty).Trim().XmlDecode();
            } else if(Regex.Match(l, @"^coverImage").Success) {
                coverImage = Regex.Replace(l, @"^coverImage", string.Empty).Trim();
            }else if(Regex.Match(l, @"^shareImage").Success) {
                shareImage = Regex.Replace(l, @"^shareImage", string.Empty).Trim();
            }else if(Regex.Match(l, @"^steamImage").Success) {
                steamImage = Regex.Replace(l, @"^steamImage", string.Empty).Trim();
            } else if(Regex.Match(l, @"^description").Success) {
                description = Regex.Replace(l, @"^description", string.Empty).Trim().XmlDecode();
            } else if(Regex.Match(l, @"^author").Success) {
                author = Regex.Replace(l, @"^author", string.Empty).Trim().XmlDecode();
            } else if(Regex.Match(l, @"^music").Success) {
                music = Regex.Replace(l, @"^music", string.Empty).Trim().XmlDecode();
            }
        }
    }
}

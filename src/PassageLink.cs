/*
 * Parses one Twine link written as [[Text|Link]], [[Text->Link]] or plain [[Link]] into display
 * text, a target name and an optional condition placed after a colon in the target.
 * IsRequirementSuccessful passes that condition and a variable table to FormatParser. A link
 * without a condition counts as always available.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

[System.Serializable]
public class PassageLink {

    private string name;
    private string text;
    private string requirement;

    public PassageLink(string link) {
        //[[Text|Link]] OR [[Text->Link]]
        var arrowRegex = Regex.Match(link, "->|\\|");
        if(arrowRegex.Success) {
            // Example "[[Go->cave]]": the arrow is at index 4, so arrowIndex is 6, the name is
            // "cave" and the text is "Go". When both separators appear, the first one wins.
            var arrowIndex = arrowRegex.Index + arrowRegex.Value.Length;
            var closingIndex = link.IndexOf("]]");

            name = link.Substring(arrowIndex, closingIndex - arrowIndex);
            text = link.Substring(2, arrowIndex - arrowRegex.Value.Length - 2);
        }
        else {
            text = link.Substring(2, link.IndexOf("]]") - 2);
            name = text;
        }

        name = name.Trim();

        // Check for Requirement
        var requirementRegex = Regex.Match(name, ":[\\s]*[&(&amp;)]");
        // Example "cave: &key is 1" gives the requirement "$key is 1" and the name "cave".
        if(requirementRegex.Success) {
            var nameIndex = requirementRegex.Index + 1;
            // The condition is kept after the colon with "&" turned into "$", and the name is what
            // comes before the colon.
            requirement = name.Substring(nameIndex, name.Length - nameIndex).Replace("&", "$").Trim();
            name = name.Substring(0, requirementRegex.Index).Trim();
        }

        // Only the display text has the apostrophe entity decoded; the name and the requirement
        // keep it.
        text = text.Replace("&#39;", "'");
    }

    public string Name {
        get {
            return name;
        }
    }

    public string Text {
        get {
            return text;
        }
    }

    public string Requirement {
        get {
            return requirement;
        }
    }

    public bool IsRequirementSuccessful(Hashtable variables) {
        if(requirement == null)
            return true;
        return FormatParser.EvaluateConditional(requirement, variables);
    }
}

/*
 * Turns bracketed action tags into entry objects: each class strips the square brackets, splits on
 * spaces and fills its fields from the tokens. The ActionEntry constructor calls the virtual
 * ParseTag, which dispatches to the subclass override. Subclass field initializers have already
 * run at that point, so the values ParseTag sets are kept, and the empty subclass constructors
 * change nothing afterwards.
 */
using System;
using System.Globalization;
using UnityEngine;

using System.Text.RegularExpressions;
using UnityEngine.Events;

[Serializable]
public class ISPAction : ActionEntry
{
	public string isp = string.Empty;

	public ISPAction(ActionType type, string tag) : base(type, tag) { }

    public override void ParseTag (string tag)
    {
		isp = FormatParser.ParseQuotedString(tag);
    }

	public override string ToString ()
	{
		string output = "# ISP Action #";
		output += "\ntype: " + type;
		output += "\nISP: " + isp;
		return output;
	}
}

[Serializable]
public class IndentifyAction : ActionEntry
{   
	public string contact = string.Empty;

	public IndentifyAction(ActionType type, string tag) : base(type, tag) { }

    public override void ParseTag (string tag)
    {
		// The contact is the second space-separated token; a tag with one token throws.
		contact = Regex.Replace(tag, @"\[|\]", string.Empty).Split(' ')[1];
    }
    
	public override string ToString ()
	{
		string output = "# Identify Action #";
		output += "\ntype: " + type;
		output += "\ncontact: " + contact;
		return output;
	}
}

[Serializable]
public class GeneralNotification : ActionEntry
{
    public string image = "placeholder";
    public string text = "I’m a notification";

    public GeneralNotification(ActionType type, string tag) : base(type, tag) { }

    public override void ParseTag(string tag)
    {
        // The text is read from the raw tag with its brackets still present, while the image is
        // the second token after the brackets are removed.
        string[] toks = Regex.Replace(tag, @"\[|\]", string.Empty).Split(' ');
        text = FormatParser.ParseQuotedString(tag);
        image = toks[1];
    }

    public override string ToString()
    {
        string output = "# Identify Action #";
        output += "\ntype: " + type;
        output += "\nimage: " + image;
        output += "\ntext: " + text;
        return output;
    }
}

[Serializable]
public class EffectAction : ActionEntry
{
	public bool activate = true;

	public EffectAction(ActionType type, string tag) : base(type, tag) { }

    public override void ParseTag (string tag)
    {
		string[] toks = Regex.Replace(tag, @"\[|\]", string.Empty).Split(' ');

		// Only exactly two tokens with "stop" second turn the effect off; any other shape keeps
		// activate true.
		if (toks.Length == 2)
		{
			if (toks[1] == "stop")
			{
				activate = false;
			}
		}
    }

	public override string ToString ()
	{
		string output = "# Effect Action #";
		output += "\ntype: " + type;
		output += "\ncontact: " + activate;
		return output;
	}
}

[Serializable]
public class ActionEntry : Entry
{
    public float duration = 0;
	public ActionType type;

    public ActionEntry(ActionType type, string tag)
    {
		this.type = type;
		ParseTag(tag);
    }

    public virtual void ParseTag (string tag)
    {
        string[] toks = Regex.Replace(tag, @"\[|\]", string.Empty).Split(' ');

        // Example: "[act a_b 2.5]" gives the tokens act, a_b and 2.5, so sender a, to b and
        // duration 2.5; "[act 1]" sets only the duration; any other count leaves the duration at
        // 0.
        if (toks.Length == 3)
        {
            string senderTo = toks[1];
            string[] actionToks = senderTo.Split('_');

            sender = actionToks[0];
            // Without an underscore only the sender is set, and to stays empty.
            if (actionToks.Length > 1)
            {
                to = actionToks[1];
            }

            // The duration is written with a decimal point whatever the device's culture, so a
            // non-numeric value throws.
            duration = Convert.ToSingle(toks[2], CultureInfo.InvariantCulture);
        }
        else if (toks.Length == 2)
        {
            duration = Convert.ToSingle(toks[1], CultureInfo.InvariantCulture);
        }
		else
		{
            duration = 0;
		}
    }
    
	public override string ToString ()
	{
		string output = "# Action #";
		output += "\ntype: " + type;
		output += "\nduration: " + duration;
		return output;
	}
}

[Serializable]
public class Entry
{
    public string sender = string.Empty;
    public string to = string.Empty;

    public Entry() {}
}

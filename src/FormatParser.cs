/*
 * Turns passage markup into display text: ParsePassageText keeps finding the earliest remaining
 * macro or comment, hands it to a handler that rewrites or deletes it, and recurses until none is
 * left. The variable macros read and write the one Hashtable passed through every call, so a
 * (set:) or (put:) earlier in a passage changes what later (if:) and (print:) macros see.
 * GetVariableValue turns each literal or variable reference into a bool, int, float, uint, string
 * or table. Conditionals are resolved by splicing the chosen hook back into the text, and style
 * macros become rich-text tags, with FindTagEndIndex finding each hook's matching ']'. Separate
 * helpers pull out [[links]], split text into bracketed and plain parts, turn '' // ^^ markers
 * into bold, italic and superscript tags, and read sound-effect tags.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OrbCreationExtensions;

/// <summary>
/// Result of ParsePassageLinks: every [[...]] link found, plus the passage text with those links
/// cut out.
/// </summary>
public struct PassageLinksResult
{
  public List<PassageLink> links;
  public string text;

  public PassageLinksResult(List<PassageLink> links, string text)
  {
    this.links = links;
    this.text = text;
  }
}

/// <summary>
/// Result of ParsePassageText, whose endIndex is always the last index of the returned text.
/// </summary>
public struct PassageTextResult
{
  public string text;
  public int endIndex;
}

/// <summary>
/// A named text effect with timing values; the shorter constructors fill in delay 2 and duration 5.
/// </summary>
public struct TextEffect
{
  public string type;
  public string text;
  public int delay;
  public int duration;

  public TextEffect(string type, string text)
  {
    this.type = type;
    this.text = text;
    this.delay = 2;
    this.duration = 5;
  }

  public TextEffect(string type, string text, int delay)
  {
    this.type = type;
    this.text = text;
    this.delay = delay;
    this.duration = 5;
  }

  public TextEffect(string type, string text, int delay, int duration)
  {
    this.type = type;
    this.text = text;
    this.delay = delay;
    this.duration = duration;
  }

}

/// <summary>
/// Holds only static parsing helpers, so the empty constructor carries no state.
/// </summary>
public class FormatParser
{
  public FormatParser()
  {

  }

  /// <summary>
  /// The regex below always searches the whole text from position 0; index only ends the recursion
  /// once it passes the last character. Each handler deletes or replaces the macro it was given, so
  /// the next search lands on the next remaining one. Example: "(set: $a to 1)Hi" becomes "Hi", the
  /// next search finds nothing, index jumps to 3, and the call returns "Hi" with endIndex 1.
  /// </summary>
  public static PassageTextResult ParsePassageText(string text, int index, Hashtable variables)
  {
    //Parse Macro
    if (index > text.Length - 1)
    {

      // Reached only through the default case below, once no macro or comment is left.
      return new PassageTextResult() { text = RemoveEmptyMultilines(text), endIndex = text.Length - 1 };
    }

    else
    {
      // The earliest position in the text wins; alternatives starting at the same position are
      // tried in the order listed.
      Match first = Regex.Match(text, @"\(if:|\(set:|\(put:|\(print:|\(inline:|\(#|\(color:|\(text-color:|\(size:|\(text-size:|\(font:|<!--");

      int newIndex = first.Index;

      switch (first.Value)
      {
        case "(if:":
          {
            text = ParseConditional(text, newIndex, variables);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(set:":
          {
            text = ParseSet(text, newIndex, variables);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(put:":
          {
            text = ParsePut(text, newIndex, variables);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(print:":
          {
            text = PrintVar(text, newIndex, variables);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(inline:":
          {
            text = ParseInlineImage(text, newIndex);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(#":
        case "(color:":
        case "(text-color:":
          {
            text = ParseColor(text, newIndex);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "(size:":
        case "(text-size:":
          {
            text = ParseSize(text, newIndex);
            return ParsePassageText(text, newIndex + 1, variables);
          }
        case "(font:":
          {
            text = ParseFont(text, newIndex);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        case "<!--":
          {
            text = ParseComment(text, newIndex);
            return ParsePassageText(text, newIndex + 1, variables);
          }

        default:
          {
            // A failed Match has an empty Value and falls through to here; an index past the end
            // stops the recursion on the next call.
            return ParsePassageText(text, text.Length + 1, variables);
          }
      }
    }
  }

  /// <summary>
  /// The name runs from the first ':' to the first ')' after startIndex, with all whitespace
  /// removed. string.Replace swaps every identical copy of the macro, not just this one. Numbers
  /// are floored: $gold holding 3.7 prints "3". A missing $name resolves to 0 and so prints "0";
  /// only a null value prints as empty.
  /// </summary>
  public static string PrintVar(string text, int startIndex, Hashtable variables)
  {
    int endIndex = text.IndexOf(")", startIndex);
    int startSub = text.IndexOf(":", startIndex) + 1;

    if (endIndex == -1)
    {
      // With no ')' the macro is taken to run to the end of the text.
      endIndex = text.Length - 1;
    }

    string var = text.Substring(startSub, endIndex - startSub);

    string tag = text.Substring(startIndex, endIndex - startIndex + 1);

    var = Regex.Replace(var, @"[\n\r\s]*", string.Empty);

    var value = GetVariableValue(var, variables) ?? string.Empty;

    float number = 0;

    // A value that is not a number, such as a bool, is printed through ToString, so true prints
    // "True".
    if (float.TryParse(value.ToString(), out number))
    {
      return text.Replace(tag, System.Math.Floor(number).ToString());
    }
    return text.Replace(tag, value.ToString());
  }

  /// <summary>
  /// Handles "(put: value into $name)": the +5 skips "(put:", and the macro ends at the first ')'.
  /// The value is appended to the ArrayList stored under the name, and a new list is created and
  /// stored the first time the name is used. The macro text is then removed from the passage.
  /// </summary>
  public static string ParsePut(string text, int startIndex, Hashtable variables)
  {
    Debug.Log("Parse Set");
    int positionStart = startIndex;
    int positionEnd = text.IndexOf(")", positionStart);
    var var = text.Substring(positionStart + 5, positionEnd - positionStart - 5);
    var = var.Trim();
    Debug.Log("(set:" + var);
    var variable = ParsePutVar(var, variables);
    ArrayList array;
    if (variables.ContainsKey(variable.Key))
    {
      array = variables.GetArrayList(variable.Key);
    }
    else
    {
      array = new ArrayList();
      variables.Add(variable.Key, array);
    }
    array.Add(variable.Value);
    return text.Remove(positionStart, positionEnd - positionStart + 1);
  }

  /// <summary>
  /// Splits at " into ": the left side is the value and the right side the target name. Quoted
  /// values become strings without their quotes, "$" values are read from variables, then whole
  /// integers and true/false are tried. Any other value, or a missing " into ", ends in the
  /// exception below. Example: "\"sword\" into $bag" gives key "$bag" and value "sword".
  /// </summary>
  public static KeyValuePair<string, object> ParsePutVar(string var, Hashtable variables)
  {
    Match match = Regex.Match(var, " into ");
    if (match.Success)
    {
      string value = var.Substring(0, match.Index).Trim();
      string var_name = var.Substring(match.Index + match.Value.Length, var.Length - match.Index - match.Value.Length).Trim();

      int index = value.IndexOf("$");
      bool isString = Regex.Match(value, @"""|&quot;").Success;

      if (isString)
      {
        return new KeyValuePair<string, object>(var_name, Regex.Replace(value, @"""|&quot;", string.Empty));
      }

      if (index > -1)
      {
        return new KeyValuePair<string, object>(var_name, GetVariableValue(value, variables));
      }

      int outInt = 0;
      if (int.TryParse(value, out outInt))
      {
        return new KeyValuePair<string, object>(var_name, outInt);
      }

      if (value == "false" || value == "true")
      {
        return new KeyValuePair<string, object>(var_name, bool.Parse(value));
      }
    }

    throw (new System.Exception("You can't put variable to nothing."));
  }

  /// <summary>
  /// The end marker is searched from the start of the text rather than from startIndex. Example:
  /// "a&lt;!--x--&gt;b" with startIndex 1 finds "--&gt;" at 6, so commentEnd is 9 and 8 characters
  /// are removed, leaving "ab".
  /// </summary>
  public static string ParseComment(string text, int startIndex)
  {
    string commentEndTag = "-->";
    int commentEnd = text.IndexOf(commentEndTag) + commentEndTag.Length;

    return text.Remove(startIndex, commentEnd - startIndex);
  }

  /// <summary>
  /// The macro normally ends at the first ')', but a (random:) or (datamap:) opening before that
  /// point has its own ')', so the end moves to the next ')' after it. Example: in "(set: $r to
  /// (random: 1, 6))" the first ')' closes random and the second closes set.
  /// </summary>
  public static string ParseSet(string text, int startIndex, Hashtable variables)
  {
    int positionStart = startIndex;
    int positionEnd = text.IndexOf(")", positionStart);

    int randomStart = text.IndexOf("(random:", positionStart);

    if (randomStart > -1 && randomStart < positionEnd)
    {
      int randomEnd = text.IndexOf(")", randomStart);
      positionEnd = text.IndexOf(")", randomEnd + 1);
    }

    int datamapStart = text.IndexOf("(datamap:", positionStart);

    if (datamapStart > -1 && datamapStart < positionEnd)
    {
      int datamapEnd = text.IndexOf(")", datamapStart);
      positionEnd = text.IndexOf(")", datamapEnd + 1);
    }

    // The +5 skips the "(set:" prefix.
    var var = text.Substring(positionStart + 5, positionEnd - positionStart - 5);

    var = var.Trim();

    KeyValuePair<string, object> variable = ParseSetVar(var, variables);

    // A possessive name such as "$player's hp" writes key "hp" inside the Hashtable stored under
    // "$player", creating and storing that table first if it is missing.
    if (Regex.Match(variable.Key, @"'s|&#39;s").Success)
    {
      string[] scope = Regex.Split(variable.Key, @"'s|&#39;s");

      Hashtable table = variables.GetHashtable(scope[0].Trim());

      if (table == null)
      {
        table = new Hashtable();
        variables[scope[0].Trim()] = table;
      }

      table[scope[1].Trim()] = variable.Value;
    }

    else if (variables.ContainsKey(variable.Key))
    {
      variables[variable.Key] = variable.Value;
    }

    else
    {
      variables.Add(variable.Key, variable.Value);
    }

    // Removes the whole macro, including any nested random or datamap call, from the passage.
    return text.Remove(positionStart, positionEnd - positionStart + 1);
  }

  /// <summary>
  /// Splits at the first " to " or "=" into a name and a value expression. The checks below run in
  /// a fixed order (random, datamap, quoted string, and/or, *, /, +, -, $ reference, bool, int,
  /// hex), so a quoted string holding "-" stays a string. Arithmetic takes exactly one operator
  /// with two operands; * and / give a float, + and - an int. A value that matches none of them
  /// ends in the exception below.
  /// </summary>
  public static KeyValuePair<string, object> ParseSetVar(string var, Hashtable variables)
  {
    Match match = Regex.Match(var, @" to |=");

    if (match.Success)
    {
      string var_name = var.Substring(0, match.Index).Trim();
      string value = var.Substring(match.Index + match.Value.Length, var.Length - match.Index - match.Value.Length).Trim();

      int index_plus = value.IndexOf("+");
      int index_minus = value.IndexOf("-");
      int index_times = value.IndexOf("*");
      int index_divide = value.IndexOf("/");
      int index_random = value.IndexOf("(random:");
      int index_dataMap = value.IndexOf("(datamap:");
      int index_var = value.IndexOf("$");
      bool isString = Regex.IsMatch(value, @"""|&quot;");
      bool isBool = Regex.IsMatch(value, @" or | and ");

      if (index_random > -1)
      {
        string[] args = value.Replace("(random:", string.Empty).Replace(")", string.Empty).Trim().Split(new char[] { ',' });
        // Unity's integer Random.Range excludes its upper bound, hence the +1: "(random: 1, 6)"
        // gives 1 to 6 inclusive.
        int randomValue = Random.Range(System.Convert.ToInt32(args[0]), System.Convert.ToInt32(args[1]) + 1);

        return new KeyValuePair<string, object>(var_name, randomValue);
      }

      if (index_dataMap > -1)
      {
        // Every ')' and the prefix are stripped, then the comma-separated items are read as key,
        // value pairs.
        string[] args = value.Replace("(datamap:", string.Empty).Replace(")", string.Empty).Trim().Split(new char[] { ',' });

        Hashtable table = new Hashtable();

        for (int i = 0; i < args.Length; i += 2)
        {
          // Keys lose their quotes, and values go through GetVariableValue. With an odd item
          // count, the last key is stored with a null value.
          table.Add(Regex.Replace(args[i], @"""|&quot;", string.Empty).Trim(), i + 1 < args.Length ? GetVariableValue(args[i + 1], variables) : null);
        }

        return new KeyValuePair<string, object>(var_name, table);
      }

      if (isString)
      {
        return new KeyValuePair<string, object>(var_name, Regex.Replace(value, @"""|&quot;", string.Empty));
      }

      // An expression such as "$a is 1 and $b is 2" is stored as the bool it evaluates to.
      if (isBool)
      {
        return new KeyValuePair<string, object>(var_name, EvaluateConditional(value, variables));
      }

      if (index_times > -1)
      {
        // Only the whole word "it" is replaced, by the target's current value, so "$item" is left
        // alone. Example: with $gold at 10, "$gold to it * 2" becomes "10 * 2" and stores 20 as a
        // float.
        if (value.Contains("it"))
        {
          value = Regex.Replace(value, @"\bit\b", GetVariableValue(var_name, variables).ToString());
        }
        string[] args = value.Split(new char[] { '*' });
        float ans = System.Convert.ToSingle(GetVariableValue(args[0], variables)) * System.Convert.ToSingle(GetVariableValue(args[1], variables));
        return new KeyValuePair<string, object>(var_name, ans);
      }

      if (index_divide > -1)
      {
        if (value.Contains("it"))
        {
          value = Regex.Replace(value, @"\bit\b", GetVariableValue(var_name, variables).ToString());
        }
        string[] args = value.Split(new char[] { '/' });
        float ans = System.Convert.ToSingle(GetVariableValue(args[0], variables)) / System.Convert.ToSingle(GetVariableValue(args[1], variables));
        return new KeyValuePair<string, object>(var_name, ans);
      }

      if (index_plus > -1)
      {
        if (value.Contains("it"))
        {
          value = Regex.Replace(value, @"\bit\b", GetVariableValue(var_name, variables).ToString());
        }
        string[] args = value.Split(new char[] { '+' });
        // Example: "$gold to it + 5" with $gold at 10 becomes "10 + 5" and stores the int 15.
        // Convert.ToInt32 rounds a float operand.
        int ans = System.Convert.ToInt32(GetVariableValue(args[0], variables)) + System.Convert.ToInt32(GetVariableValue(args[1], variables));
        return new KeyValuePair<string, object>(var_name, ans);
      }

      if (index_minus > -1)
      {
        if (value.Contains("it"))
        {
          value = Regex.Replace(value, @"\bit\b", GetVariableValue(var_name, variables).ToString());
        }
        string[] args = value.Split(new char[] { '-' });
        // A negative literal lands here too: "-3" splits into "" and "3". GetVariableValue returns
        // null for "", Convert.ToInt32 turns null into 0, and the result is -3.
        int ans = System.Convert.ToInt32(GetVariableValue(args[0], variables)) - System.Convert.ToInt32(GetVariableValue(args[1], variables));
        return new KeyValuePair<string, object>(var_name, ans);
      }

      if (index_var > -1)
      {
        return new KeyValuePair<string, object>(var_name, GetVariableValue(value, variables));
      }

      int outInt = 0;
      uint uint_value = 0;

      if (value == "false" || value == "true")
      {
        return new KeyValuePair<string, object>(var_name, bool.Parse(value));
      }

      if (int.TryParse(value, out outInt))
      {
        return new KeyValuePair<string, object>(var_name, outInt);
      }

      // Tried last, after int, with any "0x" prefix removed: "0x10" gives 16 as a uint.
      if (uint.TryParse(value.Replace("0x", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint_value))
      {
        return new KeyValuePair<string, object>(var_name, uint_value);
      }

      // The log is followed by the exception below, because control falls out of this block.
      Debug.Log("Type not recognized: " + value);
    }
    throw (new System.Exception("You can't set variable to nothing."));
  }

  //(if: $roll is 2)[CONTENT](elseif: $roll is 3)[OTHER CONTENT](else:)[MORE CONTENT]
  public static string ParseConditional(string text, int startIndex, Hashtable variables)
  {
    // Replaces the whole if / else-if / else chain with the content of the first hook whose
    // condition holds, or with nothing. The inserted content is not parsed here; ParsePassageText
    // picks up any macros inside it on its next scan.
    int ifIndex = startIndex;

    if (ifIndex == -1)
    {
      return text;
    }

    string content = EvaluateConditionals(text, ifIndex, variables);

    // FindConditionalEnd returns the last hook's closing ']', so +1 makes the removed span include
    // it.
    int index = FindConditionalEnd(text, ifIndex + 1) + 1;

    text = text.Remove(ifIndex, index - ifIndex);

    return text.Insert(ifIndex, content);
  }

  /// <summary>
  /// The condition runs from the first ':' to the first ')' after startIndex, and the hook is the
  /// next '[' up to its matching ']', brackets excluded. "(else:)" yields an empty condition, which
  /// EvaluateConditionalPart treats as true, so an else always picks its hook. When the condition
  /// is false, the next else or else-if in the chain is evaluated in the same way.
  /// </summary>
  public static string EvaluateConditionals(string text, int startIndex, Hashtable variables)
  {
    int endIndex = text.IndexOf(")", startIndex);
    int startCond = text.IndexOf(":", startIndex);

    var var = text.Substring(startCond + 1, endIndex - startCond - 1);

    var = var.Trim();

    bool isTrue = EvaluateConditional(var, variables);

    int hookStart = text.IndexOf("[", endIndex);

    if (isTrue)
    {
      return text.Substring(hookStart + 1, FindTagEndIndex(text, endIndex) - hookStart - 1);
    }

    // Returns -1 when the chain has no further else, and the chain then produces no text.
    int elseIndex = FindNextElse(text, endIndex);

    if (elseIndex == -1)
    {
      return string.Empty;
    }

    return EvaluateConditionals(text, elseIndex, variables);
  }

  /// <summary>
  /// Follows each attached else or else-if until none remains, then returns the closing ']' of the
  /// last hook. Any text lying between a hook and the following else is part of the span the caller
  /// removes.
  /// </summary>
  public static int FindConditionalEnd(string text, int index)
  {
    int elseIndex = FindNextElse(text, index);

    if (elseIndex > - 1)
    {
      return FindConditionalEnd(text, elseIndex + 1);
    }

    return FindTagEndIndex(text, index + 1);
  }

  /// <summary>
  /// Skips past the current hook, then accepts the next "(else" only if no "(if:" starts before it.
  /// That way an else belonging to a later if is not attached here.
  /// </summary>
  public static int FindNextElse(string text, int startIndex)
  {
    int endTag = FindTagEndIndex(text, startIndex);
    int nextIf = text.IndexOf("(if:", endTag);

    int nextElse = text.IndexOf("(else", endTag);

    if (nextIf == -1 || nextIf > nextElse)
    {
      return nextElse;
    }

    return -1;
  }

  /// <summary>
  /// Clauses are read left to right with no precedence: the first clause is judged by the first
  /// operator, and each later clause by the operator in front of it. "or" with a true clause
  /// returns true at once, and "and" with a false clause returns false at once. Example: "A or B
  /// and C" with A and B false and C true returns true.
  /// </summary>
  public static bool EvaluateConditional(string conditional, Hashtable variables)
  {
    var matches = Regex.Matches(conditional, @" and | or ");

    // No boolean clauses. Evaluate the condition at its minimal atomic level
    if (matches.Count == 0)
    {
      return EvaluateConditionalPart(conditional, variables);
    }

    // Boolean clauses exist, but need to evaluate whether they can even be used
    else
    {
      bool shouldParse = false;

      // A boolean experession consisting of a single AND or OR only needs to be matched once
      for (int i = 0; i < matches.Count; i++)
      {
        Match match = matches[i];

        // start at the beginning for the very first statement
        if (i == 0)
        {
          // The first clause ends just before the first operator.
          int endIndex = match.Index - 1;

          var condition = conditional.Substring(0, endIndex + 1);

          if (match.Value == " or " && EvaluateConditionalPart(condition, variables))
          {
            return true;
          }

          if (match.Value == " and ")
          {
            if (EvaluateConditionalPart(condition, variables))
            {
              shouldParse = true;
            }
            else
            {
              return false;
            }
          }

        }

        int parseEnd = conditional.Length - 1;

        var parseStart = match.Index + match.Value.Length;

        if (i < matches.Count - 1)
        {
          // Every later clause runs from the end of its operator up to the character before the
          // next operator, or to the end of the text.
          parseEnd = matches[i + 1].Index - 1;
        }

        var part = conditional.Substring(parseStart, parseEnd - parseStart + 1);

        if (match.Value == " or " && EvaluateConditionalPart(part, variables))
        {
          return true;
        }

        if (match.Value == " and ")
        {
          if (EvaluateConditionalPart(part, variables))
          {
            shouldParse = true;
          }
          else
          {
            return false;
          }
        }
      }

      // True only if some "and" clause held; a chain of "or" clauses that were all false returns
      // false.
      return shouldParse;
    }
  }

  /// <summary>
  /// A "!" anywhere, a leading "not " or a " not " sets a flag, is replaced by a space, and inverts
  /// the final result. The comparison used is the first of " is ", &gt;, &lt;, their HTML entity
  /// forms or " contains " found in the text.
  /// </summary>
  static bool EvaluateConditionalPart(string conditional, Hashtable variables)
  {
    bool isNot = Regex.IsMatch(conditional, @"!|^(not) | not ");

    if (isNot)
    {
      conditional = Regex.Replace(conditional, @"!|^(not) | not ", " ");
    }

    Match match = Regex.Match(conditional, @" is |>|<|&gt;|&lt;| contains ");

    string left = string.Empty;
    string right = string.Empty;

    if (match.Success)
    {
      left = conditional.Substring(0, match.Index).Trim();
      right = conditional.Substring(match.Index + match.Value.Length, conditional.Length - match.Index - match.Value.Length).Trim();
    }

    bool isTrue = false;

    if (match.Value == " is ")
    {
      object l = GetVariableValue(left, variables);
      object r = GetVariableValue(right, variables);
      if (l == null)
      {
        l = false;
      }
      if (r == null)
      {
        r = false;
      }
      // Uses Equals on boxed values, so the types must agree: an int 0 equals "0", but a float 0
      // produced by * or / does not.
      isTrue = l.Equals(r);
    }

    else if (match.Value == ">" || match.Value == "&gt;")
    {
      // Both sides go through Convert.ToInt32, so float values are rounded before they are
      // compared.
      isTrue = System.Convert.ToInt32(GetVariableValue(left, variables)) > System.Convert.ToInt32(GetVariableValue(right, variables));
    }
    else if (match.Value == "<" || match.Value == "&lt;")
    {
      isTrue = System.Convert.ToInt32(GetVariableValue(left, variables)) < System.Convert.ToInt32(GetVariableValue(right, variables));
    }

    else if (conditional.Trim() == string.Empty)
    {
      // Reached for "(else:)", whose condition is empty.
      isTrue = true;
    }

    else if (match.Value == "!" || match.Value == "not")
    {
      isTrue = !System.Convert.ToBoolean(GetVariableValue(conditional.Replace("!", string.Empty).Replace(" not ", string.Empty), variables));
    }

    else if (match.Value == " contains ")
    {
      // The left side must name a Hashtable stored in variables, and the test checks whether the
      // right side's value is one of its keys, as in "$bag contains \"key\"".
      Hashtable table = variables.GetHashtable(left);

      if (table == null)
      {
        isTrue = false;
      }
      else
      {
        isTrue = table.ContainsKey(GetVariableValue(right, variables));
      }
    }

    else
    {
      // Consider that the condition is a bool
      isTrue = System.Convert.ToBoolean(GetVariableValue(conditional, variables));
    }

    // A bang ! was detected. Return the opposite. 
    if (isNot)
    {
      return !isTrue;
    }

    return isTrue;
  }

  /// <summary>
  /// Resolves a reference in this order: quoted literal, possessive table entry, (random:), $
  /// variable, true/false, int, invariant-culture float, hex uint, and otherwise null. Example:
  /// "12" gives an int, "1.5" a float, "0x10" the uint 16. A missing variable or table logs a
  /// warning and gives 0, which conditions read as false.
  /// </summary>
  public static object GetVariableValue(string var, Hashtable variables)
  {

    var = var.Trim();

    // Any double quote, plain or as &quot;, marks the value as a literal string, with the quotes
    // removed.
    if (Regex.IsMatch(var, @"""|&quot;"))
    {
      return Regex.Replace(var, @"""|&quot;", string.Empty);
    }


    if (Regex.Match(var, "'s|&#39;s").Success)
    {
      string[] scope = Regex.Split(var, "'s|&#39;s");

      Hashtable table = variables.GetHashtable(scope[0].Trim());


      if (table == null)
      {
        Debug.LogWarning(var + " : doesn't exist in variables. Please check it.");
        return 0;
      }

      return table.GetValue(scope[1].Trim());
    }

    else if (var.Contains("(random: "))
    {
      // This branch needs the space after "(random:"; without it, the text is parsed further down
      // as a literal.
      string[] args = var.Replace("(random:", string.Empty).Replace(")", string.Empty).Trim().Split(new char[] { ',' });
      int randomValue = Random.Range(System.Convert.ToInt32(args[0]), System.Convert.ToInt32(args[1]) + 1);

      return randomValue;
    }

    else if (var.Contains("$"))
    {
      // The whole trimmed text, "$" included, must be an exact key.
      if (!variables.ContainsKey(var))
      {
        Debug.LogWarning(var + " : doesn't exist in variables. Please check it.");
        return 0;
      }
      return variables.GetValue(var);
    }

    float resultFloat = 0;
    int resultInt = 0;
    uint resultUint = 0;

    if (var == "false" || var == "true")
    {
      return bool.Parse(var);
    }

    if (int.TryParse(var, out resultInt))
    {
      return resultInt;
    }

    if (float.TryParse(var, NumberStyles.Float, CultureInfo.InvariantCulture, out resultFloat))
    {
      return resultFloat;
    }

    if (uint.TryParse(var.Replace("0x", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out resultUint))
    {
      return resultUint;
    }

    return null;
  }

  /*
  [[Link text text->A brand new moment]]  or [[A brand new moment]]
  */

  //[[Go to the alley to look for clues->Play Alley]]
  public static PassageLinksResult ParsePassageLinks(string text)
  {
    // Each [[...]] block, brackets included, becomes a PassageLink and is removed from the text,
    // and the search restarts at 0 after every removal. A passage with no links gets a single link
    // to "gameover" and keeps its text unchanged.
    List<PassageLink> links = new List<PassageLink>();

    int indexStart = text.IndexOf("[[", 0);

    if (indexStart == -1)
    {
      links.Add(new PassageLink("[[Game Over->gameover]]"));
      return new PassageLinksResult(links, text);
    }

    int indexEnd = text.IndexOf("]]", indexStart);

    while (indexStart > -1)
    {
      string link = text.Substring(indexStart, indexEnd - indexStart + 2);
      links.Add(new PassageLink(link));
      text = text.Remove(indexStart, indexEnd - indexStart + 2);
      indexStart = text.IndexOf("[[", 0);
      if (indexStart > -1)
      {
        indexEnd = text.IndexOf("]]", indexStart);
      }
    }
    return new PassageLinksResult(links, text);
  }

  /// <summary>
  /// Splits text into alternating plain runs and bracketed segments. A '[' that opens before the
  /// current segment's first ']' extends the segment to the next ']', which covers one nested
  /// level. Example: "Hi [a[b]c] end" gives "Hi ", "[a[b]c]" and " end". Only newlines and tabs are
  /// trimmed, so spaces stay, and parts that are whitespace only are dropped.
  /// </summary>
  public static List<string> SplitPassageText(string text)
  {
    List<string> parts = new List<string>();

    // find all tags start [
    var matches = Regex.Matches(text, @"\[");

    char[] charsToTrim = { '\n', '\r', '\t' };

    // no tags in passage
    if (matches.Count == 0)
    {
      parts.Add(text.Trim(charsToTrim));
      return parts;
    }

    int lastIndex = 0;

    foreach (Match item in matches)
    {
      // nested tag detected. Need to ignore
      if (item.Index < lastIndex)
      {
        // This '[' lies inside a segment that has already been emitted.
        continue;
      }

      // get end
      int end = text.IndexOf(@"]", item.Index);

      Match nextMatch = item.NextMatch();

      if (nextMatch.Success && nextMatch.Index < end)
      {
        end = text.IndexOf(@"]", end + 1);
      }

      string str = string.Empty;

      // There was something before the start of this tag and the last tag found.
      if (item.Index > lastIndex)
      {
        // add part that we haven't yet seen
        str = text.Substring(lastIndex, item.Index - lastIndex).Trim(charsToTrim);
        if (!string.IsNullOrEmpty(str) && str.Trim().Length > 0)
        {
          parts.Add(str);
        }

      }

      lastIndex = end + 1;

      str = text.Substring(item.Index, lastIndex - item.Index).Trim(charsToTrim);
      if (!string.IsNullOrEmpty(str) && str.Trim().Length > 0)
      {
        parts.Add(str);
      }
    }

    // No tags were found to the end of this string, or there was something after the last []
    if (lastIndex < text.Length)
    {
      string end = text.Substring(lastIndex, text.Length - lastIndex).Trim(charsToTrim);
      if (!string.IsNullOrEmpty(end) && end.Trim().Length > 0)
      {
        parts.Add(end);
      }
    }
    return parts;
  }

  /// <summary>
  /// Without the Multiline option, ^ matches only at the very start of the text, so this strips the
  /// text's leading whitespace and newlines and nothing else.
  /// </summary>
  public static string RemoveEmptyMultilines(string text)
  {
    return Regex.Replace(text, @"^(\s*){3,}", string.Empty);
  }

  public static string ParseImageNameFromTag(string text, string matchValue)
  {
    // Example: "[img: \"Door\"]" with matchValue "img:" gives "door".
    return Regex.Replace(text.Replace(matchValue, string.Empty), @"\]|\[|""|&quot;", string.Empty).Trim().ToLower();
  }

  /// <summary>
  /// Example: "(inline: smile)" loses its spaces and becomes the sprite tag &lt;sprite="emoji"
  /// name="emoji_smile"&gt;, placed where the macro stood.
  /// </summary>
  public static string ParseInlineImage(string text, int index)
  {
    string emoji = text.Substring(index, text.IndexOf(")", index) + 1 - index).Replace(" ", string.Empty)
      .Replace("(inline:", "<sprite=\"emoji\" name=\"emoji_")
      .Replace(")", "\">");
    text = text.Remove(index, text.IndexOf(")", index) + 1 - index);
    text = text.Insert(index, emoji);
    return text;
  }

  /// <summary>
  /// Example: "(size: 2)[big]" becomes "&lt;size=2&gt;big&lt;/size&gt;". The hook's closing ']' is
  /// swapped for the closing tag, and any macros inside the hook are left for later passes.
  /// </summary>
  public static string ParseSize(string text, int index)
  {
    int endTag = FindTagEndIndex(text, index);
    int endOpenTag = text.IndexOf("[", index) + 1;

    string openTag = text.Substring(index, endOpenTag - index);

    openTag = Regex.Replace(openTag, @"\(text-size:|\(size:", "<size=");
    // Greedy match: anything between the ')' and the '[' is dropped along with them.
    openTag = Regex.Replace(openTag, @"\).*\[", ">");
    openTag = Regex.Replace(openTag, " ", string.Empty);

    string close = text.Substring(endOpenTag, endTag + 1 - endOpenTag);

    close = close.Remove(close.Length - 1);
    close += "</size>";

    text = text.Remove(index, endTag + 1 - index);
    text = text.Insert(index, close);
    // Both parts are inserted at the same index, so the opening tag, inserted last, ends up in
    // front.
    text = text.Insert(index, openTag);
    return text;
  }

  /// <summary>
  /// Works like ParseSize, but only the whitespace right after "font:" is removed, so a font name
  /// can contain spaces. Example: "(font: Serif)[x]" gives "&lt;font=Serif&gt;x&lt;/font&gt;".
  /// </summary>
  public static string ParseFont(string text, int index)
  {
    int endTag = FindTagEndIndex(text, index);
    int endOpenTag = text.IndexOf("[", index) + 1;

    // Find matches
    var openTag = text.Substring(index, endOpenTag - index);

    // Replace Open Tag
    openTag = Regex.Replace(openTag, @"\(font:\s*", "<font=");
    openTag = Regex.Replace(openTag, @"\).*\[", ">");

    var close = text.Substring(endOpenTag, endTag + 1 - endOpenTag);

    // Replace Close Tag
    close = close.Remove(close.Length - 1);
    close += "</font>";

    text = text.Remove(index, endTag + 1 - index);
    text = text.Insert(index, close);
    text = text.Insert(index, openTag);
    return text;
  }

  /// <summary>
  /// Works like ParseSize. The colour value becomes the opening tag itself, while the closing tag
  /// is always &lt;/color&gt;. Examples: "(color: red)[hi]" gives "&lt;red&gt;hi&lt;/color&gt;",
  /// and "(#abc)[hi]" gives "&lt;#abc&gt;hi&lt;/color&gt;".
  /// </summary>
  public static string ParseColor(string text, int index)
  {
    int endTag = FindTagEndIndex(text, index);
    int endOpenTag = text.IndexOf("[", index) + 1;

    // Find matches
    var openTag = text.Substring(index, endOpenTag - index);

    // Replace Open Tag
    openTag = Regex.Replace(openTag, @"\(text-color:|\(color:", "<");
    openTag = Regex.Replace(openTag, @"\(#", "<#");
    openTag = Regex.Replace(openTag, @"\).*\[", ">");
    openTag = Regex.Replace(openTag, " ", string.Empty);


    var closeTag = text.Substring(endOpenTag, endTag + 1 - endOpenTag);

    // Replace Close Tag
    closeTag = closeTag.Remove(closeTag.Length - 1);
    closeTag += "</color>";

    text = text.Remove(index, endTag + 1 - index);
    text = text.Insert(index, closeTag);
    text = text.Insert(index, openTag);
    return text;
  }

  /// <summary>
  /// Counts '[' and ']' from index and returns the ']' that brings the depth back to zero. Example:
  /// for "(size: 2)[a[b]c]" from 0 the depth goes 1, 2, 1, 0, ending at the last ']'. If depth
  /// never returns to zero, the first ']' after index is used, and -1 if there is none.
  /// </summary>
  public static int FindTagEndIndex(string text, int index)
  {
    string rest = text.Substring(index, text.Length - index);
    // Match find the end index of the close tag
    var matches = Regex.Matches(rest, @"\[|\]");

    int endIndex = text.IndexOf("]", index);

    int depth = 0;

    foreach (Match item in matches)
    {
      if (item.Value == "[")
      {
        depth++;
      }
      else if (item.Value == "]")
      {
        depth--;
        if (depth == 0)
        {
          endIndex = index + item.Index;
          break;
        }
      }
    }
    return endIndex;
  }


  #region TEXT EFFECTS
  /// <summary>
  /// Italic runs first, then bold, then superscript.
  /// </summary>
  public static string ReplaceStyleTags(string text)
  {
    text = ReplaceItalicTags(text);
    text = ReplaceBoldTags(text);
    text = ReplaceSupTags(text);

    // Apostrophe entities are replaced only after bold parsing, so "&#39;&#39;" is still
    // recognised as a bold marker.
    text = Regex.Replace(text, @"&#39;", "’");
    return text;
  }

  /// <summary>
  /// Matches are numbered from 1: odd ones open &lt;b&gt; and even ones close it, so an odd count
  /// leaves a tag open. Match indexes refer to the unedited text, so length tracks how far the
  /// edits have shifted it. Example: "a''b''c" becomes "a&lt;b&gt;b''c" with a shift of +1, and the
  /// second marker at 4 is edited at 5, giving "a&lt;b&gt;b&lt;/b&gt;c".
  /// </summary>
  static public string ReplaceBoldTags(string text)
  {
    string regex = @"''|&#39;&#39;";


    // Find matches
    var matches = Regex.Match(text, regex);

    int index = 1;

    int length = 0;

    while (matches.Success)
    {
      text = text.Remove(matches.Index + length, matches.Value.Length);
      if (index % 2 == 0)
      {
        text = text.Insert(matches.Index + length, "</b>");
        length += "</b>".Length - matches.Value.Length;
      }
      else
      {
        text = text.Insert(matches.Index + length, "<b>");
        length += "<b>".Length - matches.Value.Length;
      }
      index++;

      matches = matches.NextMatch();
    }


    return text;
  }

  static public string ReplaceItalicTags(string text)
  {
    string regex = @"//";

    // Find matches
    var matches = Regex.Match(text, regex);

    int index = 1;

    int length = 0;

    while (matches.Success)
    {
      // Each "//" is 2 characters, so "<i>" shifts later text by 1 and "</i>" by 2.
      text = text.Remove(matches.Index + length, regex.Length);
      if (index % 2 == 0)
      {
        text = text.Insert(matches.Index + length, "</i>");
        length += 2;
      }
      else
      {
        text = text.Insert(matches.Index + length, "<i>");
        length += 1;
      }
      index++;


      matches = matches.NextMatch();
    }

    return text;
  }

  static public string ReplaceSupTags(string text)
  {
    string regex = @"\^\^";

    // Find matches 
    var matches = Regex.Match(text, regex);

    int index = 1;

    int length = 0;

    while (matches.Success)
    {
      // Each "^^" is 2 characters, so "<sup>" shifts later text by 3 and "</sup>" by 4.
      text = text.Remove(matches.Index + length, 2);
      if (index % 2 == 0)
      {
        text = text.Insert(matches.Index + length, "</sup>");
        length += 4;
      }
      else
      {
        text = text.Insert(matches.Index + length, "<sup>");
        length += 3;
      }
      index++;


      matches = matches.NextMatch();
    }

    return text;
  }
  #endregion

  /*
    ([sound: "Knock"])
    ([sound: "Knock", "1.0"]) <- volume
    ([sound: "Knock", stop, 2.0]) <- stop with time fade-out
  */
  public static SoundEffect ParseSoundEffectFromTag(string text)
  {
    // Brackets are stripped, the first quoted name is taken out whole, and the rest is split on
    // single spaces; the word count picks the constructor. Repeated spaces yield empty entries
    // that count toward that total. Examples: "[sound stop]" gives SoundEffect("stop", ""), and
    // "[sound Knock 0.5]" gives SoundEffect("Knock", "0.5").
    var data = Regex.Replace(text, @"\]|\[", string.Empty).Trim();

    var quotedContent = ParseQuotedString(data);

    if (!string.IsNullOrEmpty(quotedContent))
    {
      data = data.Replace(quotedContent, string.Empty);
    }

    var soundName = Regex.Replace(data, @"""|&quot;", string.Empty);

    soundName = soundName.Trim();

    var args = soundName.Split(new char[] { ' ' });

    var soundEffect = new SoundEffect();

    if (!string.IsNullOrEmpty(quotedContent))
    {
      // (sound: "Knock" "1.0")
      if (args.Length == 2)
      {
        // The second word is passed first and the quoted name second.
        soundEffect = new SoundEffect(args[1], quotedContent);
      }
      // (sound: "Knock")
      else
      {
        soundEffect = new SoundEffect(quotedContent);
      }
    }
    else
    {
      // (sound: stop)
      if (args.Length == 2)
      {
        // stop
        if (args[1] == "stop")
        {
          soundEffect = new SoundEffect(args[1], string.Empty);
        }
        // Knock
        else
        { 
          soundEffect = new SoundEffect(args[1]);
        }

      }
      // (sound Knock 1.0)
      else if (args.Length == 3)
      {
        soundEffect = new SoundEffect(args[1], args[2]);
      }
    }

    return soundEffect;
  }

  /// <summary>
  /// Returns the text inside the first pair of quote markers, plain or &amp;quot;, matched lazily,
  /// or an empty string when there is none; at least one character must lie between the markers.
  /// </summary>
  public static string ParseQuotedString(string text)
  {
    return Regex.Replace(Regex.Match(text, @"(\""|&quot;).+?(\""|&quot;)").Value, @"""|&quot;", string.Empty);
  }
}

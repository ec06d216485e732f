// Stand-in for JSONObject, written from the game's calls: a JSON value (object, array, string,
// number, bool or null) that parses JSON text and prints itself back as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.OBJECT;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public double n;
    public long i;
    public bool b;

    public JSONObject()
    {
    }

    /// <summary>Parses JSON text; text that is not JSON gives a null value.</summary>
    public JSONObject(string json)
    {
        int position = 0;
        try
        {
            Parse(json, ref position, this);
            SkipSpace(json, ref position);
            if (position != json.Length) throw new FormatException("Text after the JSON value.");
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
        }
    }

    public static JSONObject arr
    {
        get
        {
            JSONObject array = new JSONObject();
            array.type = Type.ARRAY;
            return array;
        }
    }

    static JSONObject Text(string value)
    {
        JSONObject obj = new JSONObject();
        obj.type = Type.STRING;
        obj.str = value;
        return obj;
    }

    static JSONObject Number(double value)
    {
        JSONObject obj = new JSONObject();
        obj.type = Type.NUMBER;
        obj.n = value;
        obj.i = (long)value;
        return obj;
    }

    public void AddField(string name, JSONObject obj)
    {
        type = Type.OBJECT;
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string val)
    {
        AddField(name, Text(val));
    }

    public void AddField(string name, int val)
    {
        AddField(name, Number(val));
    }

    public void SetField(string name, string val)
    {
        int index = keys.IndexOf(name);
        if (index < 0) AddField(name, val);
        else list[index] = Text(val);
    }

    public void Add(JSONObject obj)
    {
        type = Type.ARRAY;
        list.Add(obj);
    }

    public JSONObject GetField(string name)
    {
        int index = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return index < 0 ? null : list[index];
    }

    /// <summary>Gives the field's text, or the fallback when there is none; answers whether there was.</summary>
    public bool GetField(out string field, string name, string fallback)
    {
        JSONObject value = GetField(name);
        bool found = value != null && value.type != Type.NULL;
        field = found ? (value.type == Type.STRING ? value.str : value.ToString()) : fallback;
        return found;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        Print(builder);
        return builder.ToString();
    }

    void Print(StringBuilder builder)
    {
        switch (type)
        {
            case Type.NULL:
                builder.Append("null");
                break;
            case Type.BOOL:
                builder.Append(b ? "true" : "false");
                break;
            case Type.NUMBER:
                builder.Append(n == Math.Floor(n) && Math.Abs(n) < 1e15 ? ((long)n).ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.STRING:
                PrintString(builder, str);
                break;
            case Type.ARRAY:
                builder.Append('[');
                for (int index = 0; index < list.Count; index++)
                {
                    if (index > 0) builder.Append(',');
                    list[index].Print(builder);
                }
                builder.Append(']');
                break;
            default:
                builder.Append('{');
                for (int index = 0; index < list.Count; index++)
                {
                    if (index > 0) builder.Append(',');
                    PrintString(builder, keys[index]);
                    builder.Append(':');
                    list[index].Print(builder);
                }
                builder.Append('}');
                break;
        }
    }

    static void PrintString(StringBuilder builder, string value)
    {
        builder.Append('"');
        foreach (char c in value ?? string.Empty)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4"));
                    else builder.Append(c);
                    break;
            }
        }
        builder.Append('"');
    }

    static void SkipSpace(string json, ref int position)
    {
        while (position < json.Length && char.IsWhiteSpace(json[position])) position++;
    }

    static void Parse(string json, ref int position, JSONObject into)
    {
        SkipSpace(json, ref position);
        char c = json[position];
        if (c == '{')
        {
            into.type = Type.OBJECT;
            position++;
            SkipSpace(json, ref position);
            if (json[position] == '}')
            {
                position++;
                return;
            }
            while (true)
            {
                SkipSpace(json, ref position);
                string key = ParseString(json, ref position);
                SkipSpace(json, ref position);
                Expect(json, ref position, ':');
                JSONObject value = new JSONObject();
                Parse(json, ref position, value);
                into.keys.Add(key);
                into.list.Add(value);
                SkipSpace(json, ref position);
                if (json[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(json, ref position, '}');
                return;
            }
        }
        if (c == '[')
        {
            into.type = Type.ARRAY;
            position++;
            SkipSpace(json, ref position);
            if (json[position] == ']')
            {
                position++;
                return;
            }
            while (true)
            {
                JSONObject value = new JSONObject();
                Parse(json, ref position, value);
                into.list.Add(value);
                SkipSpace(json, ref position);
                if (json[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(json, ref position, ']');
                return;
            }
        }
        if (c == '"')
        {
            into.type = Type.STRING;
            into.str = ParseString(json, ref position);
        }
        else if (Word(json, ref position, "true"))
        {
            into.type = Type.BOOL;
            into.b = true;
        }
        else if (Word(json, ref position, "false"))
        {
            into.type = Type.BOOL;
        }
        else if (Word(json, ref position, "null"))
        {
            into.type = Type.NULL;
        }
        else
        {
            int start = position;
            while (position < json.Length && "+-0123456789.eE".IndexOf(json[position]) >= 0) position++;
            into.type = Type.NUMBER;
            into.n = double.Parse(json.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            into.i = (long)into.n;
        }
    }

    static bool Word(string json, ref int position, string word)
    {
        if (string.CompareOrdinal(json, position, word, 0, word.Length) != 0) return false;
        position += word.Length;
        return true;
    }

    static void Expect(string json, ref int position, char c)
    {
        if (json[position] != c) throw new FormatException("Expected '" + c + "' at " + position + ".");
        position++;
    }

    static string ParseString(string json, ref int position)
    {
        Expect(json, ref position, '"');
        StringBuilder builder = new StringBuilder();
        while (json[position] != '"')
        {
            char c = json[position++];
            if (c != '\\')
            {
                builder.Append(c);
                continue;
            }
            char escaped = json[position++];
            switch (escaped)
            {
                case 'n': builder.Append('\n'); break;
                case 'r': builder.Append('\r'); break;
                case 't': builder.Append('\t'); break;
                case 'b': builder.Append('\b'); break;
                case 'f': builder.Append('\f'); break;
                case 'u':
                    builder.Append((char)Convert.ToInt32(json.Substring(position, 4), 16));
                    position += 4;
                    break;
                default: builder.Append(escaped); break;
            }
        }
        position++;
        return builder.ToString();
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Unity's part, and no more: builds the scene, runs the frame loop, takes commands as the
/// player's taps and prints the screen as text.
/// </summary>
public class Host
{
    /// <summary>The game time that runs after each command.</summary>
    public const float StepSeconds = 0.5f;

    Dictionary<TextMeshProUGUI, string> shown = new Dictionary<TextMeshProUGUI, string>();
    readonly string server;

    /// <summary>
    /// A host whose game reaches the publisher's services at the server's address (by default the
    /// environment variable PUBLISHER_SERVER), or, with none, at their own addresses.
    /// </summary>
    public Host(string server = null)
    {
        this.server = server ?? Environment.GetEnvironmentVariable("PUBLISHER_SERVER");
    }

    /// <summary>Builds the scene, lets the game start and gains focus; gives the first screen.</summary>
    public string Start()
    {
        Scene.Build();
        if (!string.IsNullOrEmpty(server))
        {
            foreach (Route route in Pops.routes.Keys.ToList())
            {
                Pops.routes[route] = server.TrimEnd('/') + new Uri(Pops.routes[route]).PathAndQuery;
            }
        }
        Engine.Run(2f);
        WaitForNetwork();
        Engine.Broadcast("OnApplicationFocus", true);
        string stories = string.Join(", ", ResourceController.instance.GetStories().Select(s => s.Name + " \"" + s.data.title + "\""));
        return "stories: " + stories + "\n" + Screen();
    }

    /// <summary>The game is closing.</summary>
    public void Stop()
    {
        Engine.Broadcast("OnApplicationQuit");
    }

    /// <summary>
    /// Runs one command, then some game time, and gives the screen:
    /// Type.Method [args] | click NAME [N] | key KEY | wait SECONDS
    /// </summary>
    public string Execute(string line)
    {
        List<string> words = Regex.Matches(line.Trim(), "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToList();
        if (words.Count == 0 || words[0].StartsWith("#")) return string.Empty;
        string result = string.Empty;
        try
        {
            result = Run(words);
        }
        catch (Exception e)
        {
            Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            Console.Error.WriteLine(cause);
            return "error: " + cause.Message + "\n";
        }
        if (words[0] != "wait") Engine.Run(StepSeconds);
        WaitForNetwork();
        return result + Screen();
    }

    /// <summary>The network answers in wall-clock time: frames go on, a little slower, until it has (10 seconds at most).</summary>
    static void WaitForNetwork()
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (Engine.NetworkBusy && DateTime.Now < end)
        {
            System.Threading.Thread.Sleep(10);
            Engine.Frame();
        }
    }

    string Run(List<string> words)
    {
        switch (words[0])
        {
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return string.Empty;
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                return string.Empty;
            case "click":
                Click(words[1], words.Count > 2 ? int.Parse(words[2]) : 1);
                return string.Empty;
        }
        int dot = words[0].IndexOf('.');
        if (dot < 0) throw new ArgumentException("unknown command " + words[0]);
        object returned = Call(words[0].Substring(0, dot), words[0].Substring(dot + 1), words.Skip(1).ToList());
        return returned == null ? string.Empty : "=> " + returned + "\n";
    }

    /// <summary>Clicks the Nth clickable button named so, or else taps the Nth object named so that takes pointer clicks.</summary>
    static void Click(string name, int n)
    {
        Button[] buttons = Clickable().Where(b => b.name == name).ToArray();
        if (buttons.Length >= n)
        {
            buttons[n - 1].onClick.Invoke();
            return;
        }
        IPointerClickHandler[] tappable = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Where(c => c.name == name && c.enabled && c is IPointerClickHandler).Cast<IPointerClickHandler>().ToArray();
        if (tappable.Length < n) throw new ArgumentException("nothing named " + name + (n > 1 ? " " + n : string.Empty) + " to click");
        tappable[n - 1].OnPointerClick(new PointerEventData());
    }

    static IEnumerable<Button> Clickable()
    {
        return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.enabled && b.IsInteractable());
    }

    /// <summary>Calls a public method of the scene's component of that type, as a button or slider would.</summary>
    static object Call(string typeName, string methodName, List<string> args)
    {
        MonoBehaviour component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == typeName);
        if (component == null) throw new ArgumentException("no " + typeName + " in the scene");
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length >= args.Count
                && m.GetParameters().Count(p => !p.IsOptional) <= args.Count);
        if (method == null) throw new ArgumentException("no " + typeName + "." + methodName + " taking " + args.Count + " arguments");
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            values[i] = i < args.Count ? Convert(component, args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }
        object returned = method.Invoke(component, values);
        IEnumerator routine = returned as IEnumerator;
        if (routine == null) return returned;
        component.StartCoroutine(routine);
        return null;
    }

    /// <summary>An argument naming a field of the component passes the field's value.</summary>
    static object Convert(MonoBehaviour component, string arg, Type type)
    {
        FieldInfo field = component.GetType().GetField(arg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null && type.IsAssignableFrom(field.FieldType)) return field.GetValue(component);
        if (type.IsEnum) return Enum.Parse(type, arg);
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The current view, the texts that appeared or changed since last time, and the buttons that can be clicked now.</summary>
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.Append("view: ").Append(CurrentView()).Append('\n');
        Dictionary<TextMeshProUGUI, string> now = new Dictionary<TextMeshProUGUI, string>();
        foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>())
        {
            string plain = Plain(text.text);
            if (plain.Length == 0) continue;
            now[text] = plain;
            string before;
            if (!shown.TryGetValue(text, out before) || before != plain) screen.Append("  ").Append(PathOf(text.transform)).Append(": ").Append(plain).Append('\n');
        }
        shown = now;
        List<string> buttons = Clickable().Select(b => b.name + Label(b)).ToList();
        screen.Append("buttons: ").Append(buttons.Count == 0 ? "-" : string.Join(", ", buttons)).Append('\n');
        return screen.ToString();
    }

    static string CurrentView()
    {
        ViewController views = ViewController.instance;
        if (views == null) return "-";
        foreach (FieldInfo field in typeof(ViewController).GetFields())
        {
            View view = field.GetValue(views) as View;
            if (view != null && views.IsInView(view)) return field.Name;
        }
        return "-";
    }

    static string Label(Button button)
    {
        TextMeshProUGUI label = button.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => Plain(t.text).Length > 0);
        return label == null ? string.Empty : " \"" + Plain(label.text) + "\"";
    }

    static string Plain(string text)
    {
        return Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Trim().Replace("\n", " / ");
    }

    static string PathOf(Transform transform)
    {
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent) path = parent.name + "/" + path;
        return path;
    }
}

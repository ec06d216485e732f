using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A fresh run of the host's scene for each test, saving in a folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>Where the game finds the publisher's services: by default a loopback port where nothing answers.</summary>
    protected string server = "http://127.0.0.1:1";
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "story-test-" + Guid.NewGuid().ToString("N"));
    protected Host host;

    protected GameTest()
    {
        Engine.Reset();
        Application.persistentDataPath = saveFolder;
        host = new Host(server);
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
    }

    /// <summary>Ends this run of the game and starts a second one on the same save folder.</summary>
    protected string Restart()
    {
        host.Stop();
        Engine.Reset();
        host = new Host(server);
        return host.Start();
    }

    /// <summary>Runs game time until the condition holds, failing after maxSeconds.</summary>
    protected static void RunUntil(Func<bool> condition, float maxSeconds = 120f)
    {
        for (float t = 0; !condition(); t += Engine.DeltaTime)
        {
            Assert.True(t < maxSeconds, "timed out");
            Engine.Frame();
        }
    }

    /// <summary>Runs a host command, which must not fail.</summary>
    protected string Do(string command)
    {
        string screen = host.Execute(command);
        Assert.DoesNotContain("error:", screen);
        return screen;
    }

    /// <summary>Starts the game and a new game from the menu.</summary>
    protected void NewGame()
    {
        host.Start();
        Do("StoryController.OnClickNewStory");
    }

    /// <summary>Taps to type once the reply is due, and sends it once it is written.</summary>
    protected void Reply()
    {
        RunUntil(() => Clickable("tapToTypeButton"));
        Do("click tapToTypeButton");
        RunUntil(() => Clickable("sendButton"));
        Do("click sendButton");
    }

    /// <summary>Taps to type once the choices are due, picks the Nth and confirms it.</summary>
    protected void Choose(int n)
    {
        RunUntil(() => Clickable("tapToTypeButton"));
        Do("click tapToTypeButton");
        RunUntil(() => Texts("inputChoiceButtonPrefab(Clone)").Length > 0 && Texts("inputChoiceButtonPrefab(Clone)").All(t => t != ""));
        Do("click inputChoiceButtonPrefab(Clone) " + n);
        Do("Chat.ConfirmChoice");
    }

    /// <summary>Plays chapter one to its victory and, unless told not to, begins chapter two.</summary>
    protected void WinChapterOne(bool nextChapter = true)
    {
        NewGame();
        Reply();
        Choose(1);
        Reply();
        RunUntil(() => Clickable("victoryButton"));
        Do("click victoryButton");
        if (nextChapter) Do("StoryController.NextChapter");
    }

    /// <summary>Takes the picture once it is asked for, and sends it.</summary>
    protected void SendPicture()
    {
        RunUntil(() => Clickable("takePictureButton"));
        Do("click takePictureButton");
        RunUntil(() => Clickable("sendImageButton"));
        Do("click sendImageButton");
    }

    /// <summary>The chat bubbles shown, oldest first.</summary>
    protected static ChatMessageHelper[] BubbleObjects()
    {
        return Chat.instance.chatContent.GetComponentsInChildren<ChatMessageHelper>().Where(b => b.gameObject.name.StartsWith("chatMessage")).ToArray();
    }

    /// <summary>The texts of the chat bubbles shown, oldest first.</summary>
    protected static string[] Bubbles()
    {
        return BubbleObjects().Select(b => string.Join(" ", b.container.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text))).ToArray();
    }

    /// <summary>What the action prints on standard output.</summary>
    protected static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    protected static bool Clickable(string name)
    {
        return UnityEngine.Object.FindObjectsOfType<Button>().Any(b => b.name == name && b.IsInteractable());
    }

    protected static string[] Texts(string objectName)
    {
        return UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.name == objectName).Select(t => t.text).ToArray();
    }
}

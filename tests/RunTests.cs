/*
 * Checks the start of a run: the menu lists both chapters with no continue button. A new game
 * opens Izzy's chat and plays her opening bubbles until the player has to reply.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : GameTest
{
    [Fact]
    public void StartShowsTheMenuWithBothChaptersAndNoContinue()
    {
        string screen = host.Start();

        Assert.Contains("stories: chapter1 \"The Blackout\", chapter2 \"The Morning After\"", screen);
        Assert.Contains("view: viewMenuStart", screen);
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewMenuStart));
        Assert.False(((ViewMenuStart)ViewController.instance.viewMenuStart).continueButton.gameObject.activeSelf);
        Assert.DoesNotContain("continueButton", screen);
    }

    [Fact]
    public void NewGamePlaysIzzysFirstBubblesUntilYourReplyIsDue()
    {
        host.Start();
        string screen = Do("StoryController.OnClickNewStory");

        Assert.Contains("view: viewChat", screen);
        Assert.True(Contacts.instance.HasContact("izzy"));
        Assert.Contains("Chat/chatContent/chatWritePrefab(Clone): Izzy", screen);

        // tapToTypeButton becomes clickable when the player's reply is due. By then exactly two
        // bubbles, both stamped 7:23 pm, have been shown.
        RunUntil(() => Clickable("tapToTypeButton"));
        ChatMessageHelper[] bubbles = BubbleObjects();
        Assert.Equal(new[] { "Izzy", "Izzy" }, bubbles.Select(b => b.name.text));
        Assert.Equal(new[] { "7:23 pm", "7:23 pm" }, bubbles.Select(b => b.time.text));
        Assert.Equal(new[] { "Hey, are you still up?", "Something weird is going on outside." }, Texts("tmpPrefab(Clone)"));
        Assert.Equal("7:23 pm", Chat.instance.time.text);
    }
}

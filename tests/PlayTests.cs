/*
 * Plays the story through host commands and checks the chat, the effects that action tags switch
 * on, and the checkpoints and save file behind them. Most tests chain GameTest's NewGame, Reply,
 * Choose, WinChapterOne and SendPicture. Each of these waits for its button before clicking, so
 * they must come in the order the story asks. The save tests write checkpoints straight through
 * GameController and then call Restart, which starts a new host on the same save folder. Chapter,
 * Variables and Exists read the running game's stories, variables and objects.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using OrbCreationExtensions;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    /// <summary>
    /// Chapters are numbered from 1 here, while GetStories is indexed from 0.
    /// </summary>
    static Story Chapter(int n)
    {
        return ResourceController.instance.GetStories()[n - 1];
    }

    /// <summary>
    /// These are the current story's variables; GetHashtable, GetBool and GetString on them come
    /// from OrbCreationExtensions.
    /// </summary>
    static Hashtable Variables()
    {
        return StoryController.instance.GetCurrentVariables();
    }

    /// <summary>
    /// True when any Transform that FindObjectsOfType returns has this name, so spawned prefabs are
    /// found by their (Clone) names.
    /// </summary>
    static bool Exists(string name)
    {
        return GameObject.FindObjectsOfType<Transform>().Any(t => t.name == name);
    }

    [Fact]
    public void ReplyIsTypedSentAndShownAndAVoiceReplyIsRecorded()
    {
        NewGame();
        RunUntil(() => Clickable("tapToTypeButton"));
        Transform tapToType = Chat.instance.tapToTypeButton.transform;
        // The first reply is typed, so the tap button shows the Write icon, not Speech.
        Assert.True(tapToType.Find("ButtonImage/Write").gameObject.activeSelf);
        Assert.False(tapToType.Find("ButtonImage/Speech").gameObject.activeSelf);

        Do("click tapToTypeButton");
        Assert.True(Chat.instance.inputArea.activeSelf);
        // The input opens at once, but sending stays blocked until the reply has been typed out.
        Assert.False(Clickable("sendButton"));
        RunUntil(() => Clickable("sendButton"));
        Assert.Equal("Yes. What is going on?", Texts("tmpPrefab(Clone)").Last());
        Do("click sendButton");
        // The sent text becomes the newest bubble, credited to you.
        Assert.Equal("Yes. What is going on?", Bubbles().Last());
        Assert.Equal("you", BubbleObjects().Last().name.text);
        RunUntil(() => Bubbles().Last() == "The lights just went out on the whole street.");

        Choose(1);
        RunUntil(() => Clickable("tapToTypeButton"));
        // After the first choice the next reply is spoken, so the icons swap.
        Assert.True(tapToType.Find("ButtonImage/Speech").gameObject.activeSelf);
        Assert.False(tapToType.Find("ButtonImage/Write").gameObject.activeSelf);
        Do("click tapToTypeButton");
        VoiceHelper voice = Chat.instance.voiceHelper;
        Assert.Equal(1f, voice.canvasGroup.alpha);
        // Tapping opens the recorder fully shown with nrOfLines spawned lines. Sending hides it
        // and posts the reply as a bubble.
        Assert.Equal(voice.nrOfLines, voice.spectrum.transform.childCount);
        RunUntil(() => Clickable("sendButton"));
        Do("click sendButton");
        Assert.Equal(0f, voice.canvasGroup.alpha);
        Assert.Equal("I am here. Be careful.", Bubbles().Last());
    }

    [Fact]
    public void ChoicesBecomeButtonsTheConfirmedOnePlaysAndAnAutolinkGoesOnByItself()
    {
        NewGame();
        Reply();
        RunUntil(() => Clickable("tapToTypeButton"));
        Do("click tapToTypeButton");
        // Both choice texts must be filled in, not just their buttons present.
        RunUntil(() => Texts("inputChoiceButtonPrefab(Clone)").Length == 2 && Texts("inputChoiceButtonPrefab(Clone)").All(t => t != ""));
        Assert.Equal("Let me think...", Texts("tmpPrefab(Clone)").Last());
        Assert.Equal(new[] { "...Go and look", "...Tell her to stay inside" }, Texts("inputChoiceButtonPrefab(Clone)"));
        // Confirming is blocked until a choice is picked.
        Assert.False(Clickable("makeChoiceButton"));

        Do("click inputChoiceButtonPrefab(Clone) 2");
        Assert.True(Clickable("makeChoiceButton"));
        Do("Chat.ConfirmChoice");
        RunUntil(() => Bubbles().Last() == "Fine. Then I will go alone.");
        // After the second choice plays, no choice buttons remain.
        Assert.Empty(Texts("inputChoiceButtonPrefab(Clone)"));

        // The engine is reset and a new host is built without stopping the old one. WinChapterOne
        // then starts the new host and plays from a new game.
        Engine.Reset();
        host = new Host(server);
        WinChapterOne();
        SendPicture();
        RunUntil(() => Variables().GetHashtable("$contact_sam").GetBool("identified"));
        // No click follows SendPicture, so the autolink alone must have taken the story to the sam
        // passage. That passage is the last link in the current checkpoint's history.
        Assert.Equal("sam", GameController.instance.GetCurrentCheckPoint().history.passageLinks.Last().Name);
    }

    [Fact]
    public void PictureReplyIsTakenSentShownAndKeptInTheCameraRoll()
    {
        WinChapterOne();
        RunUntil(() => Clickable("takePictureButton"));
        // While a picture is asked for, the typing button is not available.
        Assert.False(Clickable("tapToTypeButton"));
        Do("click takePictureButton");
        RunUntil(() => Clickable("sendImageButton"));
        Assert.True(Chat.instance.sendImagePanel.activeSelf);
        // The send panel holds exactly one picture.
        Assert.Equal(1, Chat.instance.sendImagePictureArea.transform.childCount);

        Do("click sendImageButton");
        Assert.False(Chat.instance.sendImagePanel.activeSelf);
        ChatMessageHelper picture = BubbleObjects().Last();
        Assert.NotNull(picture.container.GetComponentsInChildren<ImageFullscreenHelper>().SingleOrDefault());
        Do("ViewController.ChangeView viewCameraRoll");
        // The sent picture also appears in the camera roll as the street_thumb sprite.
        Assert.Contains(CameraRollController.instance.container.GetComponentsInChildren<UnityEngine.UI.Image>(), i => i.sprite != null && i.sprite.name == "street_thumb");
    }

    [Fact]
    public void ActionTagsDoWhatPlayActionSays()
    {
        NewGame();
        Chat chat = Chat.instance;
        // All of these hold straight after NewGame with no frame run, so the opening passage's
        // action tags take effect as it starts.
        Assert.Equal("NightNet", chat.location.text);
        Assert.Equal("New network carrier: NightNet", ChatNotification.instance.message.text);
        Assert.Equal("7:22pm", chat.time.text);
        Assert.Equal("icon_dusk", chat.dayNightIcon.sprite.name);
        Assert.True(SoundController.instance.effectLoop.isPlaying);
        Assert.Equal("rain_loop", SoundController.instance.effectLoop.clip.name);
        Assert.True(chat.rain.gameObject.activeSelf);
        // The rain effect is also recorded as the variable effect_rain.
        Assert.Equal(true, Variables()["effect_rain"]);
        Assert.True(Exists("chatWritePrefab(Clone)"));

        Reply();
        // After the reply a death checkpoint exists; the erase prefab then shows Izzy and
        // disappears again.
        RunUntil(() => GameController.instance.GetDeathCheckpoint() != null);
        RunUntil(() => Exists("chatErasePrefab(Clone)"));
        Assert.Equal("Izzy", Texts("chatErasePrefab(Clone)").Single());
        RunUntil(() => !Exists("chatErasePrefab(Clone)"));

        Choose(1);
        Reply();
        // The shatter plays with the glass_break sound, and afterwards the rain, the shatter and
        // the sound loop all end.
        RunUntil(() => chat.shatter.activeSelf);
        RunUntil(() => SoundController.instance.effect.lastOneShot != null && SoundController.instance.effect.lastOneShot.name == "glass_break");
        RunUntil(() => !chat.rain.gameObject.activeSelf);
        Assert.False(chat.shatter.activeSelf);
        RunUntil(() => !SoundController.instance.effectLoop.isPlaying);

        RunUntil(() => Clickable("victoryButton"));
        Do("click victoryButton");
        Do("StoryController.NextChapter");
        // NextChapter fires the intro's show trigger exactly once, and the fade to black carries
        // the chapter's caption.
        Assert.Equal(new[] { "show" }, chat.intro.animator.triggers);
        Assert.Equal("The next morning", chat.fadeToBlack.message.text);
        RunUntil(() => ChatNotification.instance.message.text == "Battery at 10 percent");
        RunUntil(() => chat.time.text == "8:05am");
        Assert.Equal("icon_day", chat.dayNightIcon.sprite.name);
        SendPicture();
        RunUntil(() => ChatNotification.instance.message.text == "Message recieved from unknown contact.");
        // The newest contact reads Unknown when the first notification shows, and Sam after the
        // second.
        Assert.Equal("Unknown", Contacts.instance.contacts.Last().GetComponent<ContactHelper>().name.text);
        RunUntil(() => ChatNotification.instance.message.text == "Sam was added to your contacts.");
        Assert.Equal("Sam", Contacts.instance.contacts.Last().GetComponent<ContactHelper>().name.text);
    }

    [Fact]
    public void BloodAndFakeDeathShowAndGameOverResumesFromTheCheckpoint()
    {
        NewGame();
        Reply();
        Choose(2);
        // Choice 2 leads to the fake death, shown with blood and flagged in effect_fakedeath.
        RunUntil(() => Chat.instance.fakeDeath.activeSelf);
        Assert.True(Chat.instance.blood.gameObject.activeSelf);
        Assert.Equal(true, Variables()["effect_fakedeath"]);
        Choose(1);
        RunUntil(() => ViewController.instance.IsInView(ViewController.instance.viewGameoverScreen));

        // Loading the death checkpoint returns to the chat before the fatal choice. The death flag
        // and $history are gone and the three bubbles up to the reply are restored, so choice 1
        // can now be taken.
        Do("StoryController.LoadDeathCheckpoint");
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewChat));
        Assert.False(Variables().ContainsKey("effect_fakedeath"));
        Assert.False(Variables().ContainsKey("$history"));
        Assert.False(Chat.instance.fakeDeath.activeSelf);
        Assert.Equal(new[] { "Hey, are you still up?", "Something weird is going on outside.", "Yes. What is going on?" }, Bubbles());
        Choose(1);
        RunUntil(() => Bubbles().Last() == "Okay. Send me a voice note so I know you are there.");

        // With the death checkpoint cleared, the same command starts the chapter from an empty
        // chat whose first bubble arrives later.
        GameController.instance.NullifyDeathCheckpoint();
        Do("StoryController.LoadDeathCheckpoint");
        Assert.Empty(Bubbles());
        RunUntil(() => Bubbles().Length == 1);
        Assert.Equal("Hey, are you still up?", Bubbles()[0]);
    }

    [Fact]
    public void VictoryShowsTheVictoryScreenAndNextChapterCarriesTheVariables()
    {
        NewGame();
        Reply();
        Choose(1);
        Reply();
        RunUntil(() => Clickable("victoryButton"));
        // Mid-game the victory button reads Continue.
        Assert.Equal("Continue", Texts("victoryButton").Single());
        Do("click victoryButton");
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewVictoryScreen));
        // Winning marks the chapter1 checkpoint COMPLETED.
        Assert.Equal(StoryStatus.COMPLETED, GameController.instance.GetCheckPoint("chapter1").status);

        Do("StoryController.NextChapter");
        Assert.Equal("chapter2", StoryController.instance.GetCurrentStory().Name);
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewChat));
        // Chapter two starts with the contact, carrier and choice history from chapter one; look
        // is set because choice 1 was taken.
        Assert.Equal("Izzy", Variables().GetHashtable("$contact_izzy").GetString("name"));
        Assert.Equal("NightNet", Variables()["$isp"]);
        Assert.True(Variables().GetHashtable("$history").GetBool("look"));
        Assert.Equal(StoryStatus.READING, GameController.instance.GetCheckPoint("chapter2").status);
    }

    [Fact]
    public void GameCompleteShowsTheEndThenTheCompletedScreenAndResetGoesBackToTheMenu()
    {
        WinChapterOne();
        SendPicture();
        RunUntil(() => Clickable("victoryButton"));
        // On the last chapter the button reads The End and leads to the completed-game view.
        Assert.Equal("The End", Texts("victoryButton").Single());

        Do("click victoryButton");
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewCompletedGame));
        Assert.True(GameController.instance.HasCompleted());
        Assert.True(Chat.instance.theEndButton.gameObject.activeSelf);
        Assert.Equal(StoryStatus.COMPLETED, GameController.instance.GetCheckPoint("chapter2").status);
        // Going back to chat and clicking the button again lands on the completed view once more.
        Do("ViewController.ChangeView viewChat");
        Do("click victoryButton");
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewCompletedGame));

        // ResetGame returns to the menu on chapter1, hides Continue and makes chapter2 AVAILABLE
        // again.
        Do("GameController.ResetGame");
        Assert.True(ViewController.instance.IsInView(ViewController.instance.viewMenuStart));
        Assert.Equal("chapter1", StoryController.instance.GetCurrentStory().Name);
        Assert.False(((ViewMenuStart)ViewController.instance.viewMenuStart).continueButton.gameObject.activeSelf);
        Assert.Equal(StoryStatus.AVAILABLE, GameController.instance.GetCheckPoint("chapter2").status);

        Restart();
        // After a restart, ContinueStory still starts chapter1 from its first bubble.
        Do("StoryController.ContinueStory");
        Assert.Equal("chapter1", StoryController.instance.GetCurrentStory().Name);
        RunUntil(() => Bubbles().Length == 1);
        Assert.Equal("Hey, are you still up?", Bubbles()[0]);
    }

    [Fact]
    public void ProgressIsSavedAndASecondRunContinuesWhereTheFirstStopped()
    {
        NewGame();
        Reply();
        RunUntil(() => GameController.instance.GetDeathCheckpoint() != null);
        // The save file is on disk by the time the death checkpoint is set.
        Assert.True(File.Exists(Path.Combine(saveFolder, "game_25.dat")));

        string screen = Restart();
        // The second run's start screen offers the continue button.
        Assert.Contains("continueButton", screen);
        Do("StoryController.ContinueStory");
        // Continuing restores the three bubbles, the rain sound and effect, and the carrier. The
        // story then goes on to five bubbles.
        Assert.Equal(new[] { "Hey, are you still up?", "Something weird is going on outside.", "Yes. What is going on?" }, Bubbles());
        Assert.True(SoundController.instance.effectLoop.isPlaying);
        Assert.Equal("rain_loop", SoundController.instance.effectLoop.clip.name);
        Assert.True(Chat.instance.rain.gameObject.activeSelf);
        Assert.Equal("NightNet", Chat.instance.location.text);
        RunUntil(() => Bubbles().Last() == "Should I go and look?");
        Assert.Equal(5, Bubbles().Length);
    }

    [Fact]
    public void ContinuingAFinishedGameStartsANewOne()
    {
        host.Start();
        // A COMPLETED chapter2 checkpoint is enough for the next run to show Continue.
        GameController.instance.SaveCheckPoint(Chapter(2), new History(), new Hashtable(), StoryStatus.COMPLETED);
        Restart();
        Assert.True(((ViewMenuStart)ViewController.instance.viewMenuStart).continueButton.gameObject.activeSelf);

        Do("StoryController.ContinueStory");
        // Continuing a finished game starts chapter1 over from its first bubble.
        Assert.Equal("chapter1", StoryController.instance.GetCurrentStory().Name);
        RunUntil(() => Bubbles().Length == 1);
        Assert.Equal("Hey, are you still up?", Bubbles()[0]);
    }

    [Fact]
    public void CheckpointChainFollowsNextChapterBothWaysAndResetClearsTheLaterOnes()
    {
        host.Start();
        GameController game = GameController.instance;
        CheckPoint one = game.GetCheckPoint("chapter1");
        CheckPoint two = game.GetCheckPoint("chapter2");
        // A fresh game's chain is chapter1 alone, with no next checkpoint.
        Assert.Equal(new[] { one }, game.GetCheckPointHistory());
        Assert.Null(game.GetNextCheckPoint("chapter1"));

        // Linking chapter1 to chapter2 and making two READING with one bubble puts two in the
        // chain. The chain is then walkable both ways, and chapter1 has no previous checkpoint.
        one.history.nextChapter = "chapter2";
        two.status = StoryStatus.READING;
        two.history.bubbles.Add(new Bubble("[bubble izzy 8:05am]"));
        game.SaveDeathCheckPoint(Chapter(2), two.history, new Hashtable(), StoryStatus.READING);
        Assert.Equal(new[] { one, two }, game.GetCheckPointHistory());
        Assert.Same(two, game.GetNextCheckPoint("chapter1"));
        Assert.Same(one, game.GetPreviousCheckPoint("chapter2"));
        Assert.Null(game.GetPreviousCheckPoint("chapter1"));

        // Resetting to chapter1 keeps its link but sets two back to AVAILABLE with no bubbles and
        // drops the death checkpoint.
        game.ResetToChapter("chapter1");
        Assert.Equal("chapter2", one.history.nextChapter);
        Assert.Equal(StoryStatus.AVAILABLE, two.status);
        Assert.Empty(two.history.bubbles);
        Assert.Null(game.GetDeathCheckpoint());

        // A chapter that names itself as next makes the chain walk throw.
        one.history.nextChapter = "chapter1";
        Assert.Throws<Exception>(() => game.GetCheckPointHistory());
    }

    [Fact]
    public void SaveFileIsReadBackByTheNextRun()
    {
        host.Start();
        History history = new History();
        history.currentFrame = 4;
        history.nextChapter = "chapter2";
        history.bubbles.Add(new Bubble("[bubble izzy 7:23pm]") { message = "Hey" });
        Hashtable variables = new Hashtable { { "$trust", 2 }, { "$contact_izzy", new Hashtable { { "identified", true } } } };
        // Both checkpoints and the completed flag are saved here and read back by the next run.
        GameController.instance.SaveCheckPoint(Chapter(1), history, variables, StoryStatus.COMPLETED);
        GameController.instance.SaveDeathCheckPoint(Chapter(1), history, variables, StoryStatus.READING);
        GameController.instance.CompletedGame();

        Restart();
        CheckPoint read = GameController.instance.GetCurrentCheckPoint();
        Assert.Equal("chapter1", read.story.Name);
        Assert.Equal(StoryStatus.COMPLETED, read.status);
        Assert.Equal((4, "chapter2", "Hey"), (read.history.currentFrame, read.history.nextChapter, read.history.bubbles[0].message));
        Assert.Equal(2, read.variables["$trust"]);
        Assert.True(read.variables.GetHashtable("$contact_izzy").GetBool("identified"));
        Assert.Equal(4, GameController.instance.GetDeathCheckpoint().history.currentFrame);
        Assert.True(GameController.instance.HasCompleted());
        // The read checkpoint's story is the same instance as the loaded chapter 1, not a separate
        // one.
        Assert.Same(Chapter(1), read.story);
    }

    [Fact]
    public void ContinueStoryPlaysThePassageOfTheLastLinkFromTheSavedFrame()
    {
        host.Start();
        History history = new History();
        history.passageLinks.Add(new PassageLink("[[Tell her to stay inside|stay]]"));
        history.currentFrame = 3;
        history.activeContact = "izzy";
        Hashtable variables = new Hashtable { { "$contact_izzy", new Hashtable { { "name", "Izzy" }, { "identified", true }, { "portrait", "izzy" } } } };
        GameController.instance.SaveCheckPoint(Chapter(1), history, variables, StoryStatus.READING);
        // LoadLastCheckpoint picks up the checkpoint just saved, so ContinueStory plays the stay
        // passage from frame 3.
        StoryController.instance.LoadLastCheckpoint();

        Do("StoryController.ContinueStory");
        RunUntil(() => Chat.instance.fakeDeath.activeSelf);
        // That passage reaches the fake death, and no bubbles show because the saved history has
        // none.
        Assert.Empty(Bubbles());
    }

    [Fact]
    public void HistoryRendersOnlyTheNewestBubblesOfAContactPastTheCap()
    {
        host.Start();
        History history = new History();
        for (int i = 1; i <= 4; i++) history.bubbles.Add(new Bubble("[bubble izzy 7:2" + i + "pm]") { message = "m" + i });
        history.activeContact = "izzy";
        history.currentFrame = 99;
        Hashtable variables = new Hashtable { { "$contact_izzy", new Hashtable { { "name", "Izzy" }, { "identified", true }, { "portrait", "izzy" } } } };
        GameController.instance.SaveCheckPoint(Chapter(1), history, variables, StoryStatus.READING);
        StoryController.instance.LoadLastCheckpoint();
        // The cap is set after loading but before continuing, so it applies when the saved bubbles
        // render.
        Chat.instance.maxBubbles = 2;

        Do("StoryController.ContinueStory");
        // Of the four bubbles only the newest two render, and the button to load older ones
        // appears.
        Assert.Equal(new[] { "m3", "m4" }, Bubbles());
        Assert.True(Chat.instance.loadOldMessagesButton.activeSelf);
    }
}

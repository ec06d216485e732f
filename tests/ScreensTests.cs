/*
 * Drives the game's screens through the base test's helpers: Do sends commands, clicks and keys,
 * RunUntil advances time, and Bubbles reads the chat. The tests check contacts and chat history,
 * the chapters screen, the camera roll and full-screen image, options that persist across a
 * restart, view navigation and its back history, web links, and sound routing and volumes. The
 * Contact, Order and InView helpers read the live Contacts and ViewController singletons, so they
 * only make sense after the host has started.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScreensTests : GameTest
{
    static ContactHelper Contact(string name)
    {
        // name2contact is read through a cast to GameObject, and the contact's ContactHelper is
        // returned from it.
        return ((GameObject)Contacts.instance.name2contact[name]).GetComponent<ContactHelper>();
    }

    static string[] Order()
    {
        // The order is the displayed contact order with the "contact_" prefix removed, so
        // "contact_izzy" becomes "izzy".
        return Contacts.instance.contacts.Select(c => c.name.Substring("contact_".Length)).ToArray();
    }

    static bool InView(View view)
    {
        return ViewController.instance.IsInView(view);
    }

    [Fact]
    public void ContactsFollowTheStorySwitchTheChatAndShowTheLogTheListTheBioAndOldMessages()
    {
        WinChapterOne(false);
        // With maxBubbles set to 4, chapter two first shows only 4 of its 8 bubbles. Loading 50
        // older messages brings in the other 4 and hides the button, because none remain.
        Chat.instance.maxBubbles = 4;
        Do("StoryController.NextChapter");
        Assert.Equal(4, Bubbles().Length);
        Assert.True(Chat.instance.loadOldMessagesButton.activeSelf);
        Do("Chat.LoadOldMessages 50");
        Assert.Equal(8, Bubbles().Length);
        Assert.False(Chat.instance.loadOldMessagesButton.activeSelf);

        RunUntil(() => Clickable("takePictureButton"));
        // Izzy's write notification shows while the player's picture reply is due and clears once
        // the picture is sent.
        Assert.True(Contact("izzy").writeNotificationImage.gameObject.activeSelf);
        Do("click takePictureButton");
        RunUntil(() => Clickable("sendImageButton"));
        Do("click sendImageButton");
        Assert.False(Contact("izzy").writeNotificationImage.gameObject.activeSelf);
        RunUntil(() => Contacts.instance.HasContact("sam") && Contact("sam").notificationImage.gameObject.activeSelf);
        Assert.Equal(new[] { "izzy", "sam" }, Order());
        // With only izzy and sam listed, the expand button is not interactable.
        Assert.False(ExpandContacts.instance.button.IsInteractable());
        RunUntil(() => Contact("sam").writingAnimation.activeSelf);

        // Opening Sam's chat puts Sam first and clears Sam's notification. The new group then
        // takes second place with a notification of its own.
        Do("click contact_sam");
        Assert.Equal("Sam", Header.instance.name.text);
        Assert.Equal(new[] { "sam", "izzy" }, Order());
        Assert.False(Contact("sam").notificationImage.gameObject.activeSelf);
        RunUntil(() => Contacts.instance.HasContact("streetgroup"));
        Assert.Equal(new[] { "sam", "streetgroup", "izzy" }, Order());
        Assert.True(Contact("streetgroup").notificationImage.gameObject.activeSelf);

        // Two toggles fire expand and then contract. By now the button is interactable, unlike
        // earlier with two contacts.
        Do("ExpandContacts.Toggle");
        Do("ExpandContacts.Toggle");
        Assert.True(ExpandContacts.instance.button.IsInteractable());
        Assert.Equal(new[] { "expand_contacts", "contract_contacts" }, ExpandContacts.instance.animator.triggers);

        Do("Header.ToggleBio");
        Assert.Equal("Lives across the street.", Header.instance.bioText.text);
        Do("click contact_streetgroup");
        // A group chat shows its members in the header. Opening the log replaces them with
        // "Message\nlog".
        Assert.Equal("Izzy+\nSam+\nYou", Header.instance.groupName.text);
        Do("Header.ToggleBio");
        Do("Chat.ToggleLog");
        Assert.Equal("Message\nlog", Header.instance.groupName.text);
        Do("Header.ToggleBio");
        // Across these bio toggles the header animator records a single "expand" trigger.
        Assert.Equal(new[] { "expand" }, Header.instance.animator.triggers);

        // The log view holds messages from every contact. Toggling the log off shows only the open
        // group chat's one message.
        string[] everyone = Bubbles();
        Assert.Contains("Morning. Did you see the street last night?", everyone);
        Assert.Contains("It is Sam from number twelve.", everyone);
        Assert.Contains("I made a group so we can all keep an eye on the street.", everyone);
        Do("Chat.ToggleLog");
        Assert.Equal(new[] { "I made a group so we can all keep an eye on the street." }, Bubbles());
    }

    [Fact]
    public void ChaptersScreenListsTheChaptersAndRestartsFromOneOnlyOnceConfirmed()
    {
        host.Start();
        Do("ViewController.ChangeView viewOptions");
        string screen = Do("ViewController.ChangeView viewChapters");
        Assert.Contains("chapterPrefab(Clone): The Blackout", screen);
        Assert.Contains("chapterPrefab(Clone)/Description: Daylight, a photo of the street, and a stranger who saw it all.", screen);
        Button[] chapters = ChaptersController.instance.container.GetComponentsInChildren<Button>();
        // Only the first chapter's button is interactable at the start.
        Assert.Equal(new[] { true, false }, chapters.Select(b => b.interactable));

        Do("click chapterPrefab(Clone)");
        Assert.True(ModalController.instance.dialog.activeSelf);
        Assert.Equal("Are you sure you want to restart from this chapter?", ModalController.instance.message.text);
        // Cancelling the confirmation closes the dialog without starting any story and leaves the
        // chapters screen open.
        Do("click cancelButton");
        Assert.False(ModalController.instance.dialog.activeSelf);
        Assert.True(InView(ViewController.instance.viewChapters));
        Assert.Null(StoryController.instance.GetCurrentStory());

        Do("click chapterPrefab(Clone)");
        // Confirming starts chapter1, switches to the chat and sets its checkpoint to READING.
        Do("click confirmButton");
        Assert.True(InView(ViewController.instance.viewChat));
        Assert.Equal("chapter1", StoryController.instance.GetCurrentStory().Name);
        Assert.Equal(StoryStatus.READING, GameController.instance.GetCheckPoint("chapter1").status);
    }

    [Fact]
    public void CameraRollListsPicturesThenPlaceholdersAndOpensThemFullScreenToShare()
    {
        WinChapterOne();
        SendPicture();
        Do("ViewController.ChangeView viewCameraRoll");
        CameraRollController roll = CameraRollController.instance;
        Image[] images = Enumerable.Range(0, roll.container.transform.childCount).Select(i => roll.container.transform.GetChild(i).GetComponent<Image>()).ToArray();
        // The roll always has nrOfPlaceholders children. The sent picture comes first, and the
        // slots left over are empty placeholders with no sprite and a disabled full-screen helper.
        Assert.Equal(roll.nrOfPlaceholders, images.Length);
        Assert.Equal("street_thumb", images[0].sprite.name);
        Assert.Null(images.Last().sprite);
        Assert.False(images.Last().GetComponent<ImageFullscreenHelper>().enabled);

        images[0].GetComponent<ImageFullscreenHelper>().OnPointerClick(new PointerEventData());
        FullScreenImageController full = FullScreenImageController.instance;
        Assert.True(full.fullscreenImagePanel.activeSelf);
        Assert.Equal(images[0].sprite.texture, full.image.sprite.texture);
        Animator animator = full.fullscreenImagePanel.GetComponent<Animator>();
        // The test waits up to 3 seconds for the opening animation to reach idleClose, then
        // another 0.3 seconds before toggling, and toggling must fire "toggle".
        RunUntil(() => animator.triggers.Contains("idleClose"), 3f);
        Do("wait 0.3");
        Do("FullScreenImageController.Toggle");
        Assert.Equal("toggle", animator.triggers.Last());

        string printed = Printed(() => Do("FullScreenImageController.TakeScreenshotAndShare"));
        // Sharing logs an event with the shown sprite's name as image_id and prints a share sheet
        // line.
        Assert.Contains("share_or_save_tapped image_id=" + full.image.sprite.name + ",", printed);
        Assert.Contains("[share sheet] image", printed);
    }

    [Fact]
    public void OptionsChangeVolumesFontAndQualityAndKeepThemForTheNextRun()
    {
        NewGame();
        RunUntil(() => Bubbles().Length == 1);
        SoundController sound = SoundController.instance;
        // Music starts at 0.8. After setting master to 0.5 and music to 0.4 it becomes 0.5 × 0.4 =
        // 0.2, and the effect loop becomes 0.5 × 0.2 = 0.1.
        Assert.Equal(0.8f, sound.music.volume, 3);
        Do("SoundController.OnChangeMasterVolume 0.5");
        Do("SoundController.OnChangeMusicVolume 0.4");
        Do("SoundController.OnChangeEffectVolume 0.2");
        Assert.Equal(0.2f, sound.music.volume, 3);
        Assert.Equal(0.1f, sound.effectLoop.volume, 3);
        Do("FontController.OnChangeFontSize 1");
        Do("Chat.RefreshFontsSize");
        // Font slider step 1 gives 60 pt text once the bubbles are refreshed.
        Assert.Equal(60f, BubbleObjects()[0].container.GetComponentInChildren<TextMeshProUGUI>().fontSize);
        Do("GameController.SetQualityLevel 1");
        Assert.Equal(1, QualitySettings.level);

        // After the restart, the volumes, font size and slider, and quality level and slider must
        // all come back from saved settings.
        Restart();
        Assert.Equal((0.5f, 0.4f, 0.2f), (SoundController.instance.masterVolume, SoundController.instance.musicVolume, SoundController.instance.effectVolume));
        Assert.Equal((60f, 1f), (FontController.instance.fontSize, FontController.instance.fontSizeSlider.value));
        Assert.Equal((1, 1f), (QualitySettings.level, GameController.instance.qualitySlider.value));
    }

    [Fact]
    public void NavigationAnimatesGoesBackAndAsksBeforeQuitting()
    {
        host.Start();
        ViewController views = ViewController.instance;
        Do("ViewController.ChangeView viewOptions");
        // Changing view deactivates the start menu. The new view sits at x 0, and the one it
        // covers moves to -100 and stops taking input.
        Assert.False(views.viewMenuStart.gameObject.activeSelf);
        Do("ViewController.ChangeView viewCredits");
        Assert.True(InView(views.viewCredits));
        Assert.Equal(0f, views.viewCredits.GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Equal(-100f, views.viewOptions.GetComponent<RectTransform>().anchoredPosition.x);
        Assert.False(views.viewOptions.GetComponent<CanvasGroup>().interactable);

        Do("ViewController.OnBack");
        Assert.True(InView(views.viewOptions));
        // Going back moves the closed view to +100.
        Assert.Equal(100f, views.viewCredits.GetComponent<RectTransform>().anchoredPosition.x);
        // History trace: menu, options; ChangeView menu, credits; back to menu, back to options.
        // Escape pops to the menu, and with nothing left a second Escape opens the exit dialog.
        Do("ViewController.ChangeView viewMenuStart");
        Do("ViewController.ChangeView viewCredits");
        Do("ViewController.OnBack");
        Do("ViewController.OnBack");
        Assert.True(InView(views.viewOptions));
        Do("key Escape");
        Assert.True(InView(views.viewMenuStart));
        Do("key Escape");
        Assert.True(InView(views.viewMenuStart));
        Assert.Equal("Exit Game", ModalController.instance.title.text);
        Do("click confirmButton");
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void ViewHistoryRecordsOnlyRealChangesAndCanBeSetOrCleared()
    {
        host.Start();
        ViewController views = ViewController.instance;
        // Changing to the view already shown is not recorded, so Escape at once asks to quit.
        // Cancelling does not quit.
        Do("ViewController.ChangeView viewMenuStart");
        Do("key Escape");
        Assert.True(ModalController.instance.dialog.activeSelf);
        Do("click cancelButton");
        Assert.False(Engine.quitRequested);

        Do("ViewController.ChangeView viewOptions");
        Do("ViewController.ChangeView viewCredits");
        // SetBackView makes OnBack go to viewChapters instead of the recorded options screen.
        views.SetBackView(views.viewChapters);
        Do("ViewController.OnBack");
        Assert.True(InView(views.viewChapters));
        Do("ViewController.OnBack");
        Assert.True(InView(views.viewChapters));

        Do("ViewController.ChangeView viewMoreGames");
        // With the history cleared, Escape stays on viewMoreGames and opens the exit dialog.
        views.ClearHistory();
        Do("key Escape");
        Assert.True(InView(views.viewMoreGames));
        Assert.True(ModalController.instance.dialog.activeSelf);
    }

    [Fact]
    public void WebLinksOpenTheirAddresses()
    {
        host.Start();
        string printed = Printed(() =>
        {
            foreach (string link in new[] { "Support", "Facebook", "Twitter", "Forum", "Google" }) Do("GameController.Open" + link + "Url");
        });
        // Substring(10) removes the 10-character "[browser] " prefix, leaving one address per link
        // in call order.
        Assert.Equal(new[] { "http://support.gamepublisher.example", "http://www.facebook.com/ExampleGame/", "http://twitter.com/ExampleGame",
            "http://forum.gamepublisher.example/forum/index.php?forums/example-game.844/", "http://www.storypublisher.example/" },
            printed.Split('\n').Where(l => l.StartsWith("[browser] ")).Select(l => l.Substring(10)));
    }

    [Fact]
    public void SoundRoutesMusicEffectsAndLoopsToTheirSourcesAndPlaysEachTagForm()
    {
        host.Start();
        SoundController sound = SoundController.instance;
        // Music/ paths play on the music source, Effects/ paths as one-shots on the effect source,
        // and a "sound loop" tag on the effect loop source.
        sound.Play("Music/night_theme", true);
        sound.Play("Effects/button_click");
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound loop Effects/rain_loop]"));
        // At default settings music plays at 0.8, and both the one-shot and the loop play at 0.48.
        Assert.Equal(("night_theme", true), (sound.music.clip.name, sound.music.isPlaying));
        Assert.Equal(0.8f, sound.music.volume, 3);
        Assert.Equal("button_click", sound.effect.lastOneShot.name);
        Assert.Equal(0.48f, sound.effect.lastOneShotVolume, 3);
        Assert.Equal(("rain_loop", true), (sound.effectLoop.clip.name, sound.effectLoop.isPlaying));
        Assert.Equal(0.48f, sound.effectLoop.volume, 3);

        // Stopping "effects" stops the effect loop and leaves the music playing.
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound stop effects]"));
        Assert.False(sound.effectLoop.isPlaying);
        Assert.True(sound.music.isPlaying);
        // fadeoutlong has lowered the music to 0.3–0.5 after 0.8 seconds and stopped it after 1.8
        // seconds.
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound fadeoutlong Music/night_theme]"));
        Do("wait 0.8");
        Assert.InRange(sound.music.volume, 0.3f, 0.5f);
        Do("wait 1");
        Assert.False(sound.music.isPlaying);
        // fadeinloop starts quiet, reaches 0.1–0.3 after 0.2 seconds and is back at 0.8 and
        // playing after 1.2 seconds.
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound fadeinloop Music/night_theme]"));
        Do("wait 0.2");
        Assert.InRange(sound.music.volume, 0.1f, 0.3f);
        Do("wait 1");
        Assert.Equal(0.8f, sound.music.volume, 3);
        Assert.True(sound.music.isPlaying);
        // A quoted path in the tag plays as an ordinary one-shot.
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound \"Effects/glass_break\"]"));
        Assert.Equal("glass_break", sound.effect.lastOneShot.name);
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound stop Effects/rain_loop]"));
        Assert.False(sound.effectLoop.isPlaying);
    }

    [Fact]
    public void VolumesMultiplyByTypeAndStoppingByTypeSparesTheOtherType()
    {
        host.Start();
        SoundController sound = SoundController.instance;
        sound.Play("Music/night_theme", true);
        // A Melodic/ path played as a loop goes to the effect loop source, not the music source.
        sound.Play("Melodic/playgame", true);
        Assert.Equal("playgame", sound.effectLoop.clip.name);
        // The effect volume changes only the loop, from the same state to 0.4, while music stays
        // at 0.8.
        sound.OnChangeEffectVolume(0.5f);
        Assert.Equal(0.8f, sound.music.volume, 3);
        Assert.Equal(0.4f, sound.effectLoop.volume, 3);
        sound.StopMusic();
        Assert.Equal((false, true), (sound.music.isPlaying, sound.effectLoop.isPlaying));
        // After StopMusic, a master change sets the playing loop to 0.25 while the stopped music
        // source keeps 0.8.
        sound.OnChangeMasterVolume(0.5f);
        Assert.Equal(0.8f, sound.music.volume, 3);
        Assert.Equal(0.25f, sound.effectLoop.volume, 3);
        // Playing a missing clip must not throw. A bare "[sound stop]" then stops the effect loop.
        sound.Play("Effects/missing");
        sound.Play(FormatParser.ParseSoundEffectFromTag("[sound stop]"));
        Assert.False(sound.effectLoop.isPlaying);
    }

    [Fact]
    public void ContactsOrderPutsTheOpenChatFirstAndNewActivitySecond()
    {
        NewGame();
        Contacts contacts = Contacts.instance;
        contacts.AddContact("a");
        contacts.AddContact("b");
        // Adding "a" a second time is ignored, so only three contacts remain.
        contacts.AddContact("a");
        Assert.Equal(new[] { "izzy", "a", "b" }, Order());
        contacts.Notify("b");
        Assert.Equal(new[] { "izzy", "b", "a" }, Order());
        // Notifying the contact whose chat is open, izzy, changes nothing. Notifying another
        // contact moves it to second place.
        contacts.Notify("izzy");
        Assert.Equal(new[] { "izzy", "b", "a" }, Order());
        // Selecting "a" puts it first, and the chat that was open, izzy, drops to second.
        contacts.Select("a");
        Assert.Equal(new[] { "a", "izzy", "b" }, Order());
        Assert.Equal("a", contacts.GetTopContactName());
        // The displayed children follow the new order after 0.1 seconds, as the order check after
        // the wait shows.
        Do("wait 0.1");
        Assert.Equal(new[] { "contact_a", "contact_izzy", "contact_b" }, contacts.container.GetComponentsInChildren<ContactHelper>().Select(c => c.gameObject.name));
        // Removing all contacts empties the list, including izzy.
        contacts.RemoveAllContacts();
        Assert.Empty(contacts.contacts);
        Assert.False(contacts.HasContact("izzy"));
    }
}

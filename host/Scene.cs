using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the game's scene holds, built in code since the scene is not written: a root object for
/// each singleton controller and the start, the twelve views, and the few scene values without
/// which the scripts can't run. Everything else is made blank by the engine stand-in.
/// </summary>
public static class Scene
{
    public const string FirstChapter = "chapter1";

    public static void Build()
    {
        Create<ViewController>("ViewController", views =>
        {
            views.viewMenuStart = CreateView<ViewMenuStart>("viewMenuStart");
            views.viewOptions = CreateView<View>("viewOptions");
            views.viewChat = CreateView<View>("viewChat");
            views.viewVictoryScreen = CreateView<View>("viewVictoryScreen");
            views.viewGameoverScreen = CreateView<View>("viewGameoverScreen");
            views.viewCompletedGame = CreateView<View>("viewCompletedGame");
            views.viewAboutEvdedor = CreateView<View>("viewAboutEvdedor");
            views.viewCredits = CreateView<View>("viewCredits");
            views.viewMoreGames = CreateView<View>("viewMoreGames");
            views.viewProfile = CreateView<View>("viewProfile");
            views.viewChapters = CreateView<View>("viewChapters");
            views.viewCameraRoll = CreateView<View>("viewCameraRoll");
            views.viewChapters.gameObject.AddComponent<ChaptersController>();
            CameraRollController cameraRoll = views.viewCameraRoll.gameObject.AddComponent<CameraRollController>();
            // The camera roll's picture opens in full screen when tapped.
            cameraRoll.imagePrefab = new GameObject("imagePrefab");
            cameraRoll.imagePrefab.transform.SetParent(cameraRoll.transform, false);
            ImageFullscreenHelper picture = cameraRoll.imagePrefab.AddComponent<ImageFullscreenHelper>();
            picture.image = cameraRoll.imagePrefab.AddComponent<UnityEngine.UI.Image>();
            picture.adjustImageSize = cameraRoll.imagePrefab.AddComponent<AdjustImageSize>();
        });
        Create<GameController>("GameController", game => game.firstChapter = FirstChapter);
        Create<StoryController>("StoryController", null);
        Create<ResourceController>("ResourceController", null);
        Create<Chat>("Chat", chat => chat.dayNightIcons = new List<Sprite> { Blank("icon_day"), Blank("icon_dusk"), Blank("icon_night") });
        Create<Contacts>("Contacts", null);
        Create<Header>("Header", null);
        Create<ChatNotification>("ChatNotification", null);
        Create<SoundController>("SoundController", null);
        Create<FontController>("FontController", null);
        Create<LoadingScreenController>("LoadingScreenController", null);
        Create<MoreGamesController>("MoreGamesController", null);
        Create<FullScreenImageController>("FullScreenImageController", null);
        Create<BackgroundController>("BackgroundController", null);
        Create<ExpandContacts>("ExpandContacts", null);
        Create<TelemetryController>("TelemetryController", null);
        Create<Pops>("Pops", null);
        Create<PopsInventory>("PopsInventory", null);
        Create<ModalController>("ModalController", null);
        Create<GameStart>("GameStart", null);

        // What the scene shows at first: the chat's inputs and effects and a contact's marks wait
        // hidden, the voice recorder works with the chat's own send button and text reveal, and
        // the loading screen and the dialog hold their own texts and buttons.
        Chat chatScreen = Chat.instance;
        VoiceHelper voice = chatScreen.voiceHelper;
        UnityEngine.Object.Destroy(voice.sendButton.gameObject);
        UnityEngine.Object.Destroy(voice.inputTextReveal.gameObject);
        voice.sendButton = chatScreen.sendButton;
        voice.inputTextReveal = chatScreen.inputTextReveal;
        LoadingScreenController loading = LoadingScreenController.instance;
        loading.titleText.transform.SetParent(loading.loadingScreen.transform, false);
        foreach (GameObject hidden in new[] { chatScreen.inputArea, chatScreen.sendImagePanel, chatScreen.sendButton.gameObject,
            chatScreen.victoryButton.gameObject, chatScreen.sendImageButton.gameObject, chatScreen.tapToTypeButton.gameObject,
            chatScreen.takePictureButton.gameObject, chatScreen.makeChoiceButton.gameObject, chatScreen.blood.gameObject,
            chatScreen.shatter, chatScreen.rain.gameObject, chatScreen.fakeDeath, chatScreen.theEndButton.gameObject })
        {
            hidden.SetActive(false);
        }
        foreach (GameObject contact in new[] { Contacts.instance.contactPrefab, Contacts.instance.flyingPrefab })
        {
            ContactHelper marks = contact.GetComponent<ContactHelper>();
            marks.notificationImage.gameObject.SetActive(false);
            marks.writeNotificationImage.gameObject.SetActive(false);
            marks.writingAnimation.SetActive(false);
        }
        ModalController modal = ModalController.instance;
        foreach (Component part in new Component[] { modal.title, modal.message, modal.confirmButton, modal.cancelButton })
        {
            part.transform.SetParent(modal.dialog.transform, false);
        }
        modal.confirmLabel.transform.SetParent(modal.confirmButton.transform, false);
        modal.dialog.SetActive(false);
    }

    /// <summary>A root object holding T, whose scene values are set before it wakes.</summary>
    static T Create<T>(string name, Action<T> setup) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        if (setup != null) setup(component);
        go.SetActive(true);
        return component;
    }

    static T CreateView<T>(string name) where T : View
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static Sprite Blank(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}

/*
 * Drives each chat-screen behaviour script through game time and checks what it writes into
 * colours, text, layout sizes, shader floats and particles. Add gives every script a fresh
 * GameObject of its own. Engine.Run and Engine.Frame advance the engine that GameTest resets for
 * each test. Watch samples a text once per frame and keeps each change, so a whole animation can
 * be compared as one sequence. The last test instead starts the host and works on the running
 * game's text reveal and loading screen.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The chat screen's behaviour scripts, each on objects set up the way its callers use it.</summary>
public class BehaviourTests : GameTest
{
    /// <summary>
    /// Each script gets a bare, freshly named GameObject. The tests then read objects such as
    /// target, textField or a LayoutElement from the returned component without assigning them
    /// first.
    /// </summary>
    static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>Runs frames for that long and gives each different value that the reading took.</summary>
    static List<string> Watch(System.Func<string> reading, float seconds)
    {
        List<string> seen = new List<string>();
        // Time advances by Engine.DeltaTime per iteration, so the loop runs about seconds /
        // DeltaTime frames and takes the reading after each one.
        for (float t = 0; t < seconds; t += Engine.DeltaTime)
        {
            Engine.Frame();
            // Only a change from the last kept value is added, so repeats collapse but a value
            // that comes back later is kept again: readings a, a, b, a give a, b, a. The first
            // frame's reading is always kept, even when it is empty.
            if (seen.Count == 0 || seen.Last() != reading()) seen.Add(reading());
        }
        return seen;
    }

    [Fact]
    public void TextAndColourAnimationsStepOverGameTime()
    {
        BlinkScript blink = Add<BlinkScript>("blink");
        // Black to white moves only the colour channels, so the red channel alone shows how far
        // the blink has got.
        blink.startColor = new Color(0, 0, 0, 1);
        blink.endColor = new Color(1, 1, 1, 1);
        Engine.Run(0.55f);
        Image blinking = blink.target.GetComponent<Image>();
        // After 0.55 s, red must round to 0.50 at two decimals.
        Assert.Equal(0.5f, blinking.color.r, 2);
        Engine.Run(1f);
        // A further second lands red back in 0.45 to 0.6 rather than holding at white, so the
        // blink keeps cycling.
        Assert.InRange(blinking.color.r, 0.45f, 0.6f);
        blink.Toggle();
        Engine.Frame();
        // One frame after Toggle, red is exactly 0, the red of startColor.
        Assert.Equal(0f, blinking.color.r);
        BlinkScript once = Add<BlinkScript>("once");
        once.endColor = new Color(1, 0, 0, 1);
        // With blink off and endColor pure red, 1.5 s ends the run on red 1 with isAnimating
        // false.
        once.blink = false;
        Engine.Run(1.5f);
        Assert.Equal((1f, false), (once.target.GetComponent<Image>().color.r, once.isAnimating));

        NotificationFlash flash = Add<NotificationFlash>("flash");
        Engine.Run(0.55f);
        Image flashing = flash.target.GetComponent<Image>();
        // The flash alpha rounds to 0.50 after 0.55 s and passes 0.9 after 1.1 s in all.
        Assert.Equal(0.5f, flashing.color.a, 2);
        Engine.Run(0.55f);
        Assert.True(flashing.color.a > 0.9f);

        ChatWriting writing = Add<ChatWriting>("writing");
        // Within 0.9 s the text starts empty, gains one dot per step up to three and then returns
        // to bare Typing.
        Assert.Equal(new[] { "", "Typing.", "Typing..", "Typing...", "Typing" }, Watch(() => writing.GetComponent<TextMeshProUGUI>().text, 0.9f));
        ChatErasing erasing = Add<ChatErasing>("erasing");
        // Erasing first drops its dots, then loses one letter per step down to E, then jumps back
        // to Erasing with three dots.
        Assert.Equal(new[] { "", "Erasing..", "Erasing.", "Erasing", "Erasin", "Erasi", "Eras", "Era", "Er", "E", "Erasing..." },
            Watch(() => erasing.GetComponent<TextMeshProUGUI>().text, 2.1f));

        PrintSplashLog splash = Add<PrintSplashLog>("splash");
        splash.logText = new[] { "boot", "ready" };
        // minTime and maxTime are equal, so each line waits 0.5 s. After 1.1 s only the first line
        // is out and after 1.7 s both are, each ending in a newline.
        splash.minTime = splash.maxTime = 0.5f;
        Engine.Run(1.1f);
        Assert.Equal("boot\n", splash.textField.text);
        Engine.Run(0.6f);
        Assert.Equal("boot\nready\n", splash.textField.text);
        // Restart leaves the full log on screen for at least 0.3 s. By 0.6 s the text shows the
        // first line alone again.
        splash.Restart();
        Engine.Run(0.3f);
        Assert.Equal("boot\nready\n", splash.textField.text);
        Engine.Run(0.3f);
        Assert.Equal("boot\n", splash.textField.text);
    }

    [Fact]
    public void LayoutAnimationsReachTheirTargets()
    {
        ScaleScript scale = Add<ScaleScript>("scale");
        scale.startScale = new Vector2(0, 0);
        scale.endScale = new Vector2(1, 2);
        scale.duration = 1f;
        // Scale runs from (0,0) to (1,2) over one second from Start. Halfway through, y must sit
        // in 0.7 to 1.2.
        scale.animateOnStart = true;
        Engine.Run(0.5f);
        Transform scaled = scale.target.transform;
        Assert.InRange(scaled.localScale.y, 0.7f, 1.2f);
        float stopped = scaled.localScale.y;
        // While the object is inactive, the scale must not move at all for a whole second.
        scale.gameObject.SetActive(false);
        Engine.Run(1f);
        Assert.Equal(stopped, scaled.localScale.y);
        scale.gameObject.SetActive(true);
        // 0.5 s before the pause plus 0.7 s after it passes the 1 s duration. The run is therefore
        // expected to carry on from where it paused and finish exactly on endScale.
        Engine.Run(0.7f);
        Assert.Equal((1f, 2f), (scaled.localScale.x, scaled.localScale.y));

        AnimatePreferedValues values = Add<AnimatePreferedValues>("values");
        values.endValue = new Vector2(200, 100);
        values.duration = 0.5f;
        values.animateOnStart = true;
        LayoutElement layout = values.GetComponent<LayoutElement>();
        Engine.Run(0.3f);
        // A linear run would give 0.6 × 200 = 120 at 0.3 s; the check allows 60 to 120.
        Assert.InRange(layout.preferredWidth, 60f, 120f);
        Engine.Run(0.4f);
        // Once finished, the flexible sizes are set to the same end values as the preferred ones.
        Assert.Equal((200f, 100f, 200f, 100f), (layout.preferredWidth, layout.preferredHeight, layout.flexibleWidth, layout.flexibleHeight));
        values.Reverse();
        // The test starts Animate itself after Reverse, and 0.7 s later both preferred sizes are
        // back at 0.
        values.StartCoroutine(values.Animate());
        Engine.Run(0.7f);
        Assert.Equal((0f, 0f), (layout.preferredWidth, layout.preferredHeight));

        AnimateChoiceButtonCaret caret = Add<AnimateChoiceButtonCaret>("choice");
        caret.deselectedColor = new Color(0.5f, 0.5f, 0.5f, 1);
        // The caret's anchored x and its final width are both checked against this 80-unit text
        // width.
        caret.text.rectTransform.sizeDelta = new Vector2(80, 20);
        caret.Select(true);
        // Select(true) swaps the blinking caret for the sliding one. The sliding caret starts at
        // zero width at x = 80, and the text turns black at once.
        Assert.Equal((false, true, 0f), (caret.blinkCaret.activeSelf, caret.caret.gameObject.activeSelf, caret.caret.sizeDelta.x));
        Assert.Equal(80f, caret.caret.anchoredPosition.x);
        Assert.Equal(Color.black, caret.text.color);
        Engine.Run(0.1f);
        // The width grows over time: between 10 and 60 after 0.1 s, and the full 80 by 0.4 s.
        Assert.InRange(caret.caret.sizeDelta.x, 10f, 60f);
        Engine.Run(0.3f);
        Assert.Equal(80f, caret.caret.sizeDelta.x);
        caret.Select(false);
        // Select(false) hides the caret and gives the text deselectedColor, whose red is 0.5.
        Assert.Equal((false, 0.5f), (caret.caret.gameObject.activeSelf, caret.text.color.r));
    }

    [Fact]
    public void ResizingScriptsFollowTheirTargets()
    {
        InputScroll scroll = Add<InputScroll>("input");
        Engine.Frame();
        // With no content height yet, vertical scrolling is off after the first frame.
        Assert.False(scroll.scrollRect.vertical);
        scroll.contentRectTransform.sizeDelta = new Vector2(100, 420);
        Engine.Frame();
        // Content 420 high turns vertical scrolling on, sets the preferred height to 420 and
        // disables the layout group.
        Assert.Equal((true, 420f, false), (scroll.scrollRect.vertical, scroll.layoutElement.preferredHeight, scroll.verticalLayoutGroup.enabled));
        scroll.contentRectTransform.sizeDelta = new Vector2(100, 600);
        Engine.Frame();
        // Growing the content to 600 leaves the preferred height at 420.
        Assert.Equal(420f, scroll.layoutElement.preferredHeight);

        AdjustHeight height = Add<AdjustHeight>("height");
        height.extraMargin = 20;
        height.target.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 700);
        Engine.Frame();
        // The 700-high target plus extraMargin 20 gives 720.
        Assert.Equal(720f, height.GetComponent<RectTransform>().sizeDelta.y);
        height.target.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 300);
        Engine.Frame();
        // Shrinking the target to 300 gives 590, not 300 + 20.
        Assert.Equal(590f, height.GetComponent<RectTransform>().sizeDelta.y);

        AdjustImageSize picture = Add<AdjustImageSize>("picture");
        Image image = picture.GetComponent<Image>();
        image.sprite = Sprite.Create(new Texture2D(50, 30), new Rect(0, 0, 50, 30), new Vector2(25, 15));
        GameObject column = new GameObject("column");
        picture.SetTarget(column);
        Engine.Frame();
        // With the 50 by 30 sprite and the column as target, the preferred width comes out at 100.
        Assert.Equal(100f, picture.GetComponent<LayoutElement>().preferredWidth);
        image.sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), new Vector2(100, 50));
        Engine.Frame();
        // 50 is a width of 100 times the new sprite's height-to-width ratio of 100/200.
        Assert.Equal(50f, picture.GetComponent<LayoutElement>().preferredHeight);

        CaretPosition caret = Add<CaretPosition>("caret");
        caret.caret.transform.position = new Vector3(3, 4, 0);
        Engine.Run(0.2f);
        // Moving the caret object to (3,4) and running 0.2 s leaves its x at 3.
        Assert.Equal(3f, caret.caret.transform.position.x);
    }

    [Fact]
    public void EffectsWriteTheirShaderValuesAndParticles()
    {
        GlitchEffect glitch = Add<GlitchEffect>("glitch");
        glitch.squeezeFactor = 0.3f;
        Engine.Frame();
        Material own = glitch.GetComponent<Image>().material;
        // The squeeze factor is written to _UvSqueeze on the Image's material each frame, so the
        // later 0.7 shows up on the same material instance.
        Assert.Equal(0.3f, own.floats["_UvSqueeze"]);
        glitch.squeezeFactor = 0.7f;
        Engine.Frame();
        Assert.Equal(0.7f, own.floats["_UvSqueeze"]);

        StaticNoise noise = Add<StaticNoise>("noise");
        Engine.Run(0.5f);
        Material noisy = noise.GetComponent<RawImage>().material;
        // The noise's material is a different object from the glitch's, so their floats don't mix.
        Assert.NotSame(own, noisy);
        // _TimeLine reads 5 after 0.5 s.
        Assert.Equal(5f, noisy.floats["_TimeLine"], 2);
        noise.gameObject.SetActive(false);
        noise.gameObject.SetActive(true);
        Engine.Frame();
        // Turning the object off and on drops _TimeLine back, so it reads 0.5 one frame later.
        Assert.Equal(0.5f, noisy.floats["_TimeLine"], 2);

        ShatterGlass glass = Add<ShatterGlass>("glass");
        Engine.Frame();
        Material shared = glass.GetComponent<RawImage>().material;
        // _FadeIn is 0.5 after the first frame and holds at exactly 1 after 0.1 s more.
        Assert.Equal(0.5f, shared.floats["_FadeIn"], 2);
        Engine.Run(0.1f);
        Assert.Equal(1f, shared.floats["_FadeIn"]);

        ParticleReSeed seeded = Add<ParticleReSeed>("seeded");
        // The seed is already within 1 to 999 straight after Add, before any frame runs.
        Assert.InRange(seeded.GetComponent<ParticleSystem>().randomSeed, 1u, 999u);

        RainDropBehaviour rain = Add<RainDropBehaviour>("rain");
        ParticleSystem drops = rain.GetComponent<ParticleSystem>();
        ParticleSystem.Particle drop = new ParticleSystem.Particle { velocity = new Vector3(1, 1, 1), startSize = 0.4f };
        // Two particles moving at (1,1,1) are handed to the system. After one frame both still
        // exist, but the first has stopped.
        drops.SetParticles(new[] { drop, drop }, 2);
        Engine.Frame();
        ParticleSystem.Particle[] alive = new ParticleSystem.Particle[drops.maxParticles];
        Assert.Equal(2, drops.GetParticles(alive));
        Assert.Equal(0f, alive[0].velocity.magnitude);
    }

    [Fact]
    public void TimedScriptsGlitchSignalTiltAndPickTheirIcon()
    {
        FalseDeath death = Add<FalseDeath>("death");
        death.glitch.SetActive(false);
        Engine.Run(1.05f);
        // The glitch object turns on by 1.05 s and off again by 1.25 s. The same on-then-off then
        // repeats within 2.1 s and 0.2 s.
        Assert.True(death.glitch.activeSelf);
        Engine.Run(0.2f);
        Assert.False(death.glitch.activeSelf);
        RunUntil(() => death.glitch.activeSelf, 2.1f);
        RunUntil(() => !death.glitch.activeSelf, 0.2f);

        SignalBars signal = Add<SignalBars>("signal");
        // Four bars are checked after 0.1 s and then every 10 s. The active bars must always be a
        // run from the first bar, one to four long, and the level must differ at least once over
        // the six samples.
        signal.bars = Enumerable.Range(0, 4).Select(i => new GameObject("bar" + i)).ToArray();
        HashSet<int> levels = new HashSet<int>();
        for (int i = 0; i < 6; i++)
        {
            Engine.Run(i == 0 ? 0.1f : 10f);
            int level = signal.bars.Count(b => b.activeSelf);
            Assert.InRange(level, 1, 4);
            Assert.All(signal.bars.Take(level), b => Assert.True(b.activeSelf));
            levels.Add(level);
        }
        Assert.True(levels.Count > 1);

        TouchTilt tilt = Add<TouchTilt>("tilt");
        Engine.Run(0.5f);
        // Without a touch, half a second passes with no tilt and no animator trigger.
        Assert.Equal((false, 0), (tilt.isTilting, tilt.animator.triggers.Count));

        ShareImageHelper share = Add<ShareImageHelper>("share");
        share.iconAndroid = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0, 0));
        Engine.Frame();
        // The shareIcon shows iconAndroid after one frame.
        Assert.Same(share.iconAndroid, share.shareIcon.sprite);
    }

    [Fact]
    public void VoiceRecorderDrawsItsLinesFadesInTheTextAndStops()
    {
        VoiceHelper voice = Add<VoiceHelper>("voice");
        // The line prefab has five points, so each spawned line has five.
        voice.linePrefab.AddComponent<UILineRenderer>().Points = new Vector2[5];
        voice.StartRecording();
        UILineRenderer[] lines = voice.spectrum.GetComponentsInChildren<UILineRenderer>();
        Assert.Equal(voice.nrOfLines, lines.Length);
        // StartRecording spawns nrOfLines lines at once and spreads the five points over x 0 to
        // 100 in steps of 25. The panel is fully shown and the text hidden.
        Assert.Equal(new[] { 0f, 25f, 50f, 75f, 100f }, lines[0].Points.Select(p => p.x));
        Assert.Equal((1f, false), (voice.canvasGroup.alpha, voice.text.gameObject.activeSelf));
        Engine.Run(0.3f);
        // After 0.3 s every point of the first line has a positive height.
        Assert.All(lines[0].Points, p => Assert.True(p.y > 0f));

        voice.DecreaseVolume();
        Engine.Run(0.35f);
        Assert.True(voice.text.gameObject.activeSelf);
        // 0.35 s after DecreaseVolume the text is shown with alpha between 0.6 and 0.8, so it
        // fades in rather than appearing at full strength.
        Assert.InRange(voice.text.alpha, 0.6f, 0.8f);
        voice.StopRecording();
        Engine.Frame();
        // One frame after StopRecording the panel is invisible and the spawned lines are gone.
        Assert.Equal((0f, 0), (voice.canvasGroup.alpha, voice.spectrum.transform.childCount));
    }

    [Fact]
    public void TextRevealSkipsToTheEndAndTheLoadingScreenFadesOut()
    {
        // Chat.instance and LoadingScreenController.instance used below come from the started
        // game.
        host.Start();
        InputTextReveal reveal = Chat.instance.inputTextReveal;
        const string message = "A long message that would take many seconds to type out";
        Chat.instance.StartCoroutine(reveal.StartReveal(message, true, false, false));
        Engine.Run(1f);
        // One second into the long message, the skip panel is up and the last text is still
        // incomplete.
        Assert.True(reveal.skipPanel.activeSelf);
        Assert.NotEqual(message, Texts("tmpPrefab(Clone)").Last());
        reveal.Skip();
        // After Skip, once the panel closes, the last text holds the whole message.
        RunUntil(() => !reveal.skipPanel.activeSelf, 4f);
        Assert.Equal(message, Texts("tmpPrefab(Clone)").Last());

        Chat.instance.StartCoroutine(reveal.StartReveal("Say ‘hi’", true, true, false));
        reveal.Skip();
        RunUntil(() => !reveal.skipPanel.activeSelf, 4f);
        Chat.instance.StartCoroutine(reveal.StartReveal("Say ‘hi’ again", false, true, false));
        reveal.Skip();
        RunUntil(() => !reveal.skipPanel.activeSelf, 4f);
        // After two skipped reveals, the last text still takes four or five distinct values over
        // the next 2 s.
        Assert.InRange(Watch(() => Texts("tmpPrefab(Clone)").Last(), 2f).Count, 4, 5);
        Chat.instance.isInstantSpeed = true;
        // With instant speed, the text is already written when StartCoroutine returns, with no
        // frame run. The image tag lands in its own text after the plain part.
        Chat.instance.StartCoroutine(reveal.StartReveal("Look [img street]", true, false, false));
        Assert.Equal(new[] { "Look ", "[img street]" }, Texts("tmpPrefab(Clone)").TakeLast(2));

        LoadingScreenController loading = LoadingScreenController.instance;
        loading.Show("Loading test");
        // Show makes the screen active, fully opaque and titled at once.
        Assert.Equal((true, 1f, "Loading test"), (loading.loadingScreen.activeSelf, loading.loadingScreen.GetComponent<CanvasGroup>().alpha, loading.titleText.text));
        loading.Hide();
        Engine.Run(0.5f);
        // Hide fades the screen: half a second in, alpha is around 0.5.
        Assert.InRange(loading.loadingScreen.GetComponent<CanvasGroup>().alpha, 0.4f, 0.6f);
        loading.Show("Loading again");
        Engine.Run(1f);
        // Show during the fade brings the screen back to full alpha and keeps it active.
        Assert.Equal((true, 1f), (loading.loadingScreen.activeSelf, loading.loadingScreen.GetComponent<CanvasGroup>().alpha));
        loading.Hide();
        Engine.Run(1.05f);
        // A full Hide deactivates the screen within 1.05 s.
        Assert.False(loading.loadingScreen.activeSelf);
    }
}

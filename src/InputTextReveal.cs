/*
 * Types a passage into TextMeshPro fields a few characters per tick, with a blinking caret and
 * typing sounds. StartReveal splits the message through FormatParser, creates one tmpPrefab under
 * container per part, and animates only the last one. The Reveal coroutine shows a growing prefix
 * of oldText, sized by counter. Skip, PauseTemporarily and Clear set the shared flags and text it
 * reads. ToggleCaret blinks the caret once the text is finished.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class InputTextReveal : MonoBehaviour
{
    private string oldText = string.Empty;
    public GameObject tmpPrefab;
    public GameObject container;
    public GameObject skipPanel;
    private TextMeshProUGUI textField;

    public float revealCharacterTime = 0.3f;

    private int counter;
    public float randomDelayCharacter = 0.1f;
    public float randomDelayWord = 10f;

    public int minCharsPerTick = 1;
    public int maxCharsPerTick = 1;

    private string caret = "<color=#03BBFF><b>|</b></color>";
    private string whiteCaret = "<color=#ffffff><b>|</b></color>";

    private bool skip;
    private bool tempPaused;
    private bool isRevealRunning;
    private Coroutine revealRoutine;
    private Coroutine caretRoutine;

    private SoundController soundController;
    public string typingSoundFilename = "sfx_typing_01";
    public float typingSoundVolume = 0.3f;

    private void Start()
    {
        soundController = SoundController.instance;
    }

    void ParseMessage(string message)
    {
        var splits = FormatParser.SplitPassageText(message);

        foreach (var text in splits)
        {
            AddText(text);
        }
    }

    void AddText(string text)
    {
        var newGo = Object.Instantiate(tmpPrefab);
        newGo.transform.SetParent(container.transform, false);
        // Each call replaces textField, so after ParseMessage only the last part is animated;
        // earlier parts keep their full text at once.
        textField = newGo.GetComponentInChildren<TextMeshProUGUI>();

        textField.text = text;
    }

    public IEnumerator StartReveal(string text, bool clear = false, bool toggleCaret = true, bool tripleDots = false)
    {
        if (clear) Clear();
        isRevealRunning = false;
        skip = false;
        skipPanel.gameObject.SetActive(false);

        ParseMessage(text);

        // Typing resumes where the new message stops matching the previous text: old "Hello" and
        // new "Hello world" give 5, so the shared part is not retyped.
        counter = SequenceEqualIndex(oldText, text);

        textField.fontSize = FontController.instance.fontSize;

        oldText = textField.text;

        if (Chat.instance.isInstantSpeed)
        {
            textField.text = oldText;
            yield break;
        }

        if (revealRoutine != null) StopCoroutine(revealRoutine);
        if (caretRoutine != null) StopCoroutine(caretRoutine);
        // Yielding the Coroutine makes StartReveal wait for Reveal to end, so the caret blink
        // starts only on finished text.
        yield return revealRoutine = StartCoroutine(Reveal(tripleDots));

        if (toggleCaret) caretRoutine = StartCoroutine(ToggleCaret());
    }

    IEnumerator Reveal(bool useTripleDots)
    {
        string tripleDots = !useTripleDots ? string.Empty : "...";
        isRevealRunning = true;
        skipPanel.gameObject.SetActive(true);

        while (true)
        {
            if (textField == null)
            {
                isRevealRunning = false;
                skipPanel.gameObject.SetActive(false);
                yield break;
            }

            // Clamp counter to the text length, e.g. length 10 and counter 12 gives 10; with empty
            // oldText it is left unchanged.
            counter = counter < oldText.Length || oldText.Length <= 0 ? counter : oldText.Length;

            var characters = oldText.Substring(0, counter);

            // A trailing ’ gets a space while text remains, so the word pause below also fires
            // after it.
            if (characters.EndsWith("’") && counter < oldText.Length) characters += " ";

            textField.text = characters;
            textField.text += caret;

            if (characters.EndsWith(" "))
            {
                if (tempPaused) tempPaused = false;
                // Pause between words: with defaults 0.3 × 10 × random this lasts 0 to 3 seconds.
                yield return new WaitForSeconds(revealCharacterTime * randomDelayWord * Random.value);
            }

            yield return new WaitForSeconds(revealCharacterTime + revealCharacterTime * randomDelayCharacter * Random.value);

            // The check below still sees the text set on this tick, so after a skip the full text
            // appears on the next pass.
            if (skip)
                counter = oldText.Length;

            // The reveal is done once the shown prefix plus caret equals the whole text; the caret
            // is swapped for the optional "...".
            if (textField.text == oldText + caret)
            {
                textField.text = oldText + tripleDots;

                soundController.Play("Effects/" + typingSoundFilename, false, typingSoundVolume);

                isRevealRunning = false;
                skipPanel.gameObject.SetActive(false);

                yield break;
            }

            if (counter % 3 == 0)
            {
                soundController.Play("Effects/" + typingSoundFilename, false, typingSoundVolume);
            }

            // The int Random.Range excludes maxCharsPerTick unless both bounds are equal, so
            // defaults 1 and 1 advance one character.
            counter += Random.Range(minCharsPerTick, maxCharsPerTick);
        }

    }

    public IEnumerator ToggleCaret()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            if (textField.text == string.Empty) yield break;

            if (textField.text.Contains(caret))
            {
                textField.text = oldText + whiteCaret;
            }
            else
            {
                textField.text = oldText + caret;
            }
        }
    }

    /// <summary>
    /// Returns the index of the first differing character, or the shorter length when one is a
    /// prefix: "abc" vs "abd" gives 2.
    /// </summary>
    public static int SequenceEqualIndex(string a, string b)
    {
        int sameUntil = Mathf.Min(a.Length, b.Length);

        for (int i = 0; i < sameUntil; i++)
        {
            if (a[i] != b[i])
            {
                return i;
            }
        }
        return sameUntil;
    }

    public void PauseTemporarily()
    {
        tempPaused = true;
    }

    public void Skip()
    {
        skip = true;
    }

    public void Refresh()
    {
        if (textField != null) textField.fontSize = FontController.instance.fontSize;
    }

    public void Clear()
    {
        if (textField != null) textField.text = string.Empty;
        oldText = string.Empty;
    }

}

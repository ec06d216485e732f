/*
 * Cycles a label through ever shorter prefixes of its starting text, dropping one character every
 * period seconds and refilling the text in the same tick once it has been shortened to nothing.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class ChatErasing : MonoBehaviour
{
    private TextMeshProUGUI text;
    public float period = 0.2f;
    private float timer = 0f;
    private string suffix = "Erasing...";

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= period)
        {
            suffix = suffix.Substring(0, suffix.Length - 1);

            if (suffix == string.Empty)
            {
                suffix = "Erasing...";
            }

            timer = 0;

            text.text = suffix;
        }
    }
}

/*
 * Shows a typing indicator whose trailing dots grow by one every period seconds and wrap from
 * three back to none, a cycle of four states.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class ChatWriting : MonoBehaviour
{
    private TextMeshProUGUI text;
    public float period = 0.2f;
    private float timer = 0f;
    private string suffix = string.Empty;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update ()
	{
        timer += Time.deltaTime;
        if (timer >= period)
        {
            suffix += ".";

            if (suffix == "....")
            {
                suffix = string.Empty;
            }

            timer = 0;

            text.text = "Typing" + suffix;
        }
    }
}

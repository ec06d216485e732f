/*
 * Appends the logText lines to a TextMeshPro field one at a time, waiting a random minTime to
 * maxTime interval between lines, one second before the first.
 */
using UnityEngine;
using TMPro;

public class PrintSplashLog : MonoBehaviour
{
    public TextMeshProUGUI textField;
    public float minTime;
    public float maxTime;
    public string[] logText;

    private float timer;
    private float timeToNext = 1f;

    private int row;
    private string text = string.Empty;

    // Use this for initialization
    void Start()
    {
        textField.text = text;
    }

    public void Restart()
    {
        timer = 0;
        row = 0;
        // With text cleared, the next line shown replaces the old log instead of adding to it.
        text = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        if (row < logText.Length)
        {
            if (timer > timeToNext)
            {
                text += logText[row] + "\n";
                textField.text = text;
                row++;
                timer = 0;
                timeToNext = Random.Range(minTime, maxTime);
            }
            timer += Time.deltaTime;
        }
    }
}

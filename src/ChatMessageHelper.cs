/*
 * Builds the visible body of one chat message. FormatParser splits the message string into
 * segments, and each segment becomes either an image child or a text child, appended to the
 * container in split order. Image segments also load a sprite from the camera_roll resources and
 * register the image name with the camera roll controller. Text children take their font size from
 * the shared font controller when they are created.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class ChatMessageHelper: MonoBehaviour {
    public GameObject imagePrefab;
    public GameObject tmpPrefab;
    public GameObject container;

    public TextMeshProUGUI time;
    public TextMeshProUGUI name;

    public void ParseMessage(string message) {
        List<string> splits = FormatParser.SplitPassageText(message);

        foreach(string split in splits) {
            // The pattern finds "[image" anywhere in the segment, not only at its start. A segment
            // without it falls to the default case and is shown as text.
            Match match = Regex.Match(split, "\\[image");
            switch(match.Value) {
                case "[image":
                AddImage(split, match.Value);
                break;
                default:
                AddText(split);
                break;
            }
        }
    }

    /// <summary>
    /// Needs a CanvasGroup on the same object as this component.
    /// </summary>
    public void SetAlpha(float value) {
        gameObject.GetComponent<CanvasGroup>().alpha = value;
    }

    private void AddText(string text) {
        GameObject tmp = Instantiate(tmpPrefab);
        tmp.GetComponent<TextMeshProUGUI>().fontSize = FontController.instance.fontSize;
        // Passing false keeps the prefab's local layout values rather than converting them to keep
        // a world position under the new parent.
        tmp.transform.SetParent(container.transform, false);
        tmp.GetComponent<TextMeshProUGUI>().text = text;
    }

    private void AddImage(string tag, string matchValue) {
        GameObject obj = Instantiate(imagePrefab);
        ImageFullscreenHelper helper = obj.GetComponent<ImageFullscreenHelper>();

        var imageName = FormatParser.ParseImageNameFromTag(tag, matchValue);
        Debug.Log(imageName);
        var sprite = ResourceController.instance.LoadMultipleSprite(imageName, "camera_roll");
        helper.image.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);
        // Runs once per image segment every time a message is parsed.
        CameraRollController.instance.AddImage(imageName);

        // The size helper is pointed at the container before the image is parented to it.
        helper.adjustImageSize.SetTarget(container);
        obj.transform.SetParent(container.transform, false);
    }
}

/*
 * Lets an input area grow with its content until it reaches maxHeight, then freezes its height and
 * turns on vertical scrolling. Update checks this every frame. The isMaxed flag makes the switch
 * one-way, so the area never returns to growing.
 */
using MyExtensions;
using UnityEngine;
using UnityEngine.UI;

public class InputScroll: MonoBehaviour {
    public RectTransform contentRectTransform;
    public LayoutElement layoutElement;
    public VerticalLayoutGroup verticalLayoutGroup;
    public ScrollRect scrollRect;

    public float maxHeight = 400f;

    private bool isMaxed = false;

    void Start() {
        scrollRect.vertical = false;
    }

    private void Update() {
        var currentHeigt = contentRectTransform.GetHeight();
        if(currentHeigt >= maxHeight && !isMaxed) {
            scrollRect.vertical = true;
            isMaxed = true;
            // Adding 60 to make sure the input isn't cut off to early
            layoutElement.preferredHeight = currentHeigt > maxHeight + 60 ? maxHeight : currentHeigt;
            verticalLayoutGroup.enabled = false;
        }
    }
}

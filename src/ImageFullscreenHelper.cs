/*
 * Opens a chat image in the fullscreen viewer when it is clicked, and passes pointer-down events
 * up to the parent so handlers above it still receive presses. Thumbnails are recognised by
 * "_thumb" in the sprite name. They are replaced by the camera_roll sprite that has the same name
 * without that marker before display.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageFullscreenHelper: MonoBehaviour, IPointerClickHandler, IPointerDownHandler {
    
    public Image image;
    
    // Start is called before the first frame update
    void Start() {

    }

    public AdjustImageSize adjustImageSize;

    private void ShowInFullscreen() {
        FullScreenImageController.instance.Show(image.sprite);
    }

    private void ShowThumbInFullscreen() {
        var thumbName = image.sprite.name;
        // A sprite named "beach_thumb" loads "beach". Replace removes every occurrence of
        // "_thumb", not only a trailing one.
        var cameraRollSprite = ResourceController.instance.LoadMultipleSprite(thumbName.Replace("_thumb", string.Empty), "camera_roll");
        FullScreenImageController.instance.Show(cameraRollSprite);
    }

    public void OnPointerDown(PointerEventData eventData) {
        // ExecuteHierarchy starts at the parent rather than at this object, so this handler is not
        // invoked again for the same event.
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerClick(PointerEventData eventData) {
        if(image.sprite.name.Contains("_thumb")) {
            // This is a thumbnail
            ShowThumbInFullscreen();
        }
        else {
            // This is a full size image
            ShowInFullscreen();
        }
    }

}

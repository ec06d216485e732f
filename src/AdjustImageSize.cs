using UnityEngine;
using UnityEngine.UI;
using MyExtensions;

/*
 * (Makes aspect ratio preserving) images responsive on width.
 * All we have to to is to set target constrainer.
 */
public class AdjustImageSize : MonoBehaviour
{
	public GameObject target;
	private Image image;
	// Use this for initialization
	void Start()
	{
        
	}

	// Update is called once per frame
	void Update()
	{
		
		if (target == null)
		{
			return;
		}
		image = GetComponent<Image>();

		if (image == null || image.sprite == null) {
			return;
		}
		//calculate width & height
		float targetWidth = target.GetComponent<RectTransform>().GetWidth();
		VerticalLayoutGroup layout = target.GetComponent<VerticalLayoutGroup>();
        // Horizontal padding of a VerticalLayoutGroup on the target is not usable width, so it is
        // subtracted.
        float padding = layout != null ? layout.padding.right + layout.padding.left : 0;
        targetWidth = targetWidth - padding;

        // For multi-platform
        float width = image.sprite.rect.width;

        //current image width minus width of holder
        float scaleFactor = targetWidth / width;

        // A sprite no wider than the space gets preferredWidth = width * scaleFactor, which equals
        // targetWidth, so it stretches to fill the width.
        if (width <= targetWidth) {

            if (image.sprite == null) return;

            LayoutElement elementSize = GetComponent<LayoutElement>();
            if (elementSize == null) return;

            elementSize.preferredWidth = image.sprite.rect.width * scaleFactor;
            return;
        }

        // Set height so aspect stays the same.
        if (image.preferredHeight == image.sprite.rect.height * scaleFactor) return;

        // This branch requires a LayoutElement, while the branch above returns without one. For
        // example, 800 tall at 0.5 gives 400.
        GetComponent<LayoutElement>().preferredHeight = image.sprite.rect.height * scaleFactor;

    }

	public void SetTarget(GameObject target)
	{
		this.target = target;
	}
}

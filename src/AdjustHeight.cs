/*
 * Sets this object's RectTransform height to the target's height plus extraMargin, rechecked every
 * frame but applied only when the target height changes. With a CanvasScaler set, a target shorter
 * than the reference height is raised toward that height.
 */
using UnityEngine;
using UnityEngine.UI;
using MyExtensions;

public class AdjustHeight : MonoBehaviour
{
    public GameObject target;
    public int extraMargin = 0;
	public CanvasScaler canvasScaler;

	/// <summary>
	/// Cached in Start, so Update must not run before Start; the target's RectTransform is the one
	/// measured.
	/// </summary>
	private RectTransform rect;
	private RectTransform ownRect;
	/// <summary>
	/// Last target height applied; it starts at 0, so a zero-height target is skipped until its
	/// height changes.
	/// </summary>
	private float oldHeight;

	// Use this for initialization
	void Start()
	{
		rect = target.GetComponent<RectTransform>();
		ownRect = gameObject.GetComponent<RectTransform>();
	}

	// Update is called once per frame
	void Update()
	{
		UpdateHeight();
	}

	public void UpdateHeight()
	{
		float targetHeight = rect.GetHeight();
		if (targetHeight == oldHeight)
		{
			return;
		}
		oldHeight = targetHeight;
		Debug.Log("Update height");

		if (canvasScaler != null)
		{
			if (targetHeight + extraMargin < canvasScaler.referenceResolution.y)
			{
				// Example: reference height 1920, margin 100, target 1000. 1100 < 1920, so
				// targetHeight becomes 1920 - 150 = 1770 and the final height is 1870.
				targetHeight = canvasScaler.referenceResolution.y - extraMargin * 1.5f;
			}
		}

		ownRect.SetHeight(targetHeight + extraMargin);
	}
}

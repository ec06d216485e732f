/*
 * Extension shorthands on RectTransform: width and height are read from its rect, and a height is
 * set through its current anchors, as AnimateScreen does to measure how far a view slides.
 */
using UnityEngine;

namespace MyExtensions
{
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}

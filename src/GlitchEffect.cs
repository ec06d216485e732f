/*
 * Gives the image its own copy of its material, so writing squeezeFactor to the shader's
 * _UvSqueeze property each LateUpdate affects only this image.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlitchEffect : MonoBehaviour
{
    public float squeezeFactor = 1.0f;
    private Material matInstance;
    private Image image;

    void Start()
    {
        image = GetComponent<Image>();
        matInstance = new Material(image.material);
        image.material = matInstance;
    }

    void LateUpdate()
    {
        matInstance.SetFloat("_UvSqueeze", squeezeFactor);
    }
}

/*
 * Drives the material's _FadeIn value from 0 to 1 over a tenth of a second each time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShatterGlass : MonoBehaviour
{
    private float fadeIn;
    private Material glassMaterial;
    private RawImage image;

    // Use this for initialization
    private void Start()
    {
        image = GetComponent<RawImage>();
        glassMaterial = image.material;
    }

    void OnEnable()
    {
        fadeIn = 0f;
    }

    // Update is called once per frame
    private void Update()
    {
        fadeIn += Time.deltaTime * 10f;
        // The clamp holds the value at 1 once the fade is done.
        glassMaterial.SetFloat("_FadeIn", Mathf.Clamp(fadeIn, 0f, 1f));
    }
}

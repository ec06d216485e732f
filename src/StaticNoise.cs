/*
 * Feeds a growing time value to this image's own material copy, advancing ten units per second and
 * restarting at zero on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaticNoise : MonoBehaviour
{
    float timeLine;
    Material matInstance;
    RawImage image;

    // Use this for initialization
    void Start()
    {
        image = GetComponent<RawImage>();
        // The copy keeps this object's _TimeLine from changing other images that share the
        // material.
        matInstance = new Material(image.material);
        image.material = matInstance;
    }

    void OnEnable()
    {
        timeLine = 0;
    }

    // Update is called once per frame
    void Update()
    {
        timeLine += Time.deltaTime * 10;
        matInstance.SetFloat("_TimeLine", timeLine);
    }
}

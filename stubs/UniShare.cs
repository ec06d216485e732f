// Stand-in for UniShare, the phone's share sheet: it prints the image it is given to share.
using System;
using UnityEngine;
using UnityEngine.UI;

public class UniShare : MonoBehaviour
{
    public void ShareImage(Image image)
    {
        Console.WriteLine("[share sheet] " + image.name);
    }
}

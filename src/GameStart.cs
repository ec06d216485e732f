using System.Collections;
using UnityEngine;

/// <summary>
/// Starts the game once every component in the scene has had its Start.
/// </summary>
public class GameStart : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return null;
        ViewController.instance.Init();
        GameController.instance.Init();
    }
}

/*
 * Keeps one shared background image and sets its sprite to the listed sprite whose name matches
 * exactly. If several match, the last one wins; if none match, nothing changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundController : MonoBehaviour {
	public static BackgroundController instance;

	public Image image;
	public List<Sprite> sprites;

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	public void ChangeBackground(string spriteName) {
		foreach (Sprite sprite in sprites) {
			if (sprite.name == spriteName) {
				image.sprite = sprite;
			}
		}
	}
}

/*
 * Collects thumbnail sprites by name and lays them out as copies of a prefab under a container.
 * Spare slots are filled with tinted placeholder tiles. AddImage only loads and records a sprite,
 * and nothing appears until Render runs, either on enable or by an explicit call. Clear empties
 * the data but leaves the existing tiles until the next Render.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraRollController : MonoBehaviour {
	public static CameraRollController instance;

	private List<Sprite> sprites = new List<Sprite>();
	/// <summary>
	/// Set of names already added, used as a guard against duplicates; only the keys matter.
	/// </summary>
	private Hashtable currentSprites = new Hashtable();

	public GameObject container;
	public GameObject imagePrefab;

	public Color placeholderColor;
	public int nrOfPlaceholders = 13; 

	private List<GameObject> children = new List<GameObject> ();

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	public void AddImage(string name) {
		if (currentSprites.ContainsKey(name)) {
			return;
		}

		currentSprites[name] = true;
		Sprite sprite = ResourceController.instance.LoadMultipleSprite(name, "_thumb");
		sprite.name = name + "_thumb";
		sprites.Add(sprite);
	}

	public void Render() {
		foreach (GameObject child in children) {
			Destroy(child);
		}
		children.Clear();

		foreach (Sprite currSprite in sprites) {
			GameObject newImage = Instantiate(imagePrefab);
			Image imageComponent = newImage.GetComponent<Image> ();
			// Each tile gets its own new Sprite over the shared texture, so the entry kept in
			// sprites is not the object the Image holds.
			imageComponent.sprite = Sprite.Create(currSprite.texture, currSprite.rect, currSprite.pivot);
			imageComponent.sprite.name = currSprite.name;
			newImage.transform.SetParent(container.transform, false);

			children.Add (newImage);
		}

		// Pads the grid up to nrOfPlaceholders tiles: 5 sprites with 13 slots give 8 placeholders,
		// and 13 or more sprites give none.
		for (int i = sprites.Count; i < nrOfPlaceholders; i++) {
			GameObject newImage = Instantiate(imagePrefab);
			Image imageComponent = newImage.GetComponent<Image> ();
			imageComponent.sprite = null;
			imageComponent.color = placeholderColor;
			newImage.GetComponent<ImageFullscreenHelper>().enabled = false;
			newImage.transform.SetParent(container.transform, false);

			children.Add (newImage);
		}
	}

	void OnEnable() {
		Render();
	}

	public void Clear() {
		sprites.Clear();
		currentSprites.Clear();
	}
}

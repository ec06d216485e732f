/*
 * Builds the chapter list from every owned checkpoint, sorted by story name, with each entry
 * showing title, description and banner. An entry can be clicked only when its checkpoint is in
 * the chain that GetCheckPointHistory walks from the first chapter. Clicking opens a confirmation
 * dialog that can reset the story to that chapter. Render runs on every enable, and the tints are
 * applied after the end of that frame, using go2Checkpoint to find each entry's checkpoint.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChaptersController : MonoBehaviour {
	public static ChaptersController instance;

	public GameObject container;
	public GameObject chapterPrefab;
	public ScrollRect scrollRect;

	public Color activeColor;
	public Color inactiveColor;

	private List<GameObject> children = new List<GameObject>();
	/// <summary>
	/// Maps each rendered entry back to its checkpoint for UpdateGradientColors; it is rebuilt on
	/// every Render.
	/// </summary>
	private Dictionary<GameObject, CheckPoint> go2Checkpoint = new Dictionary<GameObject, CheckPoint>();

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	private void Render() {
		List<CheckPoint> checkPointHistory = GameController.instance.GetCheckPointHistory();
		List<CheckPoint> allCheckPoints = GameController.instance.GetAllCheckPoints();

		// Remove old
		foreach (GameObject child in children) {
			child.GetComponent<Button>().onClick.RemoveAllListeners();
			Destroy(child);
		}
		children.Clear();

		// Sort based on Name
		allCheckPoints.Sort(delegate(CheckPoint x, CheckPoint y) {
			return x.story.Name.CompareTo(y.story.Name);
		});
			
		go2Checkpoint.Clear();

		// Render new
		int index = 0;
		foreach (CheckPoint checkpoint in allCheckPoints) {
			GameObject newGo = Instantiate(chapterPrefab);
			newGo.GetComponentInChildren<TextMeshProUGUI>().text = checkpoint.story.data.title;
			newGo.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = checkpoint.story.data.description;

			// Banner
			Sprite sprite = ResourceController.instance.LoadMultipleSprite(checkpoint.story.data.coverImage, "_banner");
			newGo.transform.Find("BannerMask/Banner").GetComponent<Image>().sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);

			newGo.transform.SetParent(container.transform, false);

			// Hide first shadow
			if (index == 0) {
				newGo.transform.Find("Shadow").gameObject.SetActive(false);
			}
			index++;

			// Lock level?
			bool isEnabled = checkPointHistory.Contains(checkpoint);
			newGo.GetComponent<Button>().interactable = isEnabled;
			// CreateClick captures this iteration's checkpoint, so each button resets its own
			// chapter.
			newGo.GetComponent<Button>().onClick.AddListener(CreateClick(checkpoint));

			go2Checkpoint[newGo] = checkpoint;

			children.Add(newGo);
		}

		// Delayed callback
		StartCoroutine(DelayedCallback(UpdateGradientColors));
	}

	IEnumerator DelayedCallback(Callback callback) {
		yield return new WaitForEndOfFrame();
		callback();
	}

	public void UpdateGradientColors() {
		List<CheckPoint> checkPointHistory = GameController.instance.GetCheckPointHistory();

		foreach (GameObject go in children) {
			// Every child must have been registered by Render; a missing key makes the dictionary
			// indexer throw.
			CheckPoint checkpoint = go2Checkpoint[go];
			bool isEnabled = checkPointHistory.Contains(checkpoint);

			// Gradient tint
			Vector3 screenPos = Camera.main.WorldToViewportPoint(go.transform.position);
			// Maps viewport height to a blend factor: y=0 gives 0.5, y=0.5 gives 0.8 and y=1 gives
			// 1.1, which Color.Lerp clamps to 1. Entries near the top therefore show the full
			// active or inactive color, and lower ones are darkened toward black.
			float percentage = Mathf.Lerp(0.5f, 1.1f, screenPos.y);
			go.transform.Find("Gradient").GetComponent<Image>().color = Color.Lerp(new Color(0,0,0,1), isEnabled ? activeColor : inactiveColor, percentage);

			// Thumbnail tint
			Image thumbBannerImage = go.transform.Find("BannerMask/Banner").GetComponent<Image>();
			Color disabledColor = new Color(1, 1, 1, 0.2f);
			Color enabledColor = new Color(1, 1, 1, 1);
			thumbBannerImage.color = isEnabled ? enabledColor : disabledColor;
		}
	}

	private UnityAction CreateClick(CheckPoint checkpoint) {
		return delegate() {
			ModalController.instance.CreateDialog(
				"Restart", 
				"Are you sure you want to restart from this chapter?", "Confirm", delegate() { }, delegate() {
					StoryController.instance.ResetStory(checkpoint.story, true);
				}
			);
		};
	}

	void OnEnable() {
		Render();
	}
}

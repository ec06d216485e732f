using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;

public class LoadingScreenController : MonoBehaviour {
	public static LoadingScreenController instance;

	public GameObject loadingScreen;
	public TextMeshProUGUI titleText;
	
	CanvasGroup canvasGroup;

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	void Start() {
		canvasGroup = loadingScreen.GetComponent<CanvasGroup>();
		loadingScreen.SetActive(false);
	}

	public void Show(string title = "Loading...") {
		loadingScreen.SetActive(true);
		canvasGroup.alpha = 1;
		titleText.text = title;
	}

	public void Hide() {
		StopCoroutine(FadeOut());
		StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut() {
		for (;;) {
			canvasGroup.alpha -= 0.05f;

			if (canvasGroup.alpha <= 0) {
				loadingScreen.SetActive(false);
				break;
			}
			yield return new WaitForSeconds(0.00001f);
		}
	}
}

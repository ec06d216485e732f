/*
 * Shows a fully opaque loading overlay with a title and hides it with a fade. Start caches the
 * CanvasGroup and hides the overlay, so Show and Hide depend on Start having run.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;

public class LoadingScreenController : MonoBehaviour {
	public static LoadingScreenController instance;

	public GameObject loadingScreen;
	public TextMeshProUGUI titleText;
	
	CanvasGroup canvasGroup;
	Coroutine fadeOut;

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
		// Stopping a running fade lets Show interrupt Hide, so the fade cannot later hide the
		// newly shown screen.
		if (fadeOut != null) StopCoroutine(fadeOut);
		loadingScreen.SetActive(true);
		canvasGroup.alpha = 1;
		titleText.text = title;
	}

	public void Hide() {
		if (fadeOut != null) StopCoroutine(fadeOut);
		fadeOut = StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut() {
		for (;;) {
			// Alpha drops by 0.05 per step, so a full fade from 1 takes about 20 steps of at least
			// one frame each.
			canvasGroup.alpha -= 0.05f;

			if (canvasGroup.alpha <= 0) {
				loadingScreen.SetActive(false);
				break;
			}
			yield return new WaitForSeconds(0.00001f);
		}
	}
}

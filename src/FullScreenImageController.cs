/*
 * Shows a sprite in a fullscreen panel whose overlay is driven by Animator triggers. Show starts
 * an idle coroutine that fires "idleClose" after more than 2 seconds; Toggle flips visibility with
 * a "toggle" trigger. Each trigger starts BlockToggle, which ignores toggles for 0.2 seconds.
 * Sharing logs a telemetry event with the sprite's name, then shares the image after a yield.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FullScreenImageController : MonoBehaviour {
	public static FullScreenImageController instance;

	public GameObject fullscreenImagePanel;
	public GameObject pictureArea;
	public GameObject topPanel;
	public GameObject bottomPanel;
	public UniShare uniShare;

	public Image image;

	private bool isVisible;
	private bool isAbleToToggle;

	private float idleTime = 0;
	private bool isIdle = true;

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	public void Show(Sprite sprite) {
		image.sprite = Sprite.Create(sprite.texture, sprite.rect, sprite.pivot);
		image.sprite.name = sprite.name;

		fullscreenImagePanel.SetActive(true);

		// Show resets every flag, so a freshly opened panel starts visible, idle and toggleable
		// with the timer at zero.
		isIdle = isVisible = isAbleToToggle = true;
		idleTime = 0;

		StartCoroutine(IdleClose());
	}

	IEnumerator IdleClose() {
		while (isIdle) {
			// WaitForSeconds(0) resumes on a later frame, so adding deltaTime each pass tracks
			// elapsed time.
			yield return new WaitForSeconds(0);
			idleTime += Time.deltaTime;

			// Example: after about 2.1 seconds without a toggle, the panel closes, and the loop
			// ends so the trigger fires only once.
			if (isIdle && isVisible && idleTime > 2f) {
				idleTime = 0;
				isVisible = isIdle = false;
				fullscreenImagePanel.GetComponent<Animator>().SetTrigger("idleClose");
				StartCoroutine(BlockToggle());
				break;
			}
		}	
		idleTime = 0;
	}

	public void Toggle() {
		if (!isAbleToToggle) {
			return;
		}

		isIdle = false;

		isVisible = !isVisible;
		fullscreenImagePanel.GetComponent<Animator>().SetTrigger("toggle");
		
		StartCoroutine(BlockToggle());

		if (isVisible) {
			isIdle = true;
		    StopCoroutine(IdleClose());
		    StartCoroutine(IdleClose());
		}
	}

	IEnumerator BlockToggle() {
		isAbleToToggle = false;
		yield return new WaitForSeconds(0.2f);
		isAbleToToggle = true;
	}

	public void TakeScreenshotAndShare() {
		TelemetryParameters telemetryParameters = new TelemetryParameters();
		telemetryParameters.Add("image_id", image.sprite.name);
		TelemetryController.instance.LogEvent("share_or_save_tapped", telemetryParameters);

		StartCoroutine(PrepareScreenshot());
	}

	IEnumerator PrepareScreenshot() {
		yield return new WaitForSeconds(0);

		uniShare.ShareImage(image);
	}
}

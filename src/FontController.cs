/*
 * Derives a font size from a 0-to-1 slider value and stores that value in PlayerPrefs under
 * "fontSize"; Start restores it, moves the slider and applies it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FontController: MonoBehaviour {
	public static FontController instance;

	public Slider fontSizeSlider;
	public float maxFontSize = 60;
	public float minFontSize = 34;
	public float fontSize = 36;

	void Awake() {
		if (instance == null) {
			DontDestroyOnLoad(this);
			instance = this;
		} else if (instance != this) {
			Destroy(this);
		}
	}

	void Start() {
		float fontSizePercentage = PlayerPrefs.GetFloat("fontSize", 0.2464261f);
		fontSizeSlider.value = fontSizePercentage;
		OnChangeFontSize(fontSizePercentage);
	}

	public void OnChangeFontSize(float value) {
		// With the field defaults, a value of 0.5 gives floor(34 + 26 × 0.5) = 47.
		fontSize = Mathf.Floor(minFontSize + (maxFontSize - minFontSize) * value);
		PlayerPrefs.SetFloat("fontSize", value);
		PlayerPrefs.Save();
	}
}

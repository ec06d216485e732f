/*
 * Animates jittering lines inside a spectrum area. StartRecording spawns nrOfLines line renderers
 * across that area, each with a randomly varied alpha, and starts a coroutine that redraws them
 * every spectrumSpeed seconds. While the increasing flag is set, the volume rises in random bursts
 * and decays. After DecreaseVolume, the volume settles at endVolume, the waveform's baseline
 * drifts down and the text fades in. StopRecording ends the coroutine, hides the group and
 * destroys the lines. The shared lines list is only emptied by StopRecording, because
 * StartRecording appends to it.
 */
using System.Collections;
using System.Collections.Generic;
using MyExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class VoiceHelper: MonoBehaviour {
    // Start is called before the first frame update
    void Start() {

    }

    public CanvasGroup canvasGroup;
    public GameObject linePrefab;
    public Button sendButton;
    public TextMeshProUGUI text;
    public GameObject spectrum;
    public InputTextReveal inputTextReveal;

    public Color color;
    public float alphaVariance = 0.7f;

    public int nrOfLines = 5;

    public float maxVolume = 35f;
    public float minVolume = 0.5f;
    public float endVolume = 20f;
    public float talkChance = 0.1f;
    public float talkVolumeVariance = 15f;

    public float volumeIncrease = 2f;

    public float volumeDecrease = 1.8f;

    public float textAlphaIncrease = 0.2f;

    public float lowerCenterSpeed = 7f;

    public float spectrumSpeed = 0.1f;
    
    private List<GameObject> lines = new List<GameObject>();

    private bool increasing = true;

    private Coroutine recordRoutine;

    public void StartRecording() {
        canvasGroup.alpha = 1;

        var rtSpectrum = spectrum.GetComponent<RectTransform>();
        for(int i = 0; i < nrOfLines; i++) {
            GameObject lineGO = Instantiate(linePrefab);
            UILineRenderer line = lineGO.GetComponent<UILineRenderer>();

            var len = line.Points.Length;
            for(int j = 0; j < len; j++) {
                // Spreads the points evenly across the spectrum width. With 5 points and a width
                // of 200, x is 0, 50, 100, 150 and 200.
                line.Points[j].x = rtSpectrum.GetWidth() * j / (len - 1);
            }

            Color variance = new Color(color.r, color.g, color.b, color.a);
            // Shifts alpha by a random amount between -alphaVariance and +alphaVariance, then
            // clamps it. With the default 0.7, a base alpha of 0.5 can land anywhere from 0 to 1.
            variance.a = Mathf.Clamp01(variance.a + (alphaVariance - Random.value * alphaVariance * 2));

            line.color = variance;
            line.SetAllDirty();

            lineGO.transform.SetParent(spectrum.transform, false);
            lines.Add(lineGO);
        }

        text.gameObject.SetActive(false);
        // The text stays hidden and transparent until DecreaseVolume reactivates it and the
        // coroutine fades it in.
        text.alpha = 0;

        increasing = true;

        // Stopping an earlier run keeps two coroutines from driving the same lines. Lines from
        // that earlier run stay in the list and are animated too.
        if(recordRoutine != null)
            StopCoroutine(recordRoutine);
        recordRoutine = StartCoroutine(RecordVoice());
    }

    private IEnumerator RecordVoice() {
        // The line count is read once, so lines added after the coroutine starts are not animated.
        int lineCount = lines.Count;

        var rtSpectrum = spectrum.GetComponent<RectTransform>();
        float center = rtSpectrum.GetHeight() * 0.5f;

        float lineVolume = 0;
        while(true) {

            yield return new WaitForSeconds(spectrumSpeed);
            for(int i = 0; i < lineCount; i++) {
                UILineRenderer line = lines[i].GetComponent<UILineRenderer>();
                int parts = line.Points.Length;
                for(int j = 0; j < parts; j++) {
                    // Amplitude tapers linearly from full at the middle point to none at the ends.
                    // With 10 points, point 5 gets full volume, point 9 gets 0.2 of it and point 0
                    // gets none.
                    float distanceFromCenter = Mathf.Abs(j - parts * 0.5f);
                    float percentage = distanceFromCenter / (parts * 0.5f);
                    float y = center + (lineVolume - (Random.value * lineVolume * 2)) * (1 - percentage);
                    // Negative heights are clamped to 0.
                    line.Points[j].y = y > 0 ? y : 0;
                }
                line.SetAllDirty();
            }

            if(increasing) {
                // A burst is 80 to 100 percent of talkVolumeVariance, which is 12 to 15 with the
                // defaults. Each tick adds one with probability talkChance, and the total is then
                // clamped to the range from 0 to maxVolume.
                float volume = (0.8f + (Random.value * 0.2f)) * talkVolumeVariance;
                lineVolume += Random.value < talkChance ? volume : 0;
                lineVolume = lineVolume > maxVolume ? maxVolume : lineVolume;
                lineVolume = lineVolume < 0 ? 0 : lineVolume;

                // Below minVolume, the volume is pushed up by volumeIncrease and the text reveal
                // is paused. Otherwise it decays by volumeDecrease. With the defaults, 0 becomes
                // 2, then 0.2, then 2.2, so the volume never rests at zero.
                if(lineVolume < minVolume) {
                    inputTextReveal.PauseTemporarily();
                    lineVolume += volumeIncrease;
                }
                else {
                    lineVolume -= volumeDecrease;
                }
            }
            else {
                lineVolume -= volumeDecrease;
                text.alpha += textAlphaIncrease;
                // Moves the baseline toward 0 by lowerCenterSpeed each tick, shifting the whole
                // waveform.
                center -= lowerCenterSpeed;
                center = center < 0 ? 0 : center;
                // Volume falls by volumeDecrease each tick until it reaches endVolume. A volume
                // already below endVolume jumps straight up to it.
                lineVolume = lineVolume < endVolume ? endVolume : lineVolume;
            }
        }
    }

    public void DecreaseVolume() {
        // Only flips the flag; the running coroutine picks it up on its next tick.
        increasing = false;
        text.gameObject.SetActive(true);
    }

    public void StopRecording() {
        if(recordRoutine != null) {
            StopCoroutine(recordRoutine);
            recordRoutine = null;
        }
        canvasGroup.alpha = 0;
        // Destroying and clearing the lines lets the next StartRecording build a fresh set.
        foreach(GameObject line in lines) {
            Destroy(line);
        }
        lines.Clear();
    }
}

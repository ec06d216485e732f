using UnityEngine;
using UnityEngine.UI;

public class ShareImageHelper: MonoBehaviour {
    public Sprite iconIos;
    public Sprite iconAndroid;
    public Image shareIcon;
    // Start is called before the first frame update
    void Start() {
#if UNITY_IOS
        shareIcon.sprite = iconIos;
#else
        shareIcon.sprite = iconAndroid;
#endif
    }
}

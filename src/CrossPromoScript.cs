/*
 * Shows a promotional pop-up when the device has a network connection, downloading a link text
 * from url and an image from url1 in two parallel coroutines. The image is fitted to the panel's
 * height, and its width follows the image's proportions. Play opens the downloaded link, and an
 * empty text download closes the pop-up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CrossPromoScript : MonoBehaviour {
    static bool salio;

    public RawImage img;
    public string url;      /*link text*/
    public string url1;     /*image*/
    public GameObject loadingAnim;

    string texts = string.Empty;

    void Start() {
        // Once salio is set, later Start calls skip the pop-up.
        if (salio == false) {
            if (Application.internetReachability != NetworkReachability.NotReachable) {
                transform.GetChild(0).gameObject.SetActive(true);
                salio = true;
                StartCoroutine(LoadText());
                StartCoroutine(LoadImage());

                RectTransform rt = img.GetComponent<RectTransform>();
                rt.localScale = new Vector3(1f, 1f, 1f);
                rt.sizeDelta = rt.parent.GetComponent<RectTransform>().rect.size;

                // Until the image arrives, the width is height times 624/1280; for example, a
                // panel height of 1000 gives a width of 487.5.
                rt.sizeDelta = new Vector2(rt.sizeDelta.y / 1280 * 624, rt.sizeDelta.y);

            }
        }
    }

    IEnumerator LoadImage() {
        yield return 0;
        WWW imgLink = new WWW(url1);
        yield return imgLink;
        img.texture = imgLink.texture;
        imgLink.Dispose();
        img.color = Color.white;

        RectTransform imgRect = img.GetComponent<RectTransform>();//aspect ratio
        // Keeps the current height and scales the width to the texture's proportions; for example,
        // a 512×1024 texture at height 800 gives a width of 400.
        imgRect.sizeDelta = new Vector2(imgRect.sizeDelta.y / img.texture.height * img.texture.width, imgRect.sizeDelta.y);

        if (loadingAnim != null) {
            loadingAnim.gameObject.SetActive(false);
        }
    }

    IEnumerator LoadText() {
        yield return 0;
        WWW textLink = new WWW(url);
        yield return textLink;
        texts = textLink.text;
        textLink.Dispose();
        if (texts == string.Empty) {
            OnClickQuit();
        }
    }
    public void OnClickPlay() {
        if (texts != string.Empty) {
            Application.OpenURL(texts);
            OnClickQuit();
        }
    }
    public void OnClickQuit() {
        transform.GetChild(0).gameObject.SetActive(false);
    }

}

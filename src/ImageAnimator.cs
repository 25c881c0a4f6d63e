/*
 * Plays a looping sprite animation on this GameObject's Image, starting a new coroutine each time
 * the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using PlayFab;

public partial class ImageAnimator : MonoBehaviour
{
    public Sprite[] Sprites;
    public float AnimSpeed;

    // Use this for initialization
    void OnEnable()
    {
        StartCoroutine(StartAnim());
    }
    
    /// <summary>
    /// Shows each sprite for AnimSpeed seconds; an empty Sprites array ends the coroutine at once.
    /// </summary>
    private IEnumerator StartAnim()
    {
        for (int i = 0; i < Sprites.Length; i++)
        {
            GetComponent<Image>().sprite = Sprites[i];
            yield return new WaitForSeconds(AnimSpeed);
            // At the last frame i becomes -1, so the loop increment restarts at 0: with 3 sprites
            // the order is 0, 1, 2, 0, and the loop never ends.
            if (i == Sprites.Length - 1)
            {
                i = -1;
            }
        }
    }
}

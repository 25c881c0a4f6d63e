/*
 * Tints its own image half-transparent black and launches every child reward icon, each set to
 * grant RewPerCoin.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class CoinStartAnim : MonoBehaviour {
	public int RewPerCoin;

	void Start () {

        GetComponent<Image>().color = new Color(0,0,0,0.5f);
        foreach(Transform child in transform)
        {
            child.GetComponent<CoinRewIngame>().RewToGive = RewPerCoin;
            child.gameObject.SetActive(true);
        }
	}
	

}

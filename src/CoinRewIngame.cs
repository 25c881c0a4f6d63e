/*
 * Animates a reward icon that bursts to a random nearby point, then flies to FinalPos, fades out
 * there and credits coins or lives once. OnEnable picks the burst point and starts a coroutine
 * that later retargets Update's easing to FinalPos. After paying out, the icon restores its
 * parent, position and color and deactivates, ready to be enabled again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class CoinRewIngame : MonoBehaviour
{
    public Transform FinalPos;
    public bool IsLife;
    public int RewToGive;
    public float ExplosionDistance;
    public float TimeAfterExplosion;
    public float ExplosionSpeed;
    public float FinalPosSpeed;

    Transform StartParent;
    Vector3 StartPos;
    Vector3 ClosestPos;
    bool ClosingDone;
    bool gaveReward;

    private void OnEnable()
    {
        StartParent = this.transform.parent;
        StartPos = this.transform.position;
        // The burst point is offset by up to ExplosionDistance in x and y only, keeping the
        // original depth.
        ClosestPos = new Vector3(transform.position.x + Random.Range(-ExplosionDistance, ExplosionDistance), transform.position.y + Random.Range(-ExplosionDistance, ExplosionDistance), transform.position.z);

        StartCoroutine(WaitForExplosion());
    }

    IEnumerator WaitForExplosion()
    {
        yield return new WaitForEndOfFrame();

        // After one frame the icon is moved four levels up the hierarchy, so its parent chain must
        // be at least that deep.
        transform.SetParent(transform.parent.parent.parent.parent);

        yield return new WaitForSeconds(TimeAfterExplosion + Random.Range(0, 1));

        ClosingDone = true;
        ClosestPos = FinalPos.position;
    }
    void Update()
    {
        if (!ClosingDone)
            transform.position = Vector3.Lerp(transform.position, ClosestPos, Time.deltaTime * ExplosionSpeed);
        else
            transform.position = Vector3.Lerp(transform.position, ClosestPos, Time.deltaTime * FinalPosSpeed);

        if (Vector3.Distance(transform.position, FinalPos.position) <= 0.1f)
        {
            // Within 0.1 units, alpha drops by 20% per frame, and RGB is forced to white. From an
            // alpha of 1 it falls below 0.1 after 11 frames (0.8^11 ≈ 0.086).
            GetComponent<Image>().color = new Color(1, 1, 1, GetComponent<Image>().color.a * 0.8f);

            if (GetComponent<Image>().color.a < 0.1f && !gaveReward)
            {
                gaveReward = true;
                if (!IsLife)
                {
                    MultiplayerParams.Instance.ModifyUserCoins(RewToGive);
                    TopPannelInfo.UpdateCoins();
                }
                else
                {
                    DataSaveManager.lives += RewToGive;
                    DataSaveManager.energy.UpdateEnergyFromManager();
                    TopPannelInfo.UpdateLife();
                    DataSaveManager.SaveData();
                }
                ClosingDone = false;
                this.transform.SetParent(StartParent);
                transform.position = StartPos;
                GetComponent<Image>().color = Color.white;
                gaveReward = false;
                gameObject.SetActive(false);
            }

        }
    }
}

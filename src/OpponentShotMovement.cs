// The opponent's footballer in the match scene: stands by the ball on the opponent's turn, kicks when the shot data is in, hides on the local turn.
using System.Collections;
using UnityEngine;

public class OpponentShotMovement : MonoBehaviour
{
    public GameObject model;
    public Vector3 offset = new Vector3(-0.6f, 0f, -1.2f);
    public float kickTime = 0.6f;

    Animator anim;
    OpponentTurnFaker faker;
    MultiplayerLevelManager mp;

    void Start()
    {
        anim = GetComponent<Animator>();
        faker = GetComponent<OpponentTurnFaker>();
        mp = GameObject.Find("GameManagerCanvas").GetComponent<MultiplayerLevelManager>();
    }

    public void OpponentHasShot()
    {
        StartCoroutine(Kick());
    }

    IEnumerator Kick()
    {
        anim.SetTrigger("shoot");
        yield return new WaitForSeconds(kickTime);
        faker.AnimEventStartPath();
    }

    public void Hide()
    {
        model.SetActive(false);
    }

    public IEnumerator ActivateOpponent()
    {
        yield return new WaitForEndOfFrame();
        Show();
    }

    public IEnumerator ForceActivate()
    {
        Show();
        yield break;
    }

    void Show()
    {
        transform.position = mp.GetCurrentShootPosition() + offset;
        model.SetActive(true);
        anim.Play("idle", 0, 0);
    }
}

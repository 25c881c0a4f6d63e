/*
 * Replays the opponent's shot locally from data passed in by other code. Path points are queued
 * into ballPath. The last point carries the goalkeeper-save flag, which is handed to both the ball
 * path and the goalkeeper before the path is calculated and the shot animation starts. The other
 * methods forward goalkeeper parameters, ball visibility, shot timing and opponent activation to
 * FollowPath, GoalKeeperFlyFaker and the OpponentShotMovement on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class OpponentTurnFaker : MonoBehaviour 
{
    public FollowPath ballPath;
    public GoalKeeperFlyFaker _gkFly;

    OpponentShotMovement opponentMovement;
    bool isSimulating;
    Animator oppAnim;

    private void Start()
    {
        opponentMovement = GetComponent<OpponentShotMovement>();
        isSimulating = false;
        // The Animator is read from the OpponentShotMovement's GameObject, so that component must
        // be on this object before Start runs.
        oppAnim = opponentMovement.GetComponent<Animator>();
    }

    public void AnimEventStartPath()
    {
        ballPath.StartPath();
    }

    internal void GetLocalPath(out List<Vector3> points)
    {
        points = new List<Vector3>();
        // The new list is replaced by whatever RetrieveLocalPath assigns to the out parameter.
        ballPath.RetrieveLocalPath(out points);
    }

    public void StartShotAnim()
    {
        opponentMovement.OpponentHasShot();
    }

    internal void StopBallRec()
    {
        
    }

    internal void AddPathPoint(Vector3 point, bool isLast, bool gksave)
    {
        ballPath.ReceivePathPoint(point);

        // On the last point, the save flag is set on both path and goalkeeper, and the path is
        // calculated before the shot animation starts. Points sent after this are not calculated
        // until another last point arrives.
        if (isLast)
        {
            ballPath.SetGKSave(gksave);
            _gkFly.ReceiveGKSave(gksave);
            ballPath.CalculatePath();
            StartShotAnim();
        }
    }

    internal void AddJumpDistance(float jumpDistance)
    {
        _gkFly.ReceiveJumpDistance(jumpDistance);
    }

    internal void HideBall()
    {
        ballPath.HideBall();
    }

    internal void ShowBall()
    {
        ballPath.ShowBall();
    }

    internal void SetShootTime(float time)
    {
        ballPath.SetShootTime(time);
    }

    internal void HideOpponent()
    {
        HideBall();
        opponentMovement.Hide();
    }

    internal void BallHitPole()
    {
        ballPath.AddPathPoint();
    }

    internal void ReceiveGKParams(float height, float distance, float direction, Vector3 target)
    {
        _gkFly.ReceiveAnimParemeters(height, distance, direction, target);
    }

    internal void ForceActivate()
    {
        // ForceActivate and ActivateOpponent are coroutines on OpponentShotMovement, so they are
        // started from here.
        StartCoroutine(opponentMovement.ForceActivate());
    }

    internal void ActivateOpponent()
    {
        StartCoroutine(opponentMovement.ActivateOpponent());
    }
}

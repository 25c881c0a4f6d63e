// Stand-in for the soccer kit's goal judge (GoalDetermine, Area, Wall, CameraManager): goal or miss from the aimed point,
// the keeper's reach and the wall; no physics.
using System;
using UnityEngine;

public enum Area { None, Normal, Left, Middle, Right, CornerLeft, CornerRight }

public class GoalDetermine : MonoBehaviour
{
    public static GoalDetermine share;
    public static Action<bool, Area> EventFinishShoot;

    const int Miss = 0, Goal = 1, Saved = 2, Blocked = 3;
    bool _checkOpp;

    void Awake() { share = this; }

    /// <summary>The centre of the goal line on the ground.</summary>
    internal static Vector3 Centre { get { return share != null ? share.transform.position : Vector3.zero; } }

    /// <summary>Inside the mouth (|x| &lt; 3.66, 0 &lt; y &lt; 2.44), not blocked by the wall nor saved by the keeper, is a goal;
    /// its area: above 1.5 m high, outside 2.4 m wide a corner, the middle inside; below, a side outside 2.4 m, normal inside.</summary>
    internal static int Judge(Vector3 aim, out Area area)
    {
        area = Area.None;
        if (Mathf.Abs(aim.x) >= 3.66f || aim.y <= 0 || aim.y >= 2.44f) return Miss;
        if (Wall.share != null && Wall.share.Blocks(aim)) return Blocked;
        if (GoalKeeper.share != null && GoalKeeper.share.Saves(aim)) return Saved;
        bool side = Mathf.Abs(aim.x) > 2.4f, high = aim.y > 1.5f;
        area = side ? (high ? (aim.x < 0 ? Area.CornerLeft : Area.CornerRight) : (aim.x < 0 ? Area.Left : Area.Right))
                    : (high ? Area.Middle : Area.Normal);
        return Goal;
    }

    internal static void Finish(int outcome, Area area)
    {
        Debug.Log(outcome == Goal ? "Goal! " + area : outcome == Saved ? "Saved by the keeper" : outcome == Blocked ? "Blocked by the wall" : "Missed");
        if (outcome == Saved && GoalKeeper.EventBallHitGK != null) GoalKeeper.EventBallHitGK();
        if (EventFinishShoot != null) EventFinishShoot(outcome == Goal, area);
    }

    /// <summary>Arms the goal-line check for the opponent's replayed shot.</summary>
    public void CheckOppGoal() { _checkOpp = true; }

    /// <summary>The ball crossed the goal line: counts once for an armed replay.</summary>
    public void CheckGoal()
    {
        if (!_checkOpp) return;
        _checkOpp = false;
        Debug.Log("The opponent's ball crossed the goal line");
    }
}

public class Wall : MonoBehaviour
{
    public static Wall share;

    bool _isWall;
    float _jump;

    public bool IsWall { set { _isWall = value; } }

    void Awake() { share = this; }

    void Update()
    {
        if (_jump > 0 && (_jump -= Time.deltaTime) <= 0) transform.position -= new Vector3(0, 0.5f, 0);
    }

    /// <summary>Stands the wall 9.15 m from the ball towards the goal, or out of the way when there is none.</summary>
    public void setWall(Vector3 ballPosition, bool flag)
    {
        _jump = 0;
        transform.position = _isWall ? Vector3.MoveTowards(ballPosition, GoalDetermine.Centre, 9.15f) : new Vector3(0, -100, 0);
    }

    public void JumpNow()
    {
        _jump = 0.5f;
        transform.position += new Vector3(0, 0.5f, 0);
    }

    /// <summary>The wall covers the centre of the goal up to 1.8 m.</summary>
    internal bool Blocks(Vector3 aim) { return _isWall && Mathf.Abs(aim.x) < 1.5f && aim.y < 1.8f; }
}

public class CameraManager : MonoBehaviour
{
    public static CameraManager share;

    Vector3 _start;

    void Awake()
    {
        share = this;
        _start = transform.position;
    }

    public void reset() { transform.position = _start; }
}

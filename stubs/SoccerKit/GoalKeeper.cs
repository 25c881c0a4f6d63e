// Stand-in for the soccer kit's goalkeeper (GoalKeeper, GoalKeeperLevel, GoalKeeperClone, GoalKeeperHorizontalFly):
// the keeper saves every shot within its reach of a point 1 m above the centre of the goal line.
using System;
using UnityEngine;

public class GoalKeeper : MonoBehaviour
{
    public static GoalKeeper share;
    public static Action EventBallHitGK;
    /// <summary>The keeper's jump: the height, distance and direction (0 right, 1 left) of its dive and the ball's target.</summary>
    public static Action<float, float, float, Vector3> EventJump;
    /// <summary>The seconds from the shot to the keeper's jump (it jumps as the ball is kicked).</summary>
    public static Action<float> EventJumpDistance;

    /// <summary>0 when the keeper dives to the right (x &gt;= 0), 1 to the left.</summary>
    public int _direction;

    Vector3 _start;

    void Awake()
    {
        share = this;
        _start = transform.position;
    }

    public void reset()
    {
        _direction = 0;
        transform.position = _start;
    }

    internal bool Saves(Vector3 aim)
    {
        float reach = GoalKeeperLevel.share != null ? GoalKeeperLevel.share.Reach : 1.4f;
        _direction = aim.x >= 0 ? 0 : 1;
        transform.position = _start + new Vector3(Mathf.Clamp(aim.x, -reach, reach), 0, 0);
        if (EventJump != null) EventJump(aim.y, Mathf.Abs(aim.x), _direction, GoalDetermine.Centre + aim);
        if (EventJumpDistance != null) EventJumpDistance(0);
        return aim.x * aim.x + (aim.y - 1f) * (aim.y - 1f) <= reach * reach;
    }
}

public class GoalKeeperLevel : MonoBehaviour
{
    public static GoalKeeperLevel share;

    int _level = 1;

    void Awake() { share = this; }

    public void setLevel(int level) { _level = level; }

    /// <summary>1.4 m at level 1, 0.2 m more a level, at most 2.4 m.</summary>
    internal float Reach { get { return Mathf.Min(1.2f + 0.2f * _level, 2.4f); } }
}

public class GoalKeeperClone : MonoBehaviour
{
    public static GoalKeeperClone share;

    public float nearDistanceRight = 0.5f, nearDistanceLeft = 0.5f;

    void Awake() { share = this; }
}

/// <summary>Tuning of the keeper's sideways dive, read by the replay keeper (GoalKeeperFlyFaker._gkhf).</summary>
public class GoalKeeperHorizontalFly : MonoBehaviour
{
    public float _deltaDistance = 1.5f;
    public AnimationCurve _curve = AnimationCurve.Linear(0, 0, 1, 1);
    public float _postSaveMoveDuration = 0.5f;
}

/*
 * Drives the keeper's Animator while an opponent's shot is replayed, using parameters received
 * beforehand (height, distance, direction, ball target, save flag, jump delay). StartGKAnim loads
 * the animator parameters and starts the clock. FixedUpdate triggers the dive once jumpDistance
 * seconds have passed. While the animator is idle or side-stepping, Update keeps recomputing the
 * horizontal dive span toward the target's x, and during "save" it moves x along _gkhf's curve.
 * After the animator leaves those states, the keeper slides on for _postSaveMoveDuration and the
 * replay mode ends; StopGKAnim zeroes the parameters and resets the shared GoalKeeper.
 */
using UnityEngine;

public partial class GoalKeeperFlyFaker : MonoBehaviour
{
    public GoalKeeperHorizontalFly _gkhf;

    Transform _cachedTrans;
    Animator _gkAnim;
    bool _oppShoot, _jumped, _gksave, isSaving, _updateDirection, justFinishedSaving;
    float _height, _distance, _direction, jumpDistance, animTime, _postSaveMoveDurationDeltaTime;
    float _sign, deltaX, beginX, endX, _postSaveMoveSpeed;
    Vector3 _ballTarget;

    // Start is called before the first frame update
    void Start()
    {
        _cachedTrans = transform;
        _gkAnim = GetComponent<Animator>();
        _oppShoot = false;
        _jumped = false;
    }

    public void ReceiveAnimParemeters(float height, float distance, float direction, Vector3 target)
    {
        _height = height;
        _distance = distance;
        _direction = direction;
        _ballTarget = target;
    }

    public void ReceiveGKSave(bool gksave)
    {
        _gksave = gksave;
    }

    public void ReceiveJumpDistance(float distance)
    {
        // Used in FixedUpdate as a delay in seconds after StartGKAnim, not as a length.
        jumpDistance = distance;
    }

    public void StartGKAnim()
    {
        _postSaveMoveDurationDeltaTime = 0;
        _oppShoot = true;
        _jumped = false;
        isSaving = true;
        _updateDirection = true;

        _gkAnim.SetFloat("distance", _distance);
        _gkAnim.SetFloat("height", _height);
        _gkAnim.SetFloat("direction", _direction);
        _gkAnim.SetInteger("move", 0);
        _gkAnim.SetBool("jump", false);
        _gkAnim.SetBool("hasBall", _gksave);
        animTime = Time.time;
    }

    public void StopGKAnim()
    {
        _oppShoot = false;
        _gkAnim.SetFloat("distance", 0);
        _gkAnim.SetFloat("height", 0);
        _gkAnim.SetFloat("direction", 0);
        _gkAnim.SetBool("jump", false);
        GoalKeeper.share.reset();
    }

    private void CalculateFlyingDistance()
    {
        // Example: target x 3, keeper x 1, near 1.5, _deltaDistance 1 gives distance 2, farL 2.5
        // and threshold 1.8, so move is set to 1, deltaX is 0.5, endX is 1.5 and the post-save
        // speed is 1; a distance below near makes deltaX negative.
        float distance = _ballTarget.x - _cachedTrans.position.x;
        _sign = Mathf.Sign(distance);

        distance = Mathf.Abs(distance);
        float near;
        // A shared _direction of 0 selects the right-side near distance; any other value selects
        // the left.
        if (GoalKeeper.share._direction == 0)
            near = GoalKeeperClone.share.nearDistanceRight;
        else
            near = GoalKeeperClone.share.nearDistanceLeft;
        float farL = near + _gkhf._deltaDistance;
        distance = Mathf.Clamp(distance, 0f, farL);

        if (distance > farL - _gkhf._deltaDistance * 0.7f)
            _gkAnim.SetInteger("move", (int)_sign);
        deltaX = distance - near;
        beginX = _cachedTrans.position.x;
        endX = beginX + deltaX * _sign;
        _postSaveMoveSpeed = deltaX * 2;
    }

    void Update()
    {
        if (_oppShoot) //oppshoot
        {
            // Checks layer 0's current state; only the four state names below are handled
            // specially.
            AnimatorStateInfo stateInfo = _gkAnim.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.IsName("idle")
            || stateInfo.IsName("move left")
            || stateInfo.IsName("move right"))
            {
                CalculateFlyingDistance();
            }
            else if (stateInfo.IsName("save"))
            {
                _updateDirection = false;
                Vector3 pos = _cachedTrans.position;
                // Interpolates x between the span computed while idle, following the curve over
                // the state's normalized time.
                pos.x = Mathf.Lerp(beginX, endX, _gkhf._curve.Evaluate(stateInfo.normalizedTime));
                _cachedTrans.position = pos;
            }
            else if (stateInfo.IsName("save center"))
            {
                _updateDirection = false;
            }
            else
            {
                // Any other state ends the save, and justFinishedSaving stays set until
                // ResetSaveStatus clears it.
                isSaving = false;
            }

            if (!isSaving)
                justFinishedSaving = true;

            if (justFinishedSaving)
                MoveAfterSave();
        }
    }

    void MoveAfterSave()
    {
        _postSaveMoveDurationDeltaTime += Time.deltaTime;
        // The duration check runs before the move, so the frame that reaches it still moves once;
        // clearing _oppShoot then stops all further updates.
        if (_postSaveMoveDurationDeltaTime >= _gkhf._postSaveMoveDuration)
            ResetSaveStatus();
       Vector3 pos = _cachedTrans.position;
        pos.x += Time.deltaTime * _postSaveMoveSpeed * _sign;
        _cachedTrans.position = pos;
    }

    void ResetSaveStatus()
    {
        justFinishedSaving = false;
        isSaving = true;
        _oppShoot = false;
    }

    private void FixedUpdate()
    {
        // _jumped makes the dive fire only once per StartGKAnim.
        if (_oppShoot && (Time.time - animTime > jumpDistance) && !_jumped)
        {

            // Distances below 0.15 use the center save; Play restarts the chosen state from its
            // beginning.
            if (_distance < .15f)
            {
                _gkAnim.Play("save center", 0, 0);
            }
            else
            {
                _gkAnim.Play("save", 0, 0);
            }
            _jumped = true;
            _gkAnim.SetInteger("move", 0);
        }
    }
}

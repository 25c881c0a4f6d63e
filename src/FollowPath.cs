/*
 * Records a live shot by sampling the ball's position while a shot is in flight, then reports the
 * result to the multiplayer manager: the elapsed time, a tier and score derived from the goal
 * area, and whether the keeper saved it. For replaying an opponent's shot, points arrive through
 * ReceivePathPoint and CalculatePath copies them into an array, dividing the shot duration across
 * them. StartPath then runs a coroutine that moves this object through each point in turn. At the
 * end it either glides to the keeper's hand bone and stays pinned there, or hands the body to
 * physics for a moment, then freezes it and tells the manager the opponent shot ended.
 * SetShootTime must be called before CalculatePath, because the per-segment time is derived from
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class FollowPath : MonoBehaviour
{
    public float recordStepTime = 0.05f, ballToBoneSpeed = 2f;
    public Renderer trueBallMesh;
    public GameObject ball;
    public Transform handBone;
    public GoalKeeperFlyFaker gkFaker;
    public GoalDetermine gd;
    public AudioClip[] clips;

    AudioSource audioSource;
    Rigidbody rb;
    MultiplayerLevelManager mp;
    List<Vector3> points;
    Vector3[] positions;
    bool _gksave, _moving, _recording;
    float animationDuration, recordTime, startRecordTime, startAnimTime, maxLerpTime;
    int currentPos;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        _gksave = _moving = false;
        mp = GameObject.Find("GameManagerCanvas").GetComponent<MultiplayerLevelManager>();
        points = new List<Vector3>();
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
    }

    /// <summary>
    /// The out parameter ends up referring to the same list as points, not a copy, so a later
    /// StartRecording or CalculatePath clears what the caller holds.
    /// </summary>
    internal void RetrieveLocalPath(out List<Vector3> path)
    {
        path = new List<Vector3>();
        path = points;
    }

    private void OnEnable()
    {
        Shoot.EventShoot += StartRecording;
        GoalDetermine.EventFinishShoot += StopRecording;
        GoalKeeper.EventBallHitGK += StopRecordingGKSave;
    }
    private void OnDisable()
    {
        Shoot.EventShoot -= StartRecording;
        GoalDetermine.EventFinishShoot -= StopRecording;
        GoalKeeper.EventBallHitGK -= StopRecordingGKSave;
    }

    internal void SetShootTime(float time)
    {
        animationDuration = time;
    }

    internal void HideBall()
    {
        _moving = false;
        _gksave = false;
        // Parks the ball far below the field at y = -200 and shows the real ball mesh; ShowBall
        // does the reverse.
        transform.position = new Vector3(0, -200, 0);
        rb.isKinematic = true;
        rb.useGravity = false;
        trueBallMesh.enabled = true;
    }

    internal void ShowBall()
    {
        transform.position = mp.GetCurrentShootPosition();
        trueBallMesh.enabled = false;
    }

    internal void SetGKSave(bool gksave)
    {
        _gksave = gksave;
    }

    // Update is called once per frame
    void Update()
    {
        // Samples at most once per frame and only after more than recordStepTime has passed; at
        // 0.05 s and about 60 fps, that is roughly every third or fourth frame.
        if (_recording && (Time.time - recordTime) > recordStepTime)
        {
            recordTime = Time.time;
            points.Add(ball.transform.position);
        }

        // _moving is set only after the keeper-save glide, so the ball then follows the hand bone
        // every frame.
        if (_moving)
        {
            transform.position = handBone.position;
        }
    }

    public void StartRecording()
    {
        // Repeated shoot events are ignored while a recording is in progress; the first point is
        // the ball's position at the moment of the shot.
        if (!_recording)
        {
            _moving = false;
            positions = null;
            points.Clear();
            points.Add(ball.transform.position);
            recordTime = Time.time;
            startRecordTime = Time.time;
            _recording = true;
        }
    }

    public void StopRecording(bool isGoal,Area area)
    {
        if (_recording)
        {
            // startRecordTime is reused here to hold the elapsed shot duration instead of the
            // start time.
            startRecordTime = Time.time - startRecordTime;
            points.Add(ball.transform.position);
            _recording = false;
            mp.FinishTurnTimer();
            // Area maps to tiers: corners give 3, Left/Middle/Right give 2, Normal gives 1,
            // anything else 0; the score below uses the same grouping (100/50/25/0), so Area.Left
            // sends tier 2 and score 50.
            mp.ShootEvent((area == Area.CornerLeft || area == Area.CornerRight) ? 3 : (area == Area.Left || area == Area.Middle || area == Area.Right) ? 2 : (area == Area.Normal) ? 1 : 0);
            int shootScore = (area == Area.CornerLeft || area  == Area.CornerRight) ? 100 :
                              (area == Area.Left || area == Area.Middle || area == Area.Right) ? 50 :
                              (area == Area.Normal) ? 25 :
                              0;

            mp.TurnEndedBallStopped(false, startRecordTime, shootScore);
        }
    }

    public void AddPathPoint()
    {
        if (_recording)
        {
            // Forces an extra sample outside the timer and restarts the step interval from now.
            recordTime = Time.time;
            points.Add(ball.transform.position);
        }
    }

    public void StopRecordingGKSave()
    {
        if (_recording)
        {
            // A keeper save always reports tier 0 and score 0, with the first TurnEndedBallStopped
            // argument set to true.
            startRecordTime = Time.time - startRecordTime;
            points.Add(ball.transform.position);
            _recording = false;
            mp.ShootEvent(0);
            mp.FinishTurnTimer();
            mp.TurnEndedBallStopped(true,startRecordTime,0);
        }
    }

    IEnumerator FollowPathRoutine()
    {
        Wall.share.JumpNow();

        if (rb)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        gkFaker.StartGKAnim();
        _moving = false;
        // Starts at the first segment; the physics branch below reads positions[currentPos - 2],
        // which needs at least two points.
        currentPos = 1;
        transform.position = positions[currentPos - 1];
        gd.CheckOppGoal();

        yield return new WaitForEndOfFrame();
        PlayShotAudio();

        float lerp = 0;
        startAnimTime = Time.time;
        while (currentPos < positions.Length)
        {
            lerp += Time.deltaTime;

            // lerp counts seconds within the current segment, so each segment lasts maxLerpTime;
            // with animationDuration 1 s and 20 points, that is 0.05 s per segment, or about 0.95
            // s over 19 segments.
            transform.position = Vector3.Lerp(positions[currentPos - 1], positions[currentPos],
                lerp / maxLerpTime);

            // Snaps to the segment end and drops any overshoot, so each segment takes at least one
            // frame.
            if ((lerp / maxLerpTime) >= 1f)
            {
                transform.position = positions[currentPos];
                lerp = 0f;
                currentPos++;
            }
            yield return new WaitForEndOfFrame();
        }


        if (_gksave)
        {
            lerp = 0;
            while (lerp < 1)
            {
                // The hand bone is read every frame so the ball tracks a moving hand; with
                // ballToBoneSpeed 2, the glide takes about 0.5 s.
                transform.position = Vector3.Lerp(positions[currentPos - 1], handBone.position, lerp);
                lerp += Time.deltaTime*ballToBoneSpeed;
                yield return new WaitForEndOfFrame();
            }
            _moving = true;


        }
        else
        {
            if (rb)
            {
                rb.isKinematic = false;
                rb.useGravity = true;
                // Continues along the direction of the last segment at a fixed speed of 1.5.
                rb.velocity = (positions[currentPos - 1] - positions[currentPos - 2]).normalized * 1.5f;
            }
        }

        // After 1.5 s the ball is frozen in both branches.
        yield return new WaitForSeconds(1.5f);
        if (rb)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.velocity = Vector3.zero;
        }


        //Desactivate gk anim!
        if (mp)
        {
            // The keeper animation is stopped only when the manager reference exists.
            gkFaker.StopGKAnim();
            mp.OpponentShootEnded();
        }
    }



    void PlayShotAudio()
    {
        // Random.Range with int arguments excludes the upper bound, so any clip can be picked;
        // clips must not be empty.
        int index = Random.Range(0, clips.Length);
        audioSource.clip = clips[index];
        audioSource.Play();
    }


    public void CalculatePath()
    {
        positions = new Vector3[points.Count];
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = points[i];
        }

        // Splits the total duration evenly by point count, not by segment count.
        maxLerpTime = animationDuration / positions.Length;

        // Clearing here lets the next received path start from an empty list.
        points.Clear();
    }

    public void ReceivePathPoint(Vector3 point)
    {
        points.Add(point);
    }

    public void StartPath()
    {
        StartCoroutine(FollowPathRoutine());
    }
}

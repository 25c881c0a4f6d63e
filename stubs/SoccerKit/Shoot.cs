// Stand-in for the soccer kit's shooters (Shoot, ShootAI): a swipe, mouse down then up at the aimed point of the goal mouth
// (x metres from the goal centre, y metres high), kicks the ball there in a straight line; the goal decides on arrival.
using System;
using System.Collections;
using UnityEngine;

public class Shoot : MonoBehaviour
{
    public static Shoot share;
    public static Action EventShoot;

    public GameObject _ball;
    public bool _enableTouch = true;
    public bool _isShooting;
    public float _speedMax = 25f, _speedMin = 15f, factorLeftRightMultiply = 1f, _distanceMinX = 1f, _distanceMaxX = 4f;

    protected Vector3 _start;
    bool _touching, _flying;
    float _time, _duration, _rest;
    Vector3 _from, _target;
    int _outcome;
    Area _area;

    protected void Awake()
    {
        share = this;
        if (_ball == null) _ball = gameObject;
        _start = _ball.transform.position;
    }

    protected void Update()
    {
        if (_flying)
        {
            Fly();
            return;
        }
        if (_rest > 0 && (_rest -= Time.deltaTime) <= 0) reset();
        if (!_enableTouch || _isShooting)
        {
            _touching = false;
            return;
        }
        if (Input.GetMouseButtonDown(0)) _touching = true;
        if (_touching && Input.GetMouseButtonUp(0))
        {
            _touching = false;
            Kick(Input.mousePosition);
        }
    }

    void Kick(Vector3 aim)
    {
        _isShooting = true;
        _outcome = GoalDetermine.Judge(aim, out _area);
        _from = _ball.transform.position;
        _target = GoalDetermine.Centre + new Vector3(aim.x, aim.y, 0);
        _duration = Vector3.Distance(_from, _target) / _speedMax;
        _time = 0;
        _flying = true;
        Debug.Log("Shoot at (" + aim.x + ", " + aim.y + ")");
        if (EventShoot != null) EventShoot();
    }

    void Fly()
    {
        if (!_isShooting)
        {
            _flying = false;
            return;
        }
        _time += Time.deltaTime;
        _ball.transform.position = Vector3.Lerp(_from, _target, _duration > 0 ? _time / _duration : 1f);
        if (_time < _duration) return;
        _flying = false;
        _rest = 1f;
        GoalDetermine.Finish(_outcome, _area);
    }

    /// <summary>Calls off a shot in flight and puts the ball back on its spot, ready to shoot.</summary>
    public void reset()
    {
        _flying = false;
        _rest = 0;
        _isShooting = false;
        _ball.transform.position = _start;
    }
}

public class ShootAI : Shoot
{
    public void BlockInput() { _enableTouch = false; }

    public void UnlockInput() { _enableTouch = true; }

    public void PlaceInRandomPos(Vector3 position)
    {
        _start = position;
        reset();
    }

    public void PlayerRestPosition() { reset(); }

    public IEnumerator PlayerPosReset()
    {
        yield return null;
        reset();
    }
}

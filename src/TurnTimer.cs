/*
 * Measures the elapsed time of one turn and drives two notification images. StartTurn stamps the
 * start time, Update refreshes the elapsed time each frame while counting, and FinishTurn stops
 * counting and hides the running-out notice. IsTurnTimeOut and GetRemainingTime compare the
 * elapsed time with maxTurnTime. The time-out notice fades out over a second, and the running-out
 * notice stays visible until FinishTurn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class TurnTimer: MonoBehaviour
{
    public float maxTurnTime = 15f;

    GameObject timeOutNotification, timeRunningOut;
    bool _counting;
    float currentTurnTime, startTurnTime;


    private void Start()
    {
        _counting = false;

        // GameObject.Find returns only active objects, so both notifications must be active in the
        // scene when Start runs. Both are then hidden.
        timeOutNotification = GameObject.Find("GameManagerCanvas/Notifications/OutOfTime");
        timeRunningOut = GameObject.Find("GameManagerCanvas/Notifications/TimeRunningOut");
        timeOutNotification.SetActive(false);
        timeRunningOut.SetActive(false);
    }

    private void Update()
    {
        if (_counting)
        {
            // Elapsed time is refreshed only while counting, so after FinishTurn the last value
            // stays frozen.
            currentTurnTime = Time.time - startTurnTime;
        }
    }

    public void StartTurn()
    {
        _counting = true;

        startTurnTime = Time.time;

        currentTurnTime = 0f;
    }

    public float GetCurrentTurnTime()
    {
        return currentTurnTime;
    }

    public float GetRemainingTime()
    {
        // This can go negative. With maxTurnTime 15 and 17 seconds elapsed, it returns -2.
        return maxTurnTime - currentTurnTime;
    }

    public void FinishTurn()
    {
        if (_counting)
        {
            _counting = false;

            if (timeRunningOut.activeSelf)
            {
                timeRunningOut.SetActive(false);
            }
        }
    }

    public bool IsTurnTimeOut()
    {
        // The turn counts as timed out only when strictly past maxTurnTime and while the turn is
        // still counting.
        if (_counting)
            return currentTurnTime > maxTurnTime;
        else
            return false;
    }

    public void NotificateTimeOut()
    {
        StartCoroutine(ActivateTimeOutNotification());
    }

    IEnumerator ActivateTimeOutNotification()
    {
        timeOutNotification.SetActive(true);
        Image img = timeOutNotification.GetComponent<Image>();
        // Alpha is set to full at once, and one frame later it fades to zero over one second. The
        // object is then hidden after that second.
        img.CrossFadeAlpha(1f, 0f, false);
        yield return new WaitForEndOfFrame();
        img.CrossFadeAlpha(0f, 1f, false);
        yield return new WaitForSeconds(1f);
        timeOutNotification.SetActive(false);
    }

    public void NotificateTimeRunningOut()
    {
        // Fades are started only when the notice is hidden, so repeated calls while it shows do
        // nothing.
        if (!timeRunningOut.activeSelf)
        {
            ActivateTimeRunningOutNotification();
        }
    }

    private void ActivateTimeRunningOutNotification()
    {
        timeRunningOut.SetActive(true);
        Image img = timeRunningOut.GetComponent<Image>();
        img.CrossFadeAlpha(1f, 0f, false);
    }
}

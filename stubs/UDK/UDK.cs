// Stand-in for the UDK ads wrapper: an interstitial shows and closes (the app is paused under it and resumes in a later frame, as behind a full-screen ad), a rewarded video is watched to the end and reports rewarded, then closed, in later frames; the game's store link is a plain link on the stand-in server.
using System;
using StandIn;
using UnityEngine;

public static class UDK
{
    static Action<string> onRewarded, onClosed;

    public static void SetVideoCallback(Action<string> rewarded, Action<string> closed)
    {
        onRewarded = rewarded;
        onClosed = closed;
    }

    public static void showInterstitial(string placement)
    {
        Debug.Log("UDK: interstitial shown and closed " + placement);
        MainThread.Post(() => { Engine.Pause(true); Engine.Pause(false); });
    }

    public static void showVideo(string placement)
    {
        Debug.Log("UDK: rewarded video shown " + placement);
        MainThread.Post(() =>
        {
            if (onRewarded != null) onRewarded(placement);
            MainThread.Post(() => { if (onClosed != null) onClosed(placement); });
        });
    }

    public static string GetGameUrl()
    {
        return Settings.ServerUrl + "web/store/game";
    }
}

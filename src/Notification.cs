/*
 * Pops up a text notification. Awake stores the instance in a static field, so any code can call
 * ShowNotification on it without holding a reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Notification : MonoBehaviour
{
    public static Notification Instance;

    public GameObject notification;
    public Text notificationText;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowNotification(string message)
    {
        // Turning the object off before setting the text and on again re-triggers its enable
        // events, even when it is already visible.
        notification.SetActive(false);
        notificationText.text = message;
        notification.SetActive(true);
    }

    IEnumerator DeactivateAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        notification.SetActive(false);
    }
}

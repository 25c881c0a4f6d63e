/*
 * Holds a notification's integer id together with its string data.
 */
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public class NotificationCallback
	{
		public int Id;
		public string Data;
	}
}

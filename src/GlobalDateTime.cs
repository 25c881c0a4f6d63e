/*
 * Supplies an internet-based current time. The first GetOnlineDateTime call asks an NTP server for
 * seconds since 1900, converts them to a DateTime and records Unity's realtime clock beside it.
 * Later calls add the elapsed realtime to that base instead of querying again. Any network failure
 * falls back to the device's UTC clock, counted in the same 1900-based seconds.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;

public static class GlobalDateTime
{
	private static DateTime onlineDateTimeOnStartUp;
	private static int milisecondInASecond = 1000;
	/// <summary>
	/// -1 marks that no base has been taken yet this session; the base is set once per session.
	/// </summary>
	private static float gameSecondsOnStartUp = -1f;

	public static DateTime GetOnlineDateTime()
	{
		if (gameSecondsOnStartUp == -1f)
		{
			// Only this first call blocks the calling thread on a DNS lookup and a UDP round trip.
			onlineDateTimeOnStartUp = SecondsToDateTime(NtpTime());
			gameSecondsOnStartUp = Time.realtimeSinceStartup;
		}

		return onlineDateTimeOnStartUp.AddSeconds(Time.realtimeSinceStartup - gameSecondsOnStartUp);
	}

	public static DateTime GetOfflineDateTime()
	{
		return DateTime.UtcNow;
	}

	public static DateTime GetLocalDateTime()
	{
		return DateTime.Now;
	}

	private static double NtpTime()
	{
		try {
			byte[] ntpData = new byte[48];
			ntpData[0] = 0x1B;

			IPAddress[] addresses = Dns.GetHostEntry(new Uri(StandIn.Settings.Redirect("http://pool.ntp.org")).Host).AddressList;

			using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			socket.Connect(new IPEndPoint(addresses[0], 123));
			// If no reply arrives, Receive throws after one second, and control goes to the
			// fallback in the catch below.
			socket.ReceiveTimeout = 1000;
			socket.Send(ntpData);
			socket.Receive(ntpData);
			socket.Close();

			const byte serverReplyTime = 40;

			ulong intPart = (ulong)ntpData[serverReplyTime] << 24 | (ulong)ntpData[serverReplyTime + 1] << 16 | (ulong)ntpData[serverReplyTime + 2] << 8 | (ulong)ntpData[serverReplyTime + 3];
			ulong fractPart = (ulong)ntpData[serverReplyTime + 4] << 24 | (ulong)ntpData[serverReplyTime + 5] << 16 | (ulong)ntpData[serverReplyTime + 6] << 8 | (ulong)ntpData[serverReplyTime + 7];

			// The fraction counts 1/2^32 of a second. For example, a fraction of 0x80000000 adds
			// 500 ms, and integer division drops anything below one millisecond.
			ulong milliseconds = (intPart * 1000 + (fractPart * 1000) / 0x100000000L);
			return (double)milliseconds / milisecondInASecond;
		} catch (Exception ex) {
			Debug.Log ("Could not get NTP time");
			Debug.Log (ex);
			return LocalTimeUtc ();
		}
	}

	private static double LocalTimeUtc()
	{
		return DateTime.UtcNow.Subtract(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	private static DateTime SecondsToDateTime(double seconds)
	{
		DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);
		dateTime = dateTime.AddSeconds(seconds);
		return dateTime;
	}
}

/*
 * Stores a DateTime as six int fields so Unity's serializer can save it. Milliseconds and
 * DateTimeKind are dropped on the way in, so ToDateTime returns a whole-second value of
 * unspecified kind.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializableDateTime
{
	[SerializeField]
	private int year;
	[SerializeField]
	private int month;
	[SerializeField]
	private int day;
	[SerializeField]
	private int hour;
	[SerializeField]
	private int minute;
	[SerializeField]
	private int second;

	/// <summary>
	/// Defaults to midnight on 1 January of year 1, the smallest value DateTime accepts.
	/// </summary>
	public SerializableDateTime()
	{
		this.year = 1;
		this.month = 1;
		this.day = 1;
		this.hour = 0;
		this.minute = 0;
		this.second = 0;
	}

	public SerializableDateTime(DateTime date)
	{
		this.year = date.Year;
		this.month = date.Month;
		this.day = date.Day;
		this.hour = date.Hour;
		this.minute = date.Minute;
		this.second = date.Second;
	}

	/// <summary>
	/// Throws ArgumentOutOfRangeException when the saved fields form an invalid date, such as month
	/// 0.
	/// </summary>
	public DateTime ToDateTime()
	{
		return new DateTime(year, month, day, hour, minute, second);
	}

	public override string ToString()
	{
		return new DateTime(year, month, day, hour, minute, second).ToString();
	}
}

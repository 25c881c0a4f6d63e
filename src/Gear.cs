/*
 * Serializable gear item that holds stats, price, ownership and type for save data; only the stats
 * come from the constructor, and the id comes from SetId.
 */
using System;
using UnityEngine;

[Serializable]
public class Gear
{
	public enum TYPE
	{
		UNIFORM,
		BOOTS,
		BALL
	};

	[SerializeField]
	private int id;
	[SerializeField]
	private int power;
	[SerializeField]
	private int effect;
	[SerializeField]
	private int accuracy;
	[SerializeField]
	private int price;
	[SerializeField]
	private bool owned;
	[SerializeField]
	private Gear.TYPE gearType;

	/// <summary>
	/// id, price, owned and gearType keep their defaults (0, 0, false, UNIFORM) unless SetId,
	/// SetOwned or deserialization sets them.
	/// </summary>
	public Gear(int power, int effect, int accuracy)
	{
		this.power = power;
		this.effect = effect;
		this.accuracy = accuracy;
	}

	internal void SetOwned()
	{
		this.owned = true;
	}

	public int GetID()
	{
		return this.id;
	}

	public int GetPower()
	{
		return this.power;
	}

	public int GetEffect()
	{
		return this.effect;
	}

	public int GetAccuracy()
	{
		return this.accuracy;
	}

	internal int GetPrice()
	{
		return this.price;
	}

	internal bool IsOwned()
	{
		return this.owned;
	}

	public void SetId(int id)
	{
		this.id = id;
	}
}

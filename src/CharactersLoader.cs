/*
 * Skins the local player's and the opponent's character and ball by setting the main textures of
 * assigned materials from texture arrays held by textureHolder. Start always applies the local
 * choices, read from PlayerPrefs, and applies the opponent's only when PhotonNetwork lists another
 * player. The opponent's gear indices come from that player's data and are bounds-checked before
 * use. After the opponent pass, the holder's GameObject is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CharactersLoader : MonoBehaviour
{
	public Material localSkinMat, localUniformMat, localTrousersMat, localSocksMat, localBootsMat, localBallMat;
	public Material oppSkinMat, oppUniformMat, oppSocksMat, oppTrousersMat, oppBootsMat, oppBallMat;
	public TextureHolder textureHolder;

	/// <summary>
	/// Indices into the textureHolder arrays, with 0 as the default when nothing is stored.
	/// </summary>
	private int localSkin, localUniform, localBall, localBoots, oppSkin, oppUniform, oppBoots, oppBall;

	private void Start()
	{
		this.LoadLocalCharacterData();
		this.LoadLocalTextures();
		if (PhotonNetwork.otherPlayers.Length > 0)
		{
			this.LoadOppCharacterData();
			this.LoadOppTextures();
		}
	}

	/// <summary>
	/// Each index falls back to 0 when its PlayerPrefs key is missing, so a first run shows the
	/// first texture of every array.
	/// </summary>
	public void LoadLocalCharacterData()
	{
		if (PlayerPrefs.HasKey("CurrentSkin"))
		{
			this.localSkin = PlayerPrefs.GetInt("CurrentSkin");
		}
		else
		{
			this.localSkin = 0;
		}
		if (PlayerPrefs.HasKey("CurrentUniform"))
		{
			this.localUniform = PlayerPrefs.GetInt("CurrentUniform");
		}
		else
		{
			this.localUniform = 0;
		}
		if (PlayerPrefs.HasKey("CurrentBall"))
		{
			this.localBall = PlayerPrefs.GetInt("CurrentBall");
		}
		else
		{
			this.localBall = 0;
		}
		if (PlayerPrefs.HasKey("CurrentBoots"))
		{
			this.localBoots = PlayerPrefs.GetInt("CurrentBoots");
			return;
		}
		this.localBoots = 0;
	}

	/// <summary>
	/// The uniform index also picks the trousers and socks textures, so one stored value selects
	/// three matching pieces.
	/// </summary>
	public void LoadLocalTextures()
	{
		this.localSkinMat.mainTexture = this.textureHolder.skins[this.localSkin];
		this.localUniformMat.mainTexture = this.textureHolder.uniforms[this.localUniform];
		this.localTrousersMat.mainTexture = this.textureHolder.pants[this.localUniform];
		this.localSocksMat.mainTexture = this.textureHolder.socks[this.localUniform];
		this.localBootsMat.mainTexture = this.textureHolder.boots[this.localBoots];
		this.localBallMat.mainTexture = this.textureHolder.balls[this.localBall];
	}

	public void LoadOppCharacterData()
	{
		// Reads the gear of the first other player in skin, uniform, boots, ball order, so the
		// list needs at least four entries.
		List<int> oppGear;
		ScoreExtensions.GetGear(PhotonNetwork.otherPlayers[0], out oppGear);
		this.oppSkin = oppGear[0];
		this.oppUniform = oppGear[1];
		this.oppBoots = oppGear[2];
		this.oppBall = oppGear[3];
		this.LoadOppTextures();
	}

	/// <summary>
	/// An index below 0 or at or above maxSize is skipped, which leaves that material with whatever
	/// texture it already had.
	/// </summary>
	public void LoadOppTextures()
	{
		if (this.oppSkin >= 0 && this.oppSkin < this.textureHolder.maxSize)
		{
			this.oppSkinMat.mainTexture = this.textureHolder.skins[this.oppSkin];
		}
		if (this.oppUniform >= 0 && this.oppUniform < this.textureHolder.maxSize)
		{
			this.oppUniformMat.mainTexture = this.textureHolder.uniforms[this.oppUniform];
			this.oppSocksMat.mainTexture = this.textureHolder.socks[this.oppUniform];
			this.oppTrousersMat.mainTexture = this.textureHolder.pants[this.oppUniform];
		}
		if (this.oppBoots >= 0 && this.oppBoots < this.textureHolder.maxSize)
		{
			this.oppBootsMat.mainTexture = this.textureHolder.boots[this.oppBoots];
		}
		if (this.oppBall >= 0 && this.oppBall < this.textureHolder.maxSize)
		{
			this.oppBallMat.mainTexture = this.textureHolder.balls[this.oppBall];
		}
		// Destroys the holder's GameObject once the opponent's textures are applied.
		UnityEngine.Object.Destroy(this.textureHolder.gameObject);
	}
}

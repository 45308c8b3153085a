/*
 * Shows the final standings when the end-game panel is enabled. It copies each player's name and
 * points into a list, sorts it by points with the highest first, and fills one InfoPlayer row per
 * player in that order. For the local account's player it also shows the position, a tinted cup or
 * badge, a localized result text and a row marker. Disabling the panel zeroes every player's
 * points, clears the game-ended flag, restarts the play menu if it exists and stops the end-game
 * sound. Close deactivates the panel, and so triggers that reset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyteTec.Localization;

public class EndGameBehaviour : MonoBehaviour {
	
private const string PATH_LABEL_RESULT = "ForegroundPanel/Result";
private Transform infoPlayer;

public UnityEngine.Color goldColor = new Color();
public UnityEngine.Color silverColor = new Color();
public UnityEngine.Color bronzeColor = new Color();
public UnityEngine.Color FourthColor = new Color();

private Color[] colors;
private UITexture trophyCup;
private UITexture trophyBadge;
private AudioSource audioEndGame;

	/// <summary>
	/// The order is reversed so List.Sort puts the highest points first; equal points compare as 0,
	/// and their relative order after Sort is not guaranteed.
	/// </summary>
	private class GameResultPlayer: IComparable<GameResultPlayer>{
		public string name;
		public int points;
		public bool isItMe;
		public int CompareTo(GameResultPlayer otherPlayer)
		{
			if (points > otherPlayer.points) return -1;
			if (points < otherPlayer.points) return 1;
			return 0;
		}
	}
	
private List<GameResultPlayer> listResultsForPlayer;
private void Awake() {
	// Built in Awake from the inspector colours, so indexes 0 to 3 are gold, silver, bronze and
	// fourth.
	colors = new Color[]{goldColor,silverColor,bronzeColor,FourthColor};
	audioEndGame = transform.GetComponent<AudioSource>();
}
	
	/// <summary>
	/// Called when OnEnable
	/// </summary>
	private void OnEnable() {
		var position = transform.FindChild("ForegroundPanel/Position").GetComponent<MultiLabel>();
		var result = transform.FindChild(PATH_LABEL_RESULT).GetComponent<MultiLabel>();
		trophyCup = transform.FindChild("ForegroundPanel/Cup").GetComponent<UITexture>();
		trophyBadge =transform.FindChild("ForegroundPanel/Badge").GetComponent<UITexture>();
		listResultsForPlayer = new List<GameResultPlayer>();
		foreach (PlayerController player in PlayersBehaviour.instance.PlayersList) {
			var resultPlayer = new GameResultPlayer();
			resultPlayer.name = player.gamer.username;
			resultPlayer.points = player.Points;
			// isItMe marks the entry whose user id matches the logged-in account.
			resultPlayer.isItMe = player.gamer.userid == PerpetuousObjectBehaviour.Instance.Account.UserId;
			listResultsForPlayer.Add(resultPlayer);
		}
		// order
		listResultsForPlayer.Sort();
		int i = 0;
		foreach (GameResultPlayer player in listResultsForPlayer) {
			infoPlayer = transform.FindChild(string.Format("ForegroundPanel/Score/InfoPlayers/InfoPlayer{0}",i));
			infoPlayer.gameObject.SetActive(true);
			infoPlayer.FindChild("Name").GetComponent<UILabel>().text = player.name;
			infoPlayer.FindChild("TotalPoints").GetComponent<UILabel>().text = player.points.ToString();
			// i is incremented before the check below, so positions are 1-based and the top row
			// gives position 1.
			i++;

		if (player.isItMe) {
			GameplayOnlineBehaviour.instance.MyPosition = i;
			position.text = i.ToString();

			// Positions 1 to 3 show the cup tinted through colors[i-1], for example position 2
			// uses silver; lower positions show the badge instead.
			if (i<=3) {
				trophyCup.enabled = true;
				trophyBadge.enabled = false;
				trophyCup.color = colors[i-1];
			}else {
				trophyCup.enabled = false;
				trophyBadge.enabled = true;
				trophyBadge.color = colors[i-2];
			}
			// The localization key carries the position, for example FELICIDADES_2 for second
			// place.
			result.text = Localization.Localize("FELICIDADES_" + i);
			infoPlayer.FindChild("marker").gameObject.SetActive(true);
		}else { 
			infoPlayer.FindChild("marker").gameObject.SetActive(false);
		}

		}
	  
	}

	/// <summary>
	/// Called when OnDisable
	/// </summary>
	private void OnDisable() {
		// Restart points to 0
		foreach (PlayerController player in PlayersBehaviour.instance.PlayersList) {
			// Points are zeroed when the panel closes, so a following game starts from nothing.
			player.Points = 0;
		}
		GameplayOnlineBehaviour.instance.GameIsEnded = false;
		if (PlayMenuBehaviour.isAlive)
			PlayMenuBehaviour.instance.Restart();
		if (audioEndGame.isPlaying)
			audioEndGame.Stop();
	}
	
	/// <summary>
	/// Close endGame panel
	/// </summary>
	public void Close() {
		// Deactivation triggers OnDisable, which performs the reset.
		this.gameObject.SetActive(false); 
	}

	/// <summary>
	/// Return to the active game lobby
	/// </summary>
	public void GoToLobby ()
	{
		GameplayOnlineBehaviour.instance.Exit(null);
	}
}

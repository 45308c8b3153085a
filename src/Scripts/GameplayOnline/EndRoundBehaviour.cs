/*
 * Drives the end-of-round panel through a single instance reachable via instance. When the panel
 * is enabled while the play menu is alive, it plays its sound and writes the round number padded
 * to two digits. It then fills one row per player in ranking order with round and total points,
 * and hides the leftover rows. The static CalculateScores turns per-player counts into round
 * points and new totals, and returns the players ordered by total. Disabling the panel either
 * opens the end-game screen or, while dealing, shows the dealing popup and clears round points.
 */
using UnityEngine;
using System.Collections.Generic;
using CyteTec.Localization;

public class EndRoundBehaviour : MonoBehaviour {

	private SFS sfsClient;

	public GameObject InfoPlayers;
	private Transform infoPlayer;
	private static EndRoundBehaviour _instance = null;
    public static EndRoundBehaviour instance
    {
        get { return _instance; }
    }

	private MultiLabel roundObject;
	public static bool IsAlive{get {return _instance != null;}}
	AudioSource audioEndRound;

	private void Awake() {
		if (InfoPlayers == null)
			throw new System.Exception("InfoPlayer gameObject in EndRound is null");
		sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
		// The first instance becomes the singleton; a later one destroys its own game object,
		// although the rest of Awake still runs on it.
		if ( _instance == null )
			_instance = this;
		else
			Destroy(gameObject);

		roundObject = transform.FindChild("Foreground/Round").GetComponent<MultiLabel>();
		audioEndRound = transform.GetComponent<AudioSource>();
	}
	
	
	/// <summary>
	///Round Text
	/// </summary>
	private void SetRoundText() {
		// Rounds below 10 get a leading zero, so round 7 shows the localized word followed by 07
		// and round 12 shows 12.
		if (PlayMenuBehaviour.instance.RoundCount < 10) {
			roundObject.text = Localization.Localize("RONDA") + " 0" + PlayMenuBehaviour.instance.RoundCount; 
		} else {
			roundObject.text = Localization.Localize("RONDA") + " " + PlayMenuBehaviour.instance.RoundCount; 
		}
	
	}
	
	/// <summary>
	/// Info Players
	/// </summary>
	private void SetPanelInfoRound() {
		var i = 0;
		for (i=0; i< PlayersBehaviour.instance.PlayersList.Count;i++ ) {
			// Row i shows the player at ranking i, so the rows follow the ranking rather than the
			// list order.
			var playerController = PlayersBehaviour.instance.FindByRanking(i);
			infoPlayer = transform.FindChild(string.Format("Foreground/Score/InfoPlayers/InfoPlayer{0}",i));
			infoPlayer.gameObject.SetActive(true);
			infoPlayer.FindChild("Name").GetComponent<UILabel>().text = playerController.gamer.username;
			infoPlayer.FindChild("RoundPoints").GetComponent<UILabel>().text = playerController.RoundPoints.ToString();
			infoPlayer.FindChild("TotalPoints").GetComponent<UILabel>().text = playerController.Points.ToString();
		}
		// i carries over from the first loop, so with 3 players and 4 child rows only InfoPlayer3
		// is hidden.
		for (; i<InfoPlayers.transform.childCount; i++) {
			infoPlayer = transform.FindChild(string.Format("Foreground/Score/InfoPlayers/InfoPlayer{0}",i));
			infoPlayer.gameObject.SetActive(false);
		}

	}
	
	/// <summary>
	/// Mono behaviour callback
	/// </summary>
	private void OnEnable()
		{
			if (PlayMenuBehaviour.isAlive){ 
				audioEndRound.Play();
				SetRoundText();
				SetPanelInfoRound();
		}
		}
	/// <summary>
	/// Calculates the scores.
	/// </summary>
	/// <returns>A list of player and score, ordered by the most score.</returns>
	/// <param name="scoreList">A dictionary with player and score</param>
	/// <param name="lastPlayersMoved">An array of the last players move, when all have the same score</param>
	public static Dictionary<PlayerController,int> CalculateScores(Dictionary<PlayerController,int> scoreList, int[] lastPlayersMoved)
	{
		// Each row holds the user id, the CountPoints result and the score passed in for that
		// player.
		int[][] rankingPlayersDescScore = new int[scoreList.Count][];
		int count = 0;
		foreach (KeyValuePair<PlayerController, int> player in scoreList) {
			rankingPlayersDescScore[count] = new int[3];
			rankingPlayersDescScore[count][0]= player.Key.gamer.userid;
			rankingPlayersDescScore[count][1] = player.Key.CountPoints();
			rankingPlayersDescScore[count][2] = player.Value;
			count++;
		}
		
		// A full bubble sort that orders rows by CountPoints ascending, whatever the array name
		// says; equal counts are ordered by position in lastPlayersMoved.
		for (int i =0; i< rankingPlayersDescScore.Length; i++) {
			
			for (int j = 0; j < rankingPlayersDescScore.Length-1; j++) {
				if (rankingPlayersDescScore[j][1] > rankingPlayersDescScore[j+1][1]) {
					int[] c = rankingPlayersDescScore[j+1];
					rankingPlayersDescScore[j+1] = rankingPlayersDescScore[j];
					rankingPlayersDescScore[j] = c;
				}else if(rankingPlayersDescScore[j][1] == rankingPlayersDescScore[j+1][1])
				{
				// we need set in last place the player who moved first
					int priority1 = 4;
					int priority2 = 4;
				for (int k =0; k< lastPlayersMoved.Length; k++) {
						if (rankingPlayersDescScore[j][0] == lastPlayersMoved[k]) {
							priority1 = k;
						}else if(rankingPlayersDescScore[j+1][0] == lastPlayersMoved[k])
						{
							priority2 = k;
						}
				}
					if (priority1 > priority2) {
						int[] c = rankingPlayersDescScore[j+1];
						rankingPlayersDescScore[j+1] = rankingPlayersDescScore[j];
						rankingPlayersDescScore[j] = c;
					}
				}
			}
		}
		
		int[][] rankingPlayers = new int[scoreList.Count][];
		for (int i =0; i< rankingPlayersDescScore.Length; i++) {
			rankingPlayers[i] = new int[2];
			rankingPlayers[i][0]= rankingPlayersDescScore[i][0];
			int sum = 0;
			
			// Round points for row i are the sum of the counts of the first n-i rows: counts 2, 5
			// and 9 give 16, 7 and 2, so the lowest count earns the most.
			for (int j = 0; j < rankingPlayersDescScore.Length-i; j++) {
				sum = sum + rankingPlayersDescScore[j][1];
			}
			PlayersBehaviour.instance.FindById(rankingPlayersDescScore[i][0]).RoundPoints = sum;
			// The new total is the score passed in plus these round points, and MaxScore is raised
			// whenever a total exceeds it.
			rankingPlayers[i][1] = rankingPlayersDescScore[i][2]+sum;
			if (rankingPlayers[i][1] > GameplayOnlineBehaviour.instance.MaxScore) {
				GameplayOnlineBehaviour.instance.MaxScore = rankingPlayers[i][1];
			}
		}
		// A second bubble sort orders rows by new total descending and breaks ties with the same
		// lastPlayersMoved rule.
		for (int i =0; i< rankingPlayers.Length; i++) {
			for (int j = 0; j < rankingPlayers.Length-1; j++) {
				if (rankingPlayers[j][1] < rankingPlayers[j+1][1]) {
					int[] c = rankingPlayers[j+1];
					rankingPlayers[j+1] = rankingPlayers[j];
					rankingPlayers[j] = c;
				}else if(rankingPlayers[j][1] == rankingPlayers[j+1][1])
				{
					// we need set in last place the player who moved first
					int priority1 = 4;
					int priority2 = 4;
					for (int k =0; k< lastPlayersMoved.Length; k++) {
						if (rankingPlayers[j][0] == lastPlayersMoved[k]) {
							priority1 = k;
						}else if(rankingPlayers[j+1][0] == lastPlayersMoved[k])
						{
							priority2 = k;
						}
					}
					if (priority1 > priority2) {
						int[] c = rankingPlayers[j+1];
						rankingPlayers[j+1] = rankingPlayers[j];
						rankingPlayers[j] = c;
					}
				}
			}
		}
		Dictionary<PlayerController,int> result = new Dictionary<PlayerController, int>();
		for (int i = 0; i < rankingPlayers.Length; i++) {
			// Entries are added in the final ranking order, keyed by the controller that FindById
			// returns for each id.
			result.Add(PlayersBehaviour.instance.FindById(rankingPlayers[i][0]), rankingPlayers[i][1]);
		}
		return result;
	}
	public void updateInfoPlayers(Dictionary<string, int> points_player){
    }
	
	  public void Close() 
	{
			// Deactivation triggers OnDisable, which decides what comes next.
			this.gameObject.SetActive(false); 
	}
	

	/// <summary>
	/// Called when the game object is disabled
	/// </summary>
	public void OnDisable()
	{
		if(audioEndRound.isPlaying)
			audioEndRound.Stop();
		if (PlayMenuBehaviour.isAlive) {
			// An ended game moves on to the end-game panel; otherwise, during dealing, round
			// points are zeroed before UpdateScores refreshes the menu.
			if (GameplayOnlineBehaviour.instance.GameIsEnded) 
			{ 
				GameplayOnlineBehaviour.instance.GoToEndGame(); 
			}else if (GameplayOnlineBehaviour.instance.IsDealing) 
			{ 
				GameplayOnlineBehaviour.instance.ShowDealingPopup(true);
				foreach (PlayerController player in PlayersBehaviour.instance.PlayersList) {
					player.RoundPoints =0;
					
				}
				PlayMenuBehaviour.instance.UpdateScores();
			}
		}
		
	}

}

/*
 * Keeps the scene's one list of player controllers and the player whose turn it is. Players are
 * created from Resources prefabs, parented under this object, initialised and appended. Turn,
 * search and end-of-game queries then walk that list. SetActivePlayer must run before
 * SetActivePlayerCountdown, because only SetActivePlayer assigns the turn holder.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayersBehaviour : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// The first instance to wake claims this, and later ones destroy their own game object.
    /// </summary>
    private static PlayersBehaviour _instance = null;
    public static PlayersBehaviour instance
    {
        get { return _instance; }
    }

    #endregion
    #region Attributes

    /// <summary>
    /// Stays null until SetActivePlayer matches an id, and keeps its old value when no id matches.
    /// </summary>
    private PlayerController playerWithTurn;
    private List<PlayerController> mPlayersList = new List<PlayerController>();

    public List<PlayerController> PlayersList
    {
        get { return mPlayersList; }
    }
  
    #endregion

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
    }
    void Start()
    {

    }
    void Update()
    {

    }

    public void CleanPlayers()
    {
        // Destroy is deferred to the end of the frame, so the controllers stay valid while this
        // loop runs.
        foreach (PlayerController player in mPlayersList)
        {
            Destroy(player.gameObject);
        }
        mPlayersList.Clear();
    }
    public PlayerUserController AddUserPlayer(GamerInfo gamer)
    {

        // The prefab is reset to a zero local transform under this object, so placement comes from
        // the parent and the prefab's own layout.
        GameObject prefabObjetc = Instantiate(Resources.Load("Gameplay/UserPlayer")) as GameObject;
        prefabObjetc.transform.name = "UserPlayer";
        prefabObjetc.transform.parent = transform;
        prefabObjetc.transform.localPosition = Vector3.zero;
        prefabObjetc.transform.localRotation = Quaternion.identity;
        prefabObjetc.transform.localScale = Vector3.one;

        // Init runs before the player joins the list, so searches never see an uninitialised
        // player.
        prefabObjetc.GetComponent<PlayerUserController>().Init(gamer);
        mPlayersList.Add(prefabObjetc.GetComponent<PlayerUserController>());

        return prefabObjetc.GetComponent<PlayerUserController>();
    }

    public GameObject AddOpponentPlayer(GamerInfo gamer, PlayerController.opponentPosition_t position)
    {
        GameObject prefabObjetc = null;
        // Each opponent seat has its own prefab, and the position is passed again to Init.
        switch (position)
        {
            case PlayerController.opponentPosition_t.TOP:
                prefabObjetc = Instantiate(Resources.Load("Gameplay/TopOpponentPlayer")) as GameObject;
                break;
            case PlayerController.opponentPosition_t.RIGHT:
                prefabObjetc = Instantiate(Resources.Load("Gameplay/RightOpponentPlayer")) as GameObject;
                break;
            case PlayerController.opponentPosition_t.LEFT:
                prefabObjetc = Instantiate(Resources.Load("Gameplay/LeftOpponentPlayer")) as GameObject;
                break;
        }
        prefabObjetc.transform.parent = transform;
        prefabObjetc.transform.localPosition = Vector3.zero;
        prefabObjetc.transform.localRotation = Quaternion.identity;
        prefabObjetc.transform.localScale = Vector3.one;
        prefabObjetc.GetComponent<PlayerOpponentController>().Init(gamer, position);
        mPlayersList.Add(prefabObjetc.GetComponent<PlayerOpponentController>());
        return prefabObjetc;
    }

    public void SetActivePlayerCountdown( int countdown )
    {
        // Throws if no turn has been set yet, because playerWithTurn is still null.
        playerWithTurn.SetCountdown( countdown );
    }

    public void DeactivePlayerCountdown()
    {
        if (playerWithTurn != null)
        {
            playerWithTurn.SetActive( false );
        }
    }

    /// <summary>
    /// Exactly the matching player is activated and every other one is deactivated. With duplicate
    /// ids the last match becomes the turn holder.
    /// </summary>
    public void SetActivePlayer(int id, int countdown = -1)
    {
        foreach (PlayerController player in mPlayersList)
        {
            if (player.gamer.userid == id)
            {
                playerWithTurn = player;
                player.SetActive(true, countdown);
            }
            else
            {
                player.SetActive(false);
            }
        }
    }

    public PlayerController FindById(int id)
    {
        PlayerController playerFinded = null;
        int i = 0;
        // Returns the first player whose userid matches, or null if none does.
        while( playerFinded == null && i < mPlayersList.Count )
        {
            if( mPlayersList[i].gamer.userid == id )
            {
                playerFinded = mPlayersList[i];
            }
            else
            {
                i++;
            }
        }
        return playerFinded;
    }
    
    public PlayerController FindByRanking(int ranking)
    {
        PlayerController playerFinded = null;
        int i = 0;
        while (playerFinded == null && i < mPlayersList.Count)
        {
            // Returns the first player with the given ranking, so ties resolve by list order.
            if (mPlayersList[i].Ranking == ranking)
            {
                playerFinded = mPlayersList[i];
            }
            else
            {
                i++;
            }
        }
        return playerFinded;
    }
    public bool NobodyCanMove()
    {
        bool nobodyCanMove = true;
        int i = 0;
        // Stops at the first player that can move. An empty list returns true.
        while( nobodyCanMove && i < mPlayersList.Count )
        {
            if( mPlayersList[i].CanIMove() )
            {
                nobodyCanMove = false;
            }
            else
            {
                i++;
            }
        }
        return nobodyCanMove;
    }

    public bool AnybodyFinish()
    {
        bool finish = false;
        int i = 0;
        while (!finish && i < mPlayersList.Count)
        {
            // A player counts as finished at zero or fewer pieces. An empty list returns false.
            if (mPlayersList[i].NumPieces <= 0)
            {
                finish = true;
            }
            else
            {
                i++;
            }
        }
        return finish;
    }
    public void CleanPieces()
    {
        foreach (PlayerController p in mPlayersList)
        {
            p.CleanPieces();
        }
    }

    public void ShowMessage(int playerId, string message)
    {
        PlayerController player = instance.FindById( playerId );
        if (player != null)
        {
            // The message is passed as a localization key, and unknown player ids are silently
            // ignored.
            player.ShowMessage( CyteTec.Localization.Localization.Localize( message ) );
        }
    }
}

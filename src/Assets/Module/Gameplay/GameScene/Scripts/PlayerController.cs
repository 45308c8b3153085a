/*
 * Holds a player's hand of domino pieces and the per-player score and profile state that the user
 * and opponent subclasses share. Awake caches the pieces container, name label and mini profile
 * child objects, and subclass Init methods plus every timer or message call depend on them. Move
 * checks compare each piece's two values against WayBehaviour.instance's current right and left
 * end values. GetPieceById removes the piece it finds from the hand. Subclasses decide how a piece
 * is placed in the hand and what activating a turn does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class PlayerController : MonoBehaviour
{
    #region ANIMATIONS

    public AudioClip soundBubbleMessage;  

    #endregion ANIMATIONS
    public enum opponentPosition_t
    {
        RIGHT,
        TOP,
        LEFT
    }
    protected MultiLabel nameLabel;
    protected GameObject miniProfile;
    protected GameObject pieces;
    private bool isBlockedTurn;
    private int roundPoints;
    private int points;
    private int ranking;
    /// <summary>
    /// Pieces currently in hand. ListPieces returns this same list object, so changes made through
    /// it change the hand.
    /// </summary>
    protected List<Piece> mPiecesList = new List<Piece>();
    public GamerInfo gamer
    {
        get;
        set;
    }
    public string Name
    {
        get { return gamer.username; }        
    }
    public bool IsBlockedTurn
    {
        get { return isBlockedTurn; }
        set { isBlockedTurn = value; }
    }
    /// <summary>
    /// The component is looked up on every read, so the mini profile object must carry a
    /// MiniProfileGameController.
    /// </summary>
    public Texture AvatarTexture {
        get { return miniProfile.GetComponent<MiniProfileGameController>().AvatarTexture; }
    }
    public StopWatch Watch
    {
        get { return miniProfile.GetComponent<StopWatch>(); }
    }
    /// <summary>
    /// Init in the subclasses reads nameLabel and miniProfile, so it relies on these lookups having
    /// run first. The child paths must exist under this object.
    /// </summary>
    void Awake()
    {
        pieces = transform.FindChild("PiecesContainer/Pieces").gameObject;
        nameLabel = transform.FindChild("Name").GetComponent<MultiLabel>();

        miniProfile = transform.FindChild("MiniProfileGame").gameObject;
    }
    public int NumPieces
    {
        get { return mPiecesList.Count; }
    }
    /// <summary>
    /// Adds up Total for every piece still in hand, so pieces with Total 7 and 4 give 11. The
    /// result is not stored in Points or RoundPoints.
    /// </summary>
    public int CountPoints()
    {
        int points = 0;

        foreach (Piece piece in mPiecesList)
        {
            points += piece.Total;
        }

        return points;
    }
    public int RoundPoints
    {
        get { return roundPoints; }
        set { roundPoints = value; }
    }
    public int Points
    {
        get { return points; }
        set { points = value; }
    }
    public int Ranking
    {
        get { return ranking; }
        set { ranking = value; }
    }
    public List<Piece> ListPieces
    {
        get
        {
            return mPiecesList;
        }
    }
    /// <summary>
    /// Prefers any double over a simple piece and the highest Total among doubles; with no doubles
    /// it keeps the highest-Total simple piece, and ties keep the earlier piece. Example hand 3-4
    /// (simple, 7), 1-1 (double, 2), 2-2 (double, 4): 3-4 is taken first, 1-1 replaces it as a
    /// double, and 2-2 replaces that with the larger Total, so 2-2 is returned. An empty hand
    /// returns null.
    /// </summary>
    public Piece GetInitialPiece()
    {
        Piece biggerDoublePiece = null;
        foreach (Piece piece in mPiecesList)
        {
            if (biggerDoublePiece == null ||
                     (
                        (
                            biggerDoublePiece.Type == Piece.pieceType_t.SIMPLE
                            && piece.Type == Piece.pieceType_t.DOUBLE
                        )
                        ||
                        (
                            biggerDoublePiece.Type == Piece.pieceType_t.SIMPLE
                             && piece.Total > biggerDoublePiece.Total
                        )
                        ||
                        (
                            biggerDoublePiece.Type == Piece.pieceType_t.DOUBLE
                            && piece.Type == Piece.pieceType_t.DOUBLE
                            && piece.Total > biggerDoublePiece.Total
                        )
                    )
                   )
            {
                biggerDoublePiece = piece;
            }
            
        }
        return biggerDoublePiece;
    }
    /// <summary>
    /// Linear search that stops at the first matching Id and returns null when none matches. A
    /// found piece is also removed from the hand, so repeating the call with a unique id returns
    /// null the second time.
    /// </summary>
    public Piece GetPieceById(int id)
    {
        Piece piece = null;
        int i = 0;
        while( piece == null && i < mPiecesList.Count )
        {
            if( mPiecesList[i].Id == id )
            {
                piece = mPiecesList[i];
            }
            else
            {
                i++;
            }
        }

        if( piece != null )
        {
            RemovePiece( piece );
        }
        return piece;
    }
    /// <summary>
    /// Stops at the first piece whose value on either side equals either open end of the board. An
    /// empty hand gives false.
    /// </summary>
    public bool CanIMove()
    {
        bool canMove = false;
        int i = 0;
        while( !canMove && i < mPiecesList.Count )
        {
            if( mPiecesList[i].Value1 == WayBehaviour.instance.RightValue ||
                mPiecesList[i].Value1 == WayBehaviour.instance.LeftValue ||
                mPiecesList[i].Value2 == WayBehaviour.instance.RightValue ||
                mPiecesList[i].Value2 == WayBehaviour.instance.LeftValue )
            {
                canMove = true;
            }
            else
            {
                i++;
            }
        }
        return canMove;
    }
    /// <summary>
    /// A piece matching both ends is added twice, once with RIGHT and once with LEFT. For example,
    /// with ends 5 and 2 the piece 5-2 yields two entries.
    /// </summary>
    public List< KeyValuePair<Piece,WayBehaviour.wayPosition_t> > GetPiecesIcanMove()
    {
        List< KeyValuePair<Piece,WayBehaviour.wayPosition_t> > pieces = new List< KeyValuePair<Piece,WayBehaviour.wayPosition_t> >();
        foreach( Piece piece in mPiecesList )
        {
            if( piece.Value1 == WayBehaviour.instance.RightValue || piece.Value2 == WayBehaviour.instance.RightValue )
            {
                pieces.Add( new KeyValuePair<Piece, WayBehaviour.wayPosition_t>( piece, WayBehaviour.wayPosition_t.RIGHT) );
            }
            if( piece.Value1 == WayBehaviour.instance.LeftValue || piece.Value2 == WayBehaviour.instance.LeftValue )
            {
                pieces.Add( new KeyValuePair<Piece, WayBehaviour.wayPosition_t>( piece, WayBehaviour.wayPosition_t.LEFT) );
            }
        }
        return pieces;
    }
    /// <summary>
    /// The right end is checked first, so a piece that fits both ends goes RIGHT. A piece that fits
    /// neither end also yields LEFT, so the result alone does not show that the piece fits.
    /// </summary>
    public WayBehaviour.wayPosition_t GetWayForPiece( Piece p)
    {
        if (p.Value1 == WayBehaviour.instance.RightValue || p.Value2 == WayBehaviour.instance.RightValue) { return WayBehaviour.wayPosition_t.RIGHT; }
        if (p.Value1 == WayBehaviour.instance.LeftValue || p.Value2 == WayBehaviour.instance.LeftValue) { return WayBehaviour.wayPosition_t.LEFT; }
        return WayBehaviour.wayPosition_t.LEFT;
    }
	public void RemovePiece( Piece piece )
	{
        mPiecesList.Remove( piece );
    }
    /// <summary>
    /// Destroys each piece's game object before clearing the list, whereas RemovePiece only drops
    /// the reference.
    /// </summary>
    public void CleanPieces()
    {  
        foreach( Piece piece in mPiecesList )
        {
            Destroy(piece.gameObject);
        }
        mPiecesList.Clear();
    }  
    /// <summary>
    /// A countdown of -1 (the default) takes the round time from GameplayOnlineBehaviour. Any other
    /// value is passed straight to the mini profile countdown.
    /// </summary>
    public void SetActiveTimer( bool active, int countdown = -1 )
    {
        int duration = countdown == -1 ? GameplayOnlineBehaviour.instance.RoundTime : countdown;
        miniProfile.GetComponent<MiniProfileGameController>().ActivateTimer(active);
        miniProfile.GetComponent<MiniProfileGameController>().UpdateCountdown(duration);
    }
    public void ShowMessage(string message)
    {
        NGUITools.PlaySound(soundBubbleMessage);
        miniProfile.GetComponent<MiniProfileGameController>().ShowMessage(message);
    }
    public void SetCountdown( int countdown )
    {
        miniProfile.GetComponent<MiniProfileGameController>().UpdateCountdown(countdown);
    }
    /// <summary>
    /// Implementations are expected to parent the piece under pieces and add it to mPiecesList so
    /// the queries above see it.
    /// </summary>
    public abstract void AddPiece( Piece piece );
    public abstract void SetActive( bool active, int countdown = -1 );
}

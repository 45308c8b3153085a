/*
 * Keeps the row of placed pieces as a single scene-wide instance, tracking its two open ends as
 * NextPosition objects that each hold the value a new piece must match. Init seeds both ends and
 * the id of the required opening piece. CheckPosition vets a move and AddPiece places the piece,
 * orients it, updates the end's value and scrolls the container. Reset destroys the placed pieces
 * and returns the ends, the scroll and the wall state to their start. Scroll notifications from
 * the draggable panel are passed on as onScrollActiveEvent only when they come from this way's
 * container.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WayBehaviour : MonoBehaviour
{
    /// <summary>
    /// Static, so handlers stay attached across instances until they are removed; it is raised with
    /// EventArgs.Empty.
    /// </summary>
    public static event EventHandler onScrollActiveEvent;

    public enum wayPosition_t {RIGHT, LEFT, NONE};

    /// <summary>
    /// Holds the first instance to wake; any later instance destroys its own game object in Awake.
    /// </summary>
    private static WayBehaviour _instance;
    public static WayBehaviour instance { get { return _instance; } }

    /// <summary>
    /// Set back to 0 by Reset; nothing else in this class reads or changes it.
    /// </summary>
    public int playerUsedWall =0;
    public AudioClip audioGeneralCheckout;
    /// <summary>
    /// Id of the piece that must open the way: CheckPosition rejects other pieces while Pieces has
    /// no children, and AddPiece uses it to spot the opening placement.
    /// </summary>
    private int mFirstPiece;
    /// <summary>
    /// Placed pieces owned by the way: Reset destroys their game objects and DesactiveCollider
    /// turns their colliders off.
    /// </summary>
    private List<Piece> mPiecesList = new List<Piece>();
    public GameObject leftPosition;
    public GameObject rightPosition;
    public GameObject pieces;
    public GameObject wayContainer;
    public int shadowSize = 11;
    /// <summary>
    /// End blocked by the wall power-up; ShowPositions draws the wall sprite there, and Reset
    /// clears it to NONE.
    /// </summary>
    public wayPosition_t powerupWall = wayPosition_t.NONE;
    /// <summary>
    /// True until a double opening piece is placed; while it is true, ShowPositions hides the left
    /// end.
    /// </summary>
    private bool isFirstPiece = true;

    public int LeftValue { get { return leftPosition.GetComponent<NextPosition>().Value; } }
    public int RightValue { get { return rightPosition.GetComponent<NextPosition>().Value; } }
	public int NumPieces { get { int count = 0; if(mPiecesList != null)count = mPiecesList.Count; return count; }}

    /// <summary>
    /// Scroll amount for each placement: positive after a right-end play and negative after a
    /// left-end play.
    /// </summary>
    float delta = 1.03f;

    /// <summary>
    /// Disables the collider of every piece in the way
    /// </summary>
    public void DesactiveCollider()
    {
		foreach (Piece EachPiece in mPiecesList) {
			EachPiece.collider.enabled = false;
		}
		
	}

    /// <summary>
    /// Unity runtime Awake
    /// </summary>
    void Awake()
    {
        if ( _instance == null )
        {
            _instance = this;
            
        }
        else
        {
            // Destruction takes effect at the end of the frame, so a duplicate still runs the
            // lookups below.
            Destroy(gameObject);
        }
        // Fallback lookups by child path when the references are not set in the inspector; if the
        // child is missing, the .gameObject access throws.
        if ( wayContainer == null )
            wayContainer = transform.FindChild("WayContainer").gameObject;
        
        if ( leftPosition == null )
            leftPosition = transform.FindChild("WayContainer/NextPieceLeft").gameObject;

        if ( rightPosition == null )
            rightPosition = transform.FindChild("WayContainer/NextPieceRight").gameObject;
        if ( pieces == null )
            pieces = transform.FindChild("WayContainer/Pieces").gameObject;
    }

    /// <summary>
    /// Init the way
    /// </summary>
    /// <param name="firstPiece">First piece Id</param>
    /// <param name="value1">Value of positive section</param>
    /// <param name="value2">Value of negative section</param>
    public void Init(int firstPiece, int value1, int value2)
    {

        mFirstPiece = firstPiece;
        // Repeats the lookup so Init does not depend on Awake having filled the reference.
        if ( leftPosition == null )
            leftPosition = transform.FindChild("WayContainer/NextPieceLeft").gameObject;
        // value1 seeds the left end and value2 seeds the right end.
        leftPosition.GetComponent<NextPosition>().Init( value1, NextPosition.side_t.LEFT );
        if ( rightPosition == null )
            rightPosition = transform.FindChild("WayContainer/NextPieceRight").gameObject;
        rightPosition.GetComponent<NextPosition>().Init( value2, NextPosition.side_t.RIGHT );
        
        

    }

    /// <summary>
    /// Move the way to the TOP
    /// </summary>
    private void MoveTop()
    {
        wayContainer.GetComponent<UIDraggablePanel>().Scroll(delta);
    }

    /// <summary>
    /// Move the way to the BOT
    /// </summary>
    private void MoveBot()
    {
        wayContainer.GetComponent<UIDraggablePanel>().Scroll(-delta);
    }

    /// <summary> 
    /// Active or disable the collider of next positions in the way.  
    /// </summary>
    /// <param name="show"></param>
    public void ShowPositions( bool show )
    {
        // Both ends first get the help sprite and size and follow show; the branches below then
        // override this.
        leftPosition.GetComponent<UISprite>().spriteName = "GameplayCommonHelp";
        leftPosition.transform.localScale = new Vector2(73, 36);
        leftPosition.GetComponent<UISprite>().enabled = show;
        leftPosition.collider.enabled = show;

        rightPosition.GetComponent<UISprite>().spriteName = "GameplayCommonHelp";
        rightPosition.transform.localScale = new Vector2(73, 36);
        rightPosition.GetComponent<UISprite>().enabled = show;
        rightPosition.collider.enabled = show;

        // Before the opening piece, the left end is hidden and unclickable whatever show is, and
        // no wall is drawn because the branches are exclusive.
        if ( isFirstPiece )
        {
            leftPosition.GetComponent<UISprite>().enabled = false;
            leftPosition.collider.enabled = false;
        }
        else if ( powerupWall == wayPosition_t.LEFT )
        {
            leftPosition.GetComponent<UISprite>().spriteName = "CommonPowerUpElMuro";
            leftPosition.transform.localScale = new Vector2(57, 53);
            leftPosition.collider.enabled = false;
            leftPosition.GetComponent<UISprite>().enabled = true;
        }
        else if ( powerupWall == wayPosition_t.RIGHT )
        {
            rightPosition.GetComponent<UISprite>().spriteName = "CommonPowerUpElMuro";
            rightPosition.transform.localScale = new Vector2(57, 53);
            rightPosition.collider.enabled = false;
            rightPosition.GetComponent<UISprite>().enabled = true;
        }
    }

    /// <summary>
    /// Check if is a good position to place the selected piece
    /// </summary>
    /// <param name="piece"></param>
    /// <returns></returns>
    public bool CheckPosition(GameObject piece, wayPosition_t side)
    {
        // An empty way accepts only the piece whose Id equals mFirstPiece; otherwise one of the
        // piece's values must equal the chosen end's value. For example, with the right end at 4,
        // a 4|6 piece passes and a 2|6 piece fails.
        bool check = true;
        if ( pieces.transform.GetChildCount() == 0 && mFirstPiece != piece.GetComponent<Piece>().Id ) 
        {
            check = false;
        }

        NextPosition nextPosition;
        // Any side other than LEFT, including NONE, is checked against the right end.
        if ( side == wayPosition_t.LEFT )
        {
            nextPosition = leftPosition.GetComponent<NextPosition>();
        }
        else
        {
            nextPosition = rightPosition.GetComponent<NextPosition>();
        }
        

        // When Pieces is empty the value test is skipped, so the opening piece is judged by its id
        // alone.
        if ( pieces.transform.GetChildCount() != 0 && piece.GetComponent<Piece>().Value1 != nextPosition.Value && piece.GetComponent<Piece>().Value2 != nextPosition.Value )
        {
            check = false;
        }

        return check;
    }

    /// <summary>
    /// Adds a piece to the way
    /// </summary>
    /// <param name="piece"></param>
    /// <param name="side"></param>
    public void AddPiece( Piece piece, string side)
    {
        piece.State = Piece.state_t.INGAME;
        // animación piece go to the way.
        NGUITools.PlaySound(audioGeneralCheckout);
        int nextValue = 0;
        // Disabling the collider takes the placed piece out of raycast hits.
        piece.collider.enabled = false;
        mPiecesList.Add(piece);
        NextPosition nextPosition;
        GameObject newPosition;
        // side is compared with the enum names, so it must be exactly "LEFT" or "RIGHT"; any other
        // string uses the right end and skips scrolling.
        if ( side == wayPosition_t.LEFT.ToString() )
        {
            newPosition = leftPosition;
        }
        else
        {
            newPosition = rightPosition;
        }
        nextPosition = newPosition.GetComponent<NextPosition>();

        // Reparenting under Pieces also makes the piece count in the child count that
        // CheckPosition uses as its empty test; x and y come from the end marker and z is kept.
        piece.transform.parent = pieces.transform;
        piece.transform.localPosition = new Vector3(newPosition.transform.localPosition.x,newPosition.transform.localPosition.y,piece.transform.localPosition.z);
        piece.ParentHasChanged();
        piece.Flip();
        // Simple pieces are always rotated; doubles are rotated only when the end reports a
        // horizontal double.
        if ( piece.Type == Piece.pieceType_t.SIMPLE )
        {
            piece.RotateLeft();
        }
        else if ( piece.Type == Piece.pieceType_t.DOUBLE && nextPosition.IsDoubleHorizontal() )
        {
            piece.RotateLeft();
        }
        if ( piece.Type == Piece.pieceType_t.SIMPLE )
        {
            // Each direction chooses which value must touch the end: Value1 for RIGHT and DOWN,
            // Value2 for LEFT and UP. On a mismatch the sides are swapped and the end is set from
            // the values read after that call. For example, going RIGHT with the end at 3 and a
            // 3|5 piece, there is no swap, the end becomes 5 and nextValue becomes 3.
            switch ( nextPosition.Direction )
            {
                case NextPosition.direction_t.RIGHT:
                    if ( nextPosition.Value != piece.Value1 )
                    {
                        piece.ChangeSides();
                        nextPosition.Value = piece.Value1;
                        nextValue = piece.Value2;
                    }
                    else
                    {
                        nextPosition.Value = piece.Value2;
                        nextValue = piece.Value1;
                    }
                    break;
                case NextPosition.direction_t.LEFT:
                    if ( nextPosition.Value != piece.Value2 )
                    {
                        piece.ChangeSides();
                        nextPosition.Value = piece.Value2;
                        nextValue = piece.Value1;
                    }
                    else
                    {
                        nextPosition.Value = piece.Value1;
                        nextValue = piece.Value2;
                    }
                    break;
                case NextPosition.direction_t.UP:
                    if ( nextPosition.Value != piece.Value2 )
                    {
                        piece.ChangeSides();
                        nextPosition.Value = piece.Value2;
                        nextValue = piece.Value1;
                    }
                    else
                    {
                        nextPosition.Value = piece.Value1;
                        nextValue = piece.Value2;
                    }
                    break;
                case NextPosition.direction_t.DOWN:
                    if ( nextPosition.Value != piece.Value1 )
                    {
                        piece.ChangeSides();
                        nextPosition.Value = piece.Value1;
                        nextValue = piece.Value2;
                    }
                    else
                    {
                        nextPosition.Value = piece.Value2;
                        nextValue = piece.Value1;
                    }
                    break;
            }
            // If the left end is inactive, a simple piece placed here activates it and seeds it
            // with nextValue, the value that matched.
            if ( leftPosition.activeSelf == false )
            {
                leftPosition.SetActive(true);
                leftPosition.GetComponent<NextPosition>().Value = nextValue;
            }
        }
        else if (piece.Id == this.mFirstPiece)
        {
            nextPosition.Avance(1);
            isFirstPiece = false;
        }
        else if ( piece.Orientation == Piece.pieceOrientation_t.VERTICAL )
        {
            if ( nextPosition.Direction == NextPosition.direction_t.RIGHT )
            {
                piece.transform.localPosition -= new Vector3(Piece.PIECE_HALF_WIDTH,0,0);
            }
            else if ( nextPosition.Direction == NextPosition.direction_t.LEFT )
            {
                piece.transform.localPosition += new Vector3(Piece.PIECE_HALF_WIDTH,0,0);
            }
        }

        // This check runs after the value-based swap above, so it can reverse the piece again.
        if ( nextPosition.IsReversePiece() )
        {
            piece.ChangeSides();
        }
        // Advances the end only after the piece's orientation is final, because the step depends
        // on it.
        nextPosition.AvancePosition(piece.Orientation);
        

        piece.ActivateShadows(22, 0);
        // Left plays scroll by -delta and right plays by +delta.
        if ( side == wayPosition_t.LEFT.ToString() )
        {
            MoveBot();
        }
        else if ( side == wayPosition_t.RIGHT.ToString() )
        {
            MoveTop();
        }
    }

    public void RemovePiece( Piece piece )
    {
        // Only drops the list entry; the game object, its parent and the end values stay
        // unchanged, and Reset no longer destroys it.
        mPiecesList.Remove(piece);
    }

    /// <summary>
    /// Reset all.
    /// </summary>
    public void Reset()
    {
        // Destroys every listed piece before clearing the list, so the ends and the scroll restart
        // from an empty way.
        foreach ( Piece piece in mPiecesList )
        {
            Destroy(piece.gameObject);
        }
        mPiecesList.Clear();
        leftPosition.GetComponent<NextPosition>().Reset();
        rightPosition.GetComponent<NextPosition>().Reset();
        wayContainer.GetComponent<UIDraggablePanel>().ResetPosition();
        isFirstPiece = true;
        powerupWall = wayPosition_t.NONE;
        playerUsedWall = 0;
    }

    #region EventHandlers
    /// <summary>
    /// Used by the background to know when the player scrolled the way
    /// </summary>
    public void OnEnable()
    {
        // Subscription is paired with OnDisable, so a disabled way stops relaying scrolls.
        UIDraggablePanel.onScrollIsActived += OnScrollIsActived;
    }

    public void OnDisable()
    {
        UIDraggablePanel.onScrollIsActived -= OnScrollIsActived;
    }

    /// <summary>
    /// Event OnScrollIsActive
    /// Fires a event when the player scrolled the way.
    /// </summary>
    /// <param name="obj"></param>
    public void OnScrollIsActived(GameObject obj)
    {
        // The panel event is static and shared by every panel, so only scrolls of this way's
        // container are forwarded.
        if ( obj == wayContainer )
        {
            if(onScrollActiveEvent != null)
                onScrollActiveEvent(this, EventArgs.Empty);
        }
    }
    #endregion
}

/*
 * Runs the local player's hand: face-up pieces in a scrollable grid, turn activation, and the flow
 * that drops a tapped piece on a chosen board end. Init must run after the base Awake, and it
 * creates the selection queues that the handlers subscribed in OnEnable use. A tap goes from
 * Piece.onPieceSelected through NewPieceSelected, which keeps at most one piece selected, to
 * WayBehaviour showing end positions. NextPosition.onPositionSelected then drops that piece on the
 * chosen side. Pieces stay unclickable until SetActive(true) enables their colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PlayerUserController : PlayerController
{
    /// <summary>
    /// Scroll amount for MoveRight; MoveLeft scrolls by its negative.
    /// </summary>
    public float delta = 1.03f;
    #region ANIMATIONS
    public UIDraggablePanel draggablePanel;  
    #endregion ANIMATIONS
    private GameObject skinBox;
    private GameObject powerupsPanel;
    private GameObject powerupsBanner;
    private GameObject powerupAnim;
    private GameObject button;
    private UISprite powerupBar;
    private int indexSelected = 0;
    private int indexStolen = 0;
    /// <summary>
    /// Every SetActive call sets this back to true, whether it activates or deactivates.
    /// </summary>
    private bool _needToStolen = true;
    /// <summary>
    /// Holds at most one piece, a limit that NewPieceSelected enforces.
    /// </summary>
    private Queue<Piece> piecesSelected;
    private Queue<Piece> piecesStolen;
    private StopWatch userTurnAnimWatch;
    private Animation turnAnimation;
    private bool playingAnimation;

    public bool NeedToStolen
    {
        get { return _needToStolen; }
        set { _needToStolen = value; } 
    }

    public void Init( GamerInfo gamer )
    {
        this.gamer = gamer;
        this.nameLabel.text = gamer.username;
        this.miniProfile.GetComponent<MiniProfileGameController>().Init(gamer);
        this.skinBox = transform.FindChild("Box").gameObject;
        // Replaces any inspector-assigned panel with the one on PiecesContainer.
        this.draggablePanel = transform.FindChild("PiecesContainer").GetComponent<UIDraggablePanel>();
        this.draggablePanel.scrollWheelFactor = 1.0f;
        this.LoadBox();
        // Scrolls by -delta, the opposite of the scroll AddPiece applies after each new piece.
        this.MoveLeft();
        // The queues are created here rather than at declaration, so the selection handlers need
        // Init to have run.
        piecesSelected = new Queue<Piece>();
        piecesStolen = new Queue<Piece>();
    }

    public void LoadBox()
    {
        string pathTexture = string.Empty;
        switch (GameplayOnlineBehaviour.instance.SkinId)
        {
            case "Skin1_DominoFun":
                pathTexture = "Skins/GameplaySkinClasicaBigPanel";
                break;
            case "Skin2_DominoFun":
                pathTexture = "Skins/GameplaySkinPicnicBigPanel";
                break;
            case "Skin3_DominoFun":
                pathTexture = "Skins/GameplaySkinCoffeeShopBigPanel";
                break;
            case "Skin4_DominoFun":
                pathTexture = "Skins/GameplaySkinOfficeBigPanel";
                break;
            case "Skin5_DominoFun":
                pathTexture = "Skins/GameplaySkinToysBigPanel";
                break;
            case "Skin6_DominoFun":
                pathTexture = "Skins/GameplaySkinSpookyBigPanel";
                break;
            case "Skin7_DominoFun":
                pathTexture = "Skins/GameplaySkinComicBigPanel";
                break;
        }

        this.skinBox.GetComponent<UITexture>().LoadTextureFromResources(pathTexture);

    }
    public override void AddPiece( Piece piece )
    {
        piece.State = Piece.state_t.INHAND;
        piece.transform.parent = pieces.transform;

        piece.transform.localPosition = Vector3.zero;
        piece.transform.localRotation = Quaternion.identity;
        piece.transform.localScale = Vector3.one;
        // The collider stays off until SetActive(true) enables colliders for the whole hand.
        piece.collider.enabled = false;
        piece.InGame = true;
        piece.FlipNoPixelPerfect();

        piece.ActivateShadows(26, 1);

        mPiecesList.Add(piece);

        // Called only after the piece is parented and listed.
        piece.ParentHasChanged();

        (draggablePanel.transform.FindChild("Pieces")).gameObject.SetActive(false);
        (draggablePanel.transform.FindChild("Pieces")).gameObject.SetActive(true);
        // The Pieces child is switched off and on just before this, which in Unity raises
        // OnDisable and OnEnable on its components. The grid is then laid out and the panel
        // scrolled by delta.
        pieces.GetComponent<UIGrid>().Reposition();
        MoveRight();
    }
    /// <summary>
    /// The default here is 1, while the abstract declaration uses -1. C# takes the default from the
    /// static type at the call site, so leaving the argument out gives 1 only through a
    /// PlayerUserController reference and -1 (the round time) through PlayerController.
    /// </summary>
    public override void SetActive( bool active, int countdown = 1 )
    {
        EnabledPiecesUser(active);
        SetActiveTimer( active, countdown );
        this._needToStolen = true;
        
    }
    void MoveLeft()
    {
        draggablePanel.Scroll( -delta );
    }
    void MoveRight()
    {
        draggablePanel.Scroll( delta );
    }

    /// <summary>
    /// With colliders on, pieces can be tapped or dragged.
    /// </summary>
    private void EnabledPiecesUser(bool active)
    {
        foreach (Piece piece in mPiecesList)
        {
            piece.collider.enabled = active;
        }
    }

    void SetPowerUpPanel()
    {
        powerupsPanel.SetActive(false);
        powerupsBanner.SetActive(true);
    }

    /// <summary>
    /// The inverse of EnabledPiecesUser: true blocks the pieces and false unblocks them.
    /// </summary>
    public void BlockPiecesAndPowerups( bool active )
    {
        foreach (Piece piece in mPiecesList)
        {
            piece.collider.enabled = !active;
        }
    }

    /// <summary>
    /// Plays this object's Animation and stops it when its StopWatch finishes a countdown of
    /// duration. The callback is assigned rather than added, so only the most recent call's stop is
    /// kept.
    /// </summary>
    public void PlayTurnAnimation(int duration)
    {
        List<Animation> animations = new List<Animation>();
        turnAnimation = transform.GetComponent<Animation>();
        turnAnimation.Play();
        userTurnAnimWatch = gameObject.GetComponent<StopWatch>();
        userTurnAnimWatch.StartCoundown(duration);
        userTurnAnimWatch.onCountDown = delegate(StopWatch stopWatch)
        {
            StopTurnAnimation();
        };
    }

    public void StopTurnAnimation()
    {
        // When no clip is playing, the call leaves the scale untouched.
        if (turnAnimation != null && turnAnimation.isPlaying)
        {
            turnAnimation.Stop();
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Uses the same test as CanIMove for a single piece: true if either value equals either open
    /// end.
    /// </summary>
    public bool CanIMoveWithThisPiece(Piece piece)
    {
        if (piece.Value1 == WayBehaviour.instance.RightValue || piece.Value1 == WayBehaviour.instance.LeftValue ||
            piece.Value2 == WayBehaviour.instance.RightValue || piece.Value2 == WayBehaviour.instance.LeftValue)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With exactly one piece queued, the piece is dequeued before the clear so its reference
    /// survives, then dropped on the chosen side. Otherwise the markers and help message are hidden
    /// and the hand is unblocked.
    /// </summary>
    void OnPositionSelected(NextPosition.side_t side)
    {
        if (piecesSelected.Count == 1)
        {
            Piece piece = piecesSelected.Dequeue();

            this.ClearSelectedAndStolenPieces();
            WayBehaviour.instance.ShowPositions(false);

            piece.DropByTouch(side);
        }
        else
        {
            WayBehaviour.instance.ShowPositions(false);
            HelpMessageBehaviour.instance.HideMessage();
            BlockPiecesAndPowerups(false);
        }
    }

    /// <summary>
    /// Tapping a piece that is not queued selects it, and tapping the queued piece again deselects
    /// it. For example, with A queued, tapping B dequeues A, queues B and clears IsSelected on
    /// every other hand piece, A included.
    /// </summary>
    private void NewPieceSelected(Piece piece)
    {
        piece.IsSelected = !piecesSelected.Contains(piece);
        
        if (piece.IsSelected) 
        {
            int maxSelectedPiece = 1;
            if (piecesSelected.Count >= maxSelectedPiece)
            {
                Piece pieceDeactivated = piecesSelected.Dequeue();
            }
            piecesSelected.Enqueue(piece);

            foreach (Piece p in mPiecesList)
            {
                if (!piecesSelected.Contains(p))
                {
                    p.IsSelected = false;
                }
            }

        }
        else
        {
            // Rebuilds the queue without the tapped piece and keeps the order of the remaining
            // ones.
            Piece[] saveQueue = piecesSelected.ToArray();
            piecesSelected.Clear();
            for (int i = 0; i < saveQueue.Length; i++)
            {
                if (saveQueue[i] != piece)
                {
                    piecesSelected.Enqueue(saveQueue[i]);
                }
            }
        }
    }

    /// <summary>
    /// Any state other than PRESSED or DRAGGING empties both queues and deselects everything.
    /// </summary>
    void OnPieceStateChanged(Piece piece)
    {

        if (piece.State == Piece.state_t.PRESSED)
        {
            //Queremos que esta pieza no sea seleccionada hasta que se suelte
            piece.IsSelected = false;
        }
        else if (piece.State == Piece.state_t.DRAGGING)
        {
           //Si se empieza a arrastrar tenemos que verificar si debemos seleccionarla o no
            piece.IsSelected = piecesSelected.Contains(piece);
        }
        else
        {
            //Si la pieza se suelta entonces dejamos de seleccionar todas las fichas del jugador
            ClearSelectedAndStolenPieces();
        }
    }

    /// <summary>
    /// Also deselects the pieces in BoxDeckBehaviour's list, not only the hand.
    /// </summary>
    void ClearSelectedAndStolenPieces()
    {
        piecesSelected.Clear();
        piecesStolen.Clear();
        foreach (Piece piece in mPiecesList)
        {
            piece.IsSelected = false;
        }
        //Cobertura por si no se desmarco alguna pieza
        foreach (Piece piece in BoxDeckBehaviour.instance.PiecesList)
        {
            piece.IsSelected = false;
        }
    }
    /// <summary>
    /// Position markers are shown only while exactly one piece is selected, so deselecting the only
    /// piece hides them.
    /// </summary>
    void OnPieceSelected(Piece piece)
    {
        NewPieceSelected(piece);
        if (piecesSelected.Count == 1)
        {
            WayBehaviour.instance.ShowPositions(true);
        }
        else
        {
            WayBehaviour.instance.ShowPositions(false);
        }
    }

    /// <summary>
    /// These are static events, so subscribing in OnEnable and releasing in OnDisable keeps a
    /// disabled controller from reacting to taps.
    /// </summary>
    void SubscribeEventListeners()
    {
        Piece.onPieceSelected += OnPieceSelected;
        Piece.onPieceChangeStated += OnPieceStateChanged;
        NextPosition.onPositionSelected += OnPositionSelected;
    }
    void ReleaseEventListeners()
    {
        Piece.onPieceSelected -= OnPieceSelected;
        Piece.onPieceChangeStated -= OnPieceStateChanged;
        NextPosition.onPositionSelected -= OnPositionSelected;
    }
    void OnDisable()
    {
        ReleaseEventListeners();
    }

    void OnEnable()  
    {
        SubscribeEventListeners();
    }

}

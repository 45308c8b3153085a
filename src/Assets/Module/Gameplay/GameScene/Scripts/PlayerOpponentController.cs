/*
 * Shows an opponent's hand as face-down, unclickable pieces laid out by a UITablePositioned
 * component at one of three seats. Init must run after the base Awake, because it fills the cached
 * name label and mini profile, then loads the skin's small panel texture. Update repositions the
 * layout every frame. ActiveUpdatePiecesContainerState also starts a coroutine that repositions
 * and rechecks once per frame until every piece's vertical position matches the first piece within
 * 0.2 units.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerOpponentController : PlayerController {

	public opponentPosition_t mPosition;
    private GameObject skinBox;
    /// <summary>
    /// The coroutine sets this flag once all pieces line up; while it stays false,
    /// UpdateContainerPieces keeps looping.
    /// </summary>
    bool PiecesContainerRight;

    public void Init(GamerInfo gamer, opponentPosition_t position)
    {
        this.gamer = gamer;
        this.nameLabel.text = gamer.username;
        this.mPosition = position;
        this.miniProfile.GetComponent<MiniProfileGameController>().Init(gamer);
        this.skinBox = transform.FindChild("Box").gameObject;
        LoadBox();
    }

    public void ActiveUpdatePiecesContainerState()
    {
        PiecesContainerRight = false;
        StartCoroutine(UpdateContainerPieces());
    }

    /// <summary>
    /// Maps the current skin id to the small-panel texture resource for this opponent's box.
    /// </summary>
    public void LoadBox()
    {
        string pathTexture = string.Empty;
        switch (GameplayOnlineBehaviour.instance.SkinId)
        {
            case "Skin1_DominoFun":
                pathTexture = "Skins/GameplaySkinClasicaLittlePanel";
                break;
            case "Skin2_DominoFun":
                pathTexture = "Skins/GameplaySkinPicnicLittlePanel";
                break;
            case "Skin3_DominoFun":
                pathTexture = "Skins/GameplaySkinCoffeeShopLittlePanel";
                break;
            case "Skin4_DominoFun":
                pathTexture = "Skins/GameplaySkinOfficeLittlePanel";
                break;
            case "Skin5_DominoFun":
                pathTexture = "Skins/GameplaySkinToysLittlePanel";
                break;
            case "Skin6_DominoFun":
                pathTexture = "Skins/GameplaySkinSpookyLittlePanel";
                break;
            case "Skin7_DominoFun":
                pathTexture = "Skins/GameplaySkinComicLittlePanel";
                break;
        }

        this.skinBox.GetComponent<UITexture>().LoadTextureFromResources(pathTexture);

    }

    // Update is called once per frame
    void Update()
    {
        pieces.GetComponent<UITablePositioned>().Reposition();
    }

    /// <summary>
    /// Each pass repositions the layout, checks alignment and then waits for the end of the frame,
    /// so the loop ends after the first pass that finds the pieces aligned.
    /// </summary>
    IEnumerator UpdateContainerPieces()
    {
        while (PiecesContainerRight == false)
        {
            pieces.GetComponent<UITablePositioned>().Reposition();
            PiecesContainerRight = RepositionContainerPieces();
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Compares every piece, the first one included, against the first piece. It expects at least
    /// one piece in hand.
    /// </summary>
    bool RepositionContainerPieces()
    {
        Piece Piece1 = mPiecesList[0];

        foreach (Piece Piece2 in mPiecesList)
        {
            if (!PiecesHaveSamePosition(Piece1, Piece2))
            {
                return false;
            }
        }

        return true;
    }

    //true si ambas piezas tienen la misma posicion
    bool PiecesHaveSamePosition(Piece piece1, Piece piece2)
    {
        // Absolute y values are compared, so pieces mirrored about zero count as level.
        float positionPiece1 = Mathf.Abs(piece1.gameObject.transform.localPosition.y);
        float positionPiece2 = Mathf.Abs(piece2.gameObject.transform.localPosition.y);

        float maxPosition = Mathf.Max(positionPiece2, positionPiece1);
        float minPosition = Mathf.Min(positionPiece2, positionPiece1);

        // Clamping the larger value into min ± 0.2 leaves it unchanged only when it lies within
        // 0.2 of the smaller. For example, 10 and 10.15 give true, while 10 and 10.3 clamp to 10.2
        // and give false.
        float value = Mathf.Clamp(maxPosition, minPosition - 0.2f, minPosition + 0.2f);

        if (maxPosition == value)
        {
            return true;
        }

        return false;
    }

    public override void AddPiece(Piece piece)
    {
        PiecesContainerRight = false;
        
        piece.State = Piece.state_t.INHAND;
        piece.transform.parent = pieces.transform;
        
        piece.ParentHasChanged();

        // The local transform is reset after reparenting, so the table layout alone decides where
        // the piece sits.
        piece.transform.localPosition = Vector3.zero;
        piece.transform.localRotation = Quaternion.identity;
        piece.transform.localScale = Vector3.one;
        // Disabled so the local player cannot tap or drag an opponent's piece.
        piece.collider.enabled = false;
        UISprite sp = piece.transform.FindChild("Sprite").gameObject.GetComponent<UISprite>();
        // Shows the back face, so the opponent's values stay hidden.
        sp.spriteName = "back_piece_sup";
        sp.MakePixelPerfect();
        sp.pivot = UIWidget.Pivot.Center;
        mPiecesList.Add(piece);

        
        pieces.GetComponent<UITablePositioned>().Reposition();
        // Applied after Reposition, this turns the piece upside down for the top seat only.
        if (mPosition == opponentPosition_t.TOP)
        {
            piece.gameObject.transform.Rotate(Vector3.forward * 180);
        }
    }
    public override void SetActive(bool active, int countdown)
    {
        SetActiveTimer(active, countdown);
    }
    /// <summary>
    /// Reads the avatar and name again from whichever GamerInfo is assigned to gamer when this is
    /// called.
    /// </summary>
    public void UpdateReplace()
    {
        miniProfile.GetComponent<MiniProfileGameController>().UpdateAvatar(gamer);
        string positionCharacter = "0";
        switch (mPosition)
        {
            case PlayerController.opponentPosition_t.LEFT:
                positionCharacter = "1";
                break;
            case PlayerController.opponentPosition_t.TOP:
                positionCharacter = "2";
                break;
            case PlayerController.opponentPosition_t.RIGHT:
                positionCharacter = "3";
                break;
        }
        nameLabel.text = gamer.username;
    }
}

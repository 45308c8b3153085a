/*
 * A single domino tile: it holds its id and two values and drives its sprite face, rotation,
 * shadow and selection frame. It also handles NGUI press, drag and click. The State setter is the
 * one place that toggles the collider and raises onPieceChangeStated. Pressing a piece outside the
 * box lifts it to the transform root, OnDrag follows the touch, and release calls Drop. Drop asks
 * WayBehaviour whether the target end accepts the piece, puts it back where it was, and on success
 * raises onMovePieceEvent and moves it to INGAME. Clicks raise onPieceStolen or onPieceSelected
 * depending on InGame.
 */
using UnityEngine;
using System;
public class Piece : MonoBehaviour {

	/// <summary>
	/// Half the short side of a piece. Flip sizes a face-up vertical sprite as 2 by 4 of these,
	/// giving 36 by 72.
	/// </summary>
	public const float PIECE_HALF_WIDTH = 18f;
	private SFS sfsClient;

	// Audios
	public AudioClip audioGeneral;
	public AudioClip audioGeneralCheckout;

	// Piece Scala
	private Vector3 scaleInit;

	// Piece States
	public enum state_t
	{
		INHAND,
		INGAME,
		INBOX,
		PRESSED, DRAGGING
	}
	
	public delegate void OnPieceChangeStated( Piece p );
	public static event OnPieceChangeStated onPieceChangeStated;
	
	// pieceOrientationEnum
	public enum pieceOrientation_t
	{
		VERTICAL,
		HORIZONTAL
	}

	// pieceTypeEnum
	public enum pieceType_t
	{
		SIMPLE, 
		DOUBLE
	}

	// states variables
	private state_t state;
	private state_t mPreviousState;

	// local variables
	private int mId;
	private int mValue1;
	private int mValue2;
	private pieceType_t mType;
	private pieceOrientation_t mOrientation;
	private bool mInGame;

	// Last Parent
	private Transform mParent;
	private Vector3 mPosition;

	// Piece Game Objects
	private GameObject spriteGameObject;
	private GameObject shadow;
	private GameObject frame;

	// is selected by user
	private bool isSelected = false;

	// me robaron sólo una ficha
	private bool onlyAPieceStolenBoth = true;

	/// <summary>
	/// Only real changes run. INHAND and INBOX enable the collider, INGAME and PRESSED disable it,
	/// and DRAGGING leaves it as it is. The event fires after the new state is stored, so handlers
	/// read the new value and can find the old one in mPreviousState.
	/// </summary>
	public state_t State
	{
		get {
			return this.state;
		}
		set {
			if ( value != state )
			{
				
				// Change if Box or In hand
				if ( state == state_t.INBOX &&  value == state_t.INHAND ) 
				{
					isSelected = false;
				}
				
				// store previus state
				mPreviousState = state;
				
				// assign new state
				state = value;
				
				switch (state)
				{
					case state_t.INHAND:
					case state_t.INBOX:
						this.collider.enabled = true;
						break;

					case state_t.INGAME:
					case state_t.PRESSED:
						this.collider.enabled = false;
						break;
				}
				
				//  @see: OnPieceChangeState
				if ( onPieceChangeStated != null )
				{
					onPieceChangeStated ( this );
				}
			}
		}
	}
	
	public int Id
	{
		get {
			return this.mId;
		}
		set {
			this.mId = value;
		}
	}
	
	public int Value1
	{
		get {
			return this.mValue1;
		}
		set {
			this.mValue1 = value;
		}
	}
	
	public int Value2
	{
		get {
			return this.mValue2;
		}
		set {
			this.mValue2 = value;
		}
	}
	
	public bool IsDouble
	{
		get {
			return this.mValue1 == this.mValue2;
		}
	}

	public pieceType_t Type
	{
		get {
			return this.mType;
		}
		set {
			this.mType = value;
		}
	}
	
	public pieceOrientation_t Orientation
	{
		get {
			return this.mOrientation;
		}
		set {
			this.mOrientation = value;
		}
	}
	
	public int Total
	{
		get {
			return this.mValue1 + this.mValue2;
		}
	}

	public bool InGame
	{
		get {
			return this.mInGame;
		}
		set {
			this.mInGame = value;
		}
	}

	public static event EventHandler< EventArguments > onMovePieceEvent;
	
	public delegate void OnPieceSelected( Piece p );
	public static event OnPieceSelected onPieceSelected;
	
	public delegate void OnPieceStolen( Piece p );
	public static event OnPieceStolen onPieceStolen;

	/// <summary>
	/// Fetches the SFS component once per piece. PerpetuousObjectBehaviour.Instance must already
	/// exist when pieces are instantiated.
	/// </summary>
	private void Awake ()
	{
		sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent< SFS > ();

		// Components
		spriteGameObject = transform.FindChild ( "Sprite" ).gameObject;
		shadow = transform.FindChild ( "shadow" ).gameObject;
		frame = transform.FindChild ( "Frame" ).gameObject;
	}
	
	/// <summary>
	/// scaleInit is copied from the third child, and both ReturnPiece and IsSelected size against
	/// it, so Init must run before either. The collider starts off here; the later assignment of
	/// INBOX in AddPiece turns it on.
	/// </summary>
	public void Init( int id, int value1, int value2 )
	{
		// local variables
		this.mId = id;
		this.mValue1 = value1;
		this.mValue2 = value2;
		this.mType = ( value1 != value2 ) ? pieceType_t.SIMPLE : pieceType_t.DOUBLE;
		this.mInGame = false;
		this.mOrientation = pieceOrientation_t.VERTICAL;

		scaleInit = new Vector3 ( transform.GetChild (2).transform.localScale.x, transform.GetChild (2).transform.localScale.y, transform.GetChild (2).transform.localScale.z);
		
		spriteGameObject.GetComponent< UISprite > ().spriteName = "back_piece";
		this.collider.enabled = false;
	}
	
	public void Activate()
	{
		// Activate component
		spriteGameObject.SetActive( true );
	}
	
	public void ReturnPiece ()
	{
		mInGame = false;
		mOrientation = pieceOrientation_t.VERTICAL;
	
		// Change sprite to back images
		spriteGameObject.GetComponent< UISprite > ().spriteName = "back_piece";
		spriteGameObject.GetComponent< UISprite > ().MakePixelPerfect();

		spriteGameObject.GetComponent< UISprite > ().transform.localScale = new Vector3 ( scaleInit.x, scaleInit.y, scaleInit.z );

		HideShadows ();
	}
	
	/// <summary>
	/// The sprite name is "piece_" plus the id, so the face follows the CreatePieces numbering; for
	/// example, id 7 shows "piece_7".
	/// </summary>
	public void Flip()
	{
		// change display to front
		spriteGameObject.GetComponent< UISprite > ().spriteName = "piece_" + this.mId;
		spriteGameObject.transform.localScale = new Vector3 ( 36f , 72f, 1f );
		
		// rotation to vertical
		transform.localRotation = Quaternion.identity;
	}
	
	public void FlipNoPixelPerfect()
	{
		// change display to front
		spriteGameObject.GetComponent< UISprite > ().spriteName = "piece_" + this.mId;
		
		// rotation to vertical
		transform.localRotation = Quaternion.identity;
	}
	
	public void ChangeSides()
	{
		// rotating over z axis in oposite direction
		spriteGameObject.transform.Rotate( Vector3.forward, 180f );
	}

	/// <summary>
	/// Rotates only the sprite child, while Orientation records HORIZONTAL. Only Init and
	/// ReturnPiece set Orientation back to VERTICAL.
	/// </summary>
	public void RotateLeft()
	{
		// rotating over z axis in oposite direction
		spriteGameObject.transform.Rotate( Vector3.forward, 90f );
		
		// change orientation
		this.mOrientation = pieceOrientation_t.HORIZONTAL;
	}
	
	/// <summary>
	/// For a vertical piece, the shadow sits below the sprite by half its height plus
	/// shadowOffsetY. With height 72 and offset 2, that is 38 below the sprite centre. For a
	/// horizontal piece, the sprite's x scale is treated as its on-screen height, and width and
	/// length swap.
	/// </summary>
	public void ActivateShadows( int shadowHeight, int shadowOffsetY )
	{
		shadow.transform.localPosition = Vector3.zero;
		shadow.transform.localScale = Vector3.one;
		
		if ( this.mOrientation == pieceOrientation_t.VERTICAL ) 
		{
			shadow.transform.localPosition = new Vector3 ( spriteGameObject.transform.localPosition.x, spriteGameObject.transform.localPosition.y - spriteGameObject.transform.localScale.y / 2 - shadowOffsetY, spriteGameObject.transform.localPosition.z );
			shadow.transform.localScale = new Vector3 ( spriteGameObject.transform.localScale.x, shadowHeight, spriteGameObject.transform.localScale.z );
			
		} else if ( this.mOrientation == pieceOrientation_t.HORIZONTAL ) {
			shadow.transform.localPosition = new Vector3 ( spriteGameObject.transform.localPosition.x, spriteGameObject.transform.localPosition.y - spriteGameObject.transform.localScale.x / 2, spriteGameObject.transform.localPosition.z );
			shadow.transform.localScale = new Vector3 ( spriteGameObject.transform.localScale.y, shadowHeight, spriteGameObject.transform.localScale.z );
		}
		
		// active component
		shadow.SetActive ( true );
	}
	
	public void HideShadows()
	{
		shadow.SetActive ( false );
	}
	
	/// <summary>
	/// A piece in the box only plays the checkout sound. Any other piece goes PRESSED on press,
	/// stores its local position and parent, and moves under the root so it can be dragged across
	/// the whole UI. Release hands over to Drop. ShowPositions follows the press flag in both
	/// cases.
	/// </summary>
	void OnPress ( bool isPressed )
	{
		// Play sound
		if ( isPressed ) 
		{
			// Checkout Sound if box
			if ( this.State == state_t.INBOX ) 
			{
				NGUITools.PlaySound ( audioGeneralCheckout , 1f, 1f );
			} else {
				NGUITools.PlaySound ( audioGeneral , 1f, 1f );
			}
		}

		if ( this.state != state_t.INBOX )
		{
			if ( isPressed )
			{
				this.State = state_t.PRESSED;
				
				mPosition = transform.localPosition;
				mParent = transform.parent;
				transform.parent = this.transform.root;

				spriteGameObject.GetComponent<UIWidget>().ParentHasChanged();
				shadow.GetComponent<UIWidget>().ParentHasChanged();
			}
			else {
				Drop();
			}
			
			WayBehaviour.instance.ShowPositions( isPressed );
		}
	}

	Vector3 mtouchPos = new Vector3();
	Transform trans;
	Plane mPlane = new Plane();
	/// <summary>
	/// On each drag frame, builds a plane facing the camera through the last hit point and moves
	/// the piece to where the touch ray meets it. If the ray misses, the previous mtouchPos is
	/// reused. Local z is forced to -10 after the world-space move.
	/// </summary>
	void OnDrag ( Vector2 delta )
	{
		if ( this.state == state_t.PRESSED )
		{
			int touchId = UICamera.currentTouchID;
			
			trans = UICamera.currentCamera.transform;
			mPlane = new Plane(trans.rotation * Vector3.back, UICamera.lastHit.point);

			if (touchId == UICamera.currentTouchID && enabled && NGUITools.GetActive(gameObject))
			{
				// Prevent the camera from moving when dragging
				UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
				
				Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
				float dist = 0f;
				if (mPlane.Raycast(ray, out dist)) mtouchPos = ray.GetPoint(dist);
			}
				
			// Update position piece			
			transform.position = mtouchPos;
			Vector3 pos = transform.localPosition;
			pos.z = -10;
			transform.localPosition = pos;
		}
	}

	/// <summary>
	/// The frame's geometry depends on the state at the moment of selection. In hand, it grows by
	/// half the shadow height. In any state other than INHAND or INBOX, only its visibility
	/// changes.
	/// </summary>
	public bool IsSelected
	{
		get {	return isSelected;		}
		set {
			
			this.isSelected = value;

			if ( this.isSelected )
			{
				if ( this.state == state_t.INHAND )
				{
					// frame is widthier than 8px in each side
					Vector3 shadowSize = shadow.transform.localScale;
					float shadowHeightMidle = shadowSize.y / 2f;
					
					frame.transform.localPosition = new Vector3 ( 0f, 6.54f , 0f );
					frame.transform.localScale = new Vector3 ( scaleInit.x , scaleInit.y + shadowHeightMidle , scaleInit.z );
					
				} else if ( this.state == state_t.INBOX ) {				

					frame.transform.localPosition = new Vector3 ( 0f, 14.79f , 0f );
					frame.transform.localScale = new Vector3 ( scaleInit.x , scaleInit.y , scaleInit.z );
				}
				
				frame.SetActive ( true );
			} else {			
				frame.SetActive ( false );
			}

		}
	}

	/// <summary>
	/// mInGame is changed only by Init, ReturnPiece and the InGame setter.
	/// </summary>
	void OnClick ()
	{
		if ( !mInGame )
		{
			if ( onPieceStolen != null ) 
			{
				onPieceStolen( this );
			}

		} else {
			if ( onPieceSelected != null )
			{
				onPieceSelected( this );
			}
		}			
	}
	
	/// <summary>
	/// Only acts while PRESSED. The drop target is the collider last hit by the UI camera, matched
	/// by its name. Whether or not the move is accepted, the piece returns to its stored parent and
	/// position. Acceptance only decides between INGAME, with onMovePieceEvent carrying "id" and
	/// "position", and INHAND.
	/// </summary>
	private void Drop ()
	{
		Collider col = UICamera.lastHit.collider;
		
		if ( this.state == state_t.PRESSED )
		{
			if ( col.name == "NextPieceLeft" || col.name == "NextPieceRight" )
			{
				WayBehaviour.wayPosition_t wpos = ( col.name == "NextPieceLeft" ) ? WayBehaviour.wayPosition_t.LEFT : WayBehaviour.wayPosition_t.RIGHT;
				bool positionFlag = WayBehaviour.instance.CheckPosition ( this.gameObject, wpos  );

				if ( !positionFlag ) {

					//revert state to home position
					transform.parent = this.mParent;
					transform.localPosition = mPosition;
					ParentHasChanged ();
					State = state_t.INHAND;
				} else {
					//revert state to home position
					transform.parent = this.mParent;
					transform.localPosition = mPosition;
					ParentHasChanged ();
					
					if ( onMovePieceEvent != null )
					{
						EventArguments args = new EventArguments ();
						args [ "id" ] = this.mId;
						args [ "position" ] = wpos;
						
						onMovePieceEvent ( this, args );
					}

					State = state_t.INGAME;
				}
			}
			else
			{
				if ( this.mParent != null ) {
					//revert state to home position
					transform.parent = this.mParent;
					transform.localPosition = mPosition;
					ParentHasChanged ();
				}

				State = state_t.INHAND;
				NGUITools.PlaySound ( audioGeneral , 1f, 1f );
			}
		}
	}

	/// <summary>
	/// Has the same outcomes as Drop, but the end is chosen by side instead of by collider, and
	/// there is no PRESSED check. It therefore relies on the parent and position stored by an
	/// earlier OnPress. wpos stays NONE only if side matches neither case.
	/// </summary>
	public void DropByTouch( NextPosition.side_t side )
	{
		WayBehaviour.wayPosition_t wpos = WayBehaviour.wayPosition_t.NONE;
		switch (side) {
		case NextPosition.side_t.RIGHT:
			wpos = WayBehaviour.wayPosition_t.RIGHT;
			break;

		case NextPosition.side_t.LEFT:
			wpos = WayBehaviour.wayPosition_t.LEFT;
			break;

		default:

			break;
		}

		bool positionFlag = WayBehaviour.instance.CheckPosition ( this.gameObject, wpos  );

		if ( !positionFlag ) {
			
			// revert state
			transform.parent = this.mParent;
			transform.localPosition = mPosition;
			ParentHasChanged ();
			State = state_t.INHAND;

		} else {

			// revert state
			transform.parent = this.mParent;
			transform.localPosition = mPosition;
			ParentHasChanged ();
			
			if ( onMovePieceEvent != null )
			{
				EventArguments args = new EventArguments ();
				args [ "id" ] = this.mId;
				args [ "position" ] = wpos;
				
				onMovePieceEvent ( this, args );
			}
			
			State = state_t.INGAME;
		}
	}

	/// <summary>
	/// Has to follow every reparent, so the NGUI widgets of the sprite and the shadow are told
	/// their parent changed.
	/// </summary>
	public void ParentHasChanged ()
	{
		spriteGameObject.GetComponent<UIWidget>().ParentHasChanged();
		shadow.GetComponent<UIWidget>().ParentHasChanged();
	}
}

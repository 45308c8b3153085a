/*
 * Keeps the single box of face-down domino pieces. CreatePieces builds 28 pieces, shuffles them
 * and parents each one under the Deck child through AddPiece. The Uncover and Cover coroutines
 * slide the deck and its cover between the opened and closed Y values while switching the piece
 * colliders. mPiecesList is the draw pool: GetPieceById and RemovePiece take pieces out of it,
 * ReturnPiece puts one back, and Reset destroys and rebuilds the set. The counter label is
 * refreshed each frame from the Deck child count, not from the list.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoxDeckBehaviour : MonoBehaviour 
{
	// instance
	private static BoxDeckBehaviour _instance;

	public static BoxDeckBehaviour instance{
		get{
			return _instance;
		}
	}
	
	// UI
	private UILabel countLabel;

	// Game Objects
	private GameObject coverGameObject;
	private GameObject deckGameObject;

	// lenght
	public float deckYOpened;
	public float coverYOpened;
	public float deckYClosed;
	public float coverYClosed;
	private bool mOpened = false;

	// pieces list and dictionary
	private Dictionary< int, Piece > mPiecesDic = new Dictionary<int, Piece>(); 
	private List< Piece > mPiecesList = new List<Piece>(); 

	// Sound
	private UIButtonSound sound;
	
	public Dictionary< int, Piece > PiecesDic
	{
		get{
			return mPiecesDic;
		}
		private set{
			mPiecesDic = value;
		}
	}

	public List< Piece > PiecesList
	{
		get{
			return mPiecesList;
		}
		private set{
			mPiecesList = value;
		}
	}

	public int  NumPieces
	{
		get {
			return mPiecesList.Count;
		}
	}

	public bool Opened
	{ 
		get {
			return mOpened;
		}
	}

	/// <summary>
	/// These Y targets overwrite whatever was set on the public fields in the inspector, because
	/// Awake runs after serialized values are loaded.
	/// </summary>
	private void Awake ()
	{

		deckYOpened = 315f;
		coverYOpened = -620f;

		deckYClosed = -418.2f;
		coverYClosed = -30f;

		if (_instance == null)
			_instance = this;
		else 
			Destroy (gameObject); 



		coverGameObject = transform.FindChild ("Cover").gameObject;
		deckGameObject = transform.FindChild ("Box/Deck").gameObject;

		countLabel = transform.FindChild ("Cover/Counter/Label").GetComponent<UILabel> ();

		sound = transform.GetComponent<UIButtonSound> ();
	}

	private void Update ()
	{ 
		// update count pieces label
		countLabel.text = deckGameObject.transform.childCount.ToString ();
	}

	/// <summary>
	/// Has to be run through StartCoroutine. mOpened is set before the tweens start, so a second
	/// call during the animation does nothing. The deck rises over one second, and the cover only
	/// starts moving after a one-second wait.
	/// </summary>
	public IEnumerator Uncover ()
	{
		if (!mOpened) 
		{
			NGUITools.PlaySound( sound.audioClip, sound.volume, sound.pitch );

			mOpened = true;

			// activate pieces colliders
			EnabledColliderPieces( true );

			// move the deck up
			LeanTween.moveLocalY ( gameObject, deckYOpened, 1f );

			NGUITools.PlaySound( sound.audioClip, sound.volume, sound.pitch );

			yield return new WaitForSeconds( 1f );

			// move the cover up
			LeanTween.moveLocalY ( coverGameObject, coverYOpened, 1f );

		}
	}

	/// <summary>
	/// Runs in the reverse order of Uncover: the cover drops first and the deck follows one second
	/// later. The colliders are switched off before anything moves.
	/// </summary>
	public IEnumerator Cover ()
	{ 
		if (mOpened) 
		{
			mOpened = false;

			// disable pieces colliders
			EnabledColliderPieces( false );

			// move the cover down
			LeanTween.moveLocalY ( coverGameObject, coverYClosed, 1f );

			NGUITools.PlaySound( sound.audioClip, sound.volume, sound.pitch );

			yield return new WaitForSeconds( 1f );

			// move the deck down
			LeanTween.moveLocalY ( gameObject, deckYClosed, 1f );

		}
	}

	public void EnabledColliderPieces ( bool enable )
	{
		foreach ( Piece p in mPiecesList ) 
		{
			p.collider.enabled = enable;
		}
	}

	/// <summary>
	/// Keeps only pairs with i &lt;= j, so 0-0 through 6-6 gives 28 pieces, numbered in loop order.
	/// For example, 0-0 is 0, 0-6 is 6, 1-1 is 7 and 6-6 is 27.
	/// </summary>
	public void CreatePieces()
	{
		List< Piece > pieces = new List<Piece> ();

		int pieceNumber = 0;
		
		// Inverted Triangular loop
		for(int i=0; i <= 6 ; i++){

			for(int j=0; j <= 6; j++){
				
				// Check if the pieces was not created
				if ( 0 <= i && i <= j && j <= 6 ) {

					Piece p = CreatePiece( i, j , pieceNumber );
					pieces.Add( p );
					pieceNumber++;
				}
			}
		}

		// Shuffle list
		pieces.Shuffle ();

		//  Add piece to bankPieces
		foreach ( Piece piece in pieces )
		{
			// AddPiece sets State to INBOX, and that state change turns each collider on. The
			// closing EnabledColliderPieces(false) is what keeps a closed box unclickable.
			AddPiece( piece );
		}

		// Disable pieces colliders
		EnabledColliderPieces (false);
	}

	private Piece CreatePiece ( int value1, int value2, int pieceNumber )
	{
		GameObject obj = (GameObject) Instantiate( Resources.Load( "Gameplay/Piece" ) );
		obj.name = "Piece";

		Piece piece = obj.GetComponent< Piece > ();
		piece.Init (pieceNumber, value1, value2);

		return piece;
	}
	
	/// <summary>
	/// Reparents the piece under Deck with a unit scale, zero position and identity rotation, then
	/// lets UITablePositioned lay the pieces out. List.Add does not check for duplicates, so the
	/// same piece added twice is listed twice.
	/// </summary>
	public void AddPiece ( Piece piece )
	{
		piece.State = Piece.state_t.INBOX;
		piece.transform.parent = this.deckGameObject.transform;
		piece.transform.localScale = Vector3.one;
		piece.transform.localPosition = Vector3.zero;
		piece.transform.localRotation = Quaternion.Euler (0f, 0f, 0f);

		Quaternion q;
		q = new Quaternion ();
		q.eulerAngles = new Vector3 ( 0f , 0f , 0f );
		piece.transform.localRotation = q;


		piece.Activate ();
		mPiecesList.Add( piece );
		deckGameObject.GetComponent< UITablePositioned > ().Reposition ();
	}
	
	/// <summary>
	/// piece.ReturnPiece first resets the face, orientation and shadow. ParentHasChanged runs last,
	/// so the NGUI widgets pick up the reparenting done inside AddPiece.
	/// </summary>
	public void ReturnPiece ( Piece piece )
	{
		piece.ReturnPiece ();
		AddPiece ( piece );
		piece.ParentHasChanged ();
	}

	public void RemovePiece ( Piece piece )
	{
		mPiecesList.Remove ( piece );
	}
	
	/// <summary>
	/// Linear scan that returns the first piece with a matching Id. Returns null when nothing
	/// matches or the list is empty.
	/// </summary>
	public Piece FindPieceById ( int pieceId )
	{
		Piece p = null;
		int i = 0;
		while ( p == null && i < mPiecesList.Count ) {
			if ( pieceId == mPiecesList[ i ].Id ) {
				p = mPiecesList [ i ] ;
			} else {
				++i;
			}
		}
		
		return p;
	}
	
	/// <summary>
	/// Destroys only the pieces still in mPiecesList. Pieces already taken out by GetPieceById or
	/// RemovePiece are not touched.
	/// </summary>
	public void CleanPieces()
	{
		foreach ( Piece piece in mPiecesList ) 
		{
			piece.transform.parent = this.transform;
			Destroy( piece.gameObject );
		} 
		mPiecesList.Clear();
	}

	/// <summary>
	/// Removes the found piece from the pool but leaves its parent unchanged, so the caller has to
	/// reparent it.
	/// </summary>
	public Piece GetPieceById ( int id )
	{
		Piece p = null;
		p = FindPieceById (id);

		if (p != null)
			RemovePiece (p);
		
		return p;
	}

	/// <summary>
	/// Range with int bounds excludes the upper bound, so the index runs from 0 to Count-1. The
	/// list must not be empty, and the chosen piece stays in it.
	/// </summary>
	public Piece GetRandomPiece()
	{
		int random = UnityEngine.Random.Range( 0, mPiecesList.Count );
		return mPiecesList [ random ];
	}

	public void Reset()
	{
		CleanPieces ();
		CreatePieces ();
	}
}

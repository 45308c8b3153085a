/*
 * Tracks where the next domino goes on one end of the board by moving its own transform along a
 * snake-shaped path, in units of Piece.PIECE_HALF_WIDTH. mPosCount counts the half-widths used on
 * the current row, out of maxWayWidth. When fewer than two remain, AvancePosition turns the corner
 * through ChangeDirection. Clicks are forwarded as onPositionSelected together with the side.
 */
using UnityEngine;

public class NextPosition : MonoBehaviour 
{
	private const int maxWayWidth = 28;

	// position event
	public delegate void OnPositionSelected( side_t side);
	public static event OnPositionSelected onPositionSelected;

	// enum direction
	public enum direction_t {
		RIGHT,
		UP,
		LEFT,
		DOWN
	}

	// enum side
	public enum side_t {
		RIGHT,
		LEFT
	}

	// direction paths
	private direction_t [] leftPath = new direction_t [] { 
		direction_t.LEFT, 
		direction_t.DOWN, 
		direction_t.RIGHT,
		direction_t.DOWN
	};

	// direction paths
	private direction_t [] rightPath = new direction_t [] { 
		direction_t.RIGHT, 
		direction_t.UP, 
		direction_t.LEFT,
		direction_t.UP
	};

	// values:[0-6]
	private int mValue = -1; 
	private int mDirection; 
	private side_t mSide;
	private int mPosCount;

	private Vector3 mPosition;

	private int turnCount;
	
	// properties
	public int Value
	{
		get {
			return this.mValue;
		}
		set {
			this.mValue = value;
		}
	}

	public direction_t Direction
	{
		get {
			return ( this.mSide == side_t.LEFT ) ? leftPath [ this.mDirection ] : rightPath [ this.mDirection ];
		}
	}

	public side_t Side
	{
		get {
			return this.mSide;
		}
		set {
			this.mSide = value;
		}
	}

	private void Awake ()
	{
		mPosition = transform.localPosition;
	}

	public void Reset ()
	{
		transform.localPosition = mPosition;
	}

	/// <summary>
	/// The right side starts 14 half-widths into its row and the left side 16. The transform is not
	/// moved back here; restoring the Awake position is Reset's job.
	/// </summary>
	public void Init ( int value , side_t side )
	{
		mValue = value;
		mDirection = 0;
		turnCount = 0;
		
		mSide = side;

		if (mSide == side_t.RIGHT) {
				mPosCount = 14;
			} else {
				mPosCount = 16;
			}

	}

	/// <summary>
	/// True once mPosCount reaches 27 or more.
	/// </summary>
	public bool IsTurnTime ()
	{
		return ( maxWayWidth - mPosCount ) < 2 ;
	}

	public bool IsDoubleHorizontal ()
	{
		return IsTurnTime() || mPosCount == 0;
	}

	public bool IsReversePiece ()
	{
		return mDirection == 3 && turnCount == 1; 
	}


	/// <summary>
	/// A horizontal piece uses 4 half-widths (72 units) and a vertical one uses 2 (36). At a turn,
	/// mPosCount is not increased, so the next call turns again, and that second turn resets it to
	/// 0. Example: the right side at 26 places a vertical piece and reaches 28. The next call
	/// advances 1, turns UP and advances 2. The call after that advances 2, turns LEFT, advances 1
	/// and restarts the row at 0.
	/// </summary>
	public void AvancePosition ( Piece.pieceOrientation_t orientation )
	{

		if (IsTurnTime ()) {
			int advance = (Direction == direction_t.LEFT || Direction == direction_t.RIGHT) ? 1 : 2;
			Avance (advance);
			ChangeDirection ();

			advance = (Direction == direction_t.LEFT || Direction == direction_t.RIGHT) ? 1 : 2;
			Avance (advance);

			} else if (orientation == Piece.pieceOrientation_t.HORIZONTAL) {
				mPosCount += 4;
				Avance (4);
			} else {
				mPosCount += 2;
				Avance (2);
			}
	
	}

	public void Avance ( int positions )
	{
		switch ( this.Direction )
		{
			case direction_t.RIGHT:
				this.transform.localPosition += new Vector3 ( positions * Piece.PIECE_HALF_WIDTH, 0f, 0f );
				break;
			case direction_t.UP:
				this.transform.localPosition += new Vector3 ( 0f, positions * Piece.PIECE_HALF_WIDTH, 0f );
				break;
			case direction_t.LEFT:
				this.transform.localPosition -= new Vector3 ( positions * Piece.PIECE_HALF_WIDTH, 0f, 0f );
				break;
			case direction_t.DOWN:
				this.transform.localPosition -= new Vector3 ( 0f, positions * Piece.PIECE_HALF_WIDTH, 0f );
				break;
		}
	}

	void OnClick ()
	{
		if ( onPositionSelected != null )
		{
			onPositionSelected ( mSide );
		}
	}

	/// <summary>
	/// Wraps back to the first path entry after the fourth. Every second call completes a corner
	/// and zeroes mPosCount.
	/// </summary>
	public void ChangeDirection()
	{
		mDirection++;
		
		if ( mDirection >= rightPath.Length )
		{
			mDirection = 0;
		}
		
		turnCount++;
		if (turnCount == 2) {
			turnCount = 0;
			mPosCount = 0;
		} 
	}
	
}

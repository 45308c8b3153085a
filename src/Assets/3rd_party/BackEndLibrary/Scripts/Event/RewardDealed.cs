using UnityEngine;

public class RewardDealed {
	/// <summary>
	/// Type of events to be comunicated.
	/// </summary>
	public enum RewardType {
		experience,
		credits,
		userObject
	}
	
	/// <summary>
	/// Type of the event.
	/// </summary>
	/// <value>The type.</value>
	public RewardType Type {
		get;
		private set;
	}

	/// <summary>
	/// The identifier of the game object given.
	/// </summary>
	/// <value>The identifier.</value>
	public int Id {
		get;
		private set;
	}
	
	/// <summary>
	/// The progId of the game object given.
	/// </summary>
	/// <value>The progId.</value>
	public string ProgId {
		get;
		private set;
	}
	
	/// <summary>
	/// Amount issued of the given object progId.
	/// </summary>
	/// <value>The amount.</value>
	public int Amount;
	
	/// <summary>
	/// Total amount after the issue.
	/// </summary>
	/// <value>The total.</value>
	public int Total;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="RewardDealed"/> class.
	/// </summary>
	/// <param name="progId">Game object progId.</param>
	/// <param name="amount">Amount given.</param>
	/// <param name="total">Total amount.</param>
	public RewardDealed (RewardType type, int id, string progId, int amount = 0, int total = 0)
	{
		Type = type;
		Id = id;
		ProgId = progId;
		Amount = amount;
		Total = total;
	}
}

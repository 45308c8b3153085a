/// <summary>
/// Why an object is got (v3 actions); the names travel as the backend parameter "motive".
/// </summary>
public enum ConsecutionMotiveV3 { got, buy, none, prize, level }

/// <summary>
/// Why an object is spent (v3 NotifyObjectUse).
/// </summary>
public enum ConsecutionMotiveNegativeV3 { use }

/// <summary>
/// Motives of the v2 actions (obsolete forms); the client names none of them, they travel as strings.
/// </summary>
public enum ConsecutionMotive { }

/// <summary>
/// Motives of the v2 use actions (obsolete forms); the client names none of them.
/// </summary>
public enum UseMotive { }

/// <summary>
/// How NotifyObjectAction changes the amount: adds to it or sets it.
/// </summary>
public enum ObjectAction3 { set, add }

/// <summary>
/// When rewards are asked for (GetRewards "situation").
/// </summary>
public enum RewardSituation { endgame, levelup, login, singedin, vip }

/// <summary>
/// Which competitions EventGetCompetitions asks for; the client names none.
/// </summary>
public enum CompetitionSituation { }

/// <summary>
/// The answer to a friendship request (InteractionUpdate "interactionResponse").
/// </summary>
public enum FriendshipoUpdateState { accepted, rejected }

/// <summary>
/// The state of an interaction (friendship, recommendation) as the backend notifies it.
/// </summary>
public enum BackendInteractionState { requested, accepted, rejected, removed, failed }

/// <summary>
/// The ways a user registers (besides anonymous): an own account (user and password) or Facebook.
/// </summary>
public enum RegisterType { inn, fb }

/// <summary>
/// Who knows how the current user is registered (the account); Backend asks it.
/// </summary>
public interface IRegistar {
	/// <summary>No user at all (nobody logged in).</summary>
	bool IsSolitary();
	/// <summary>
	/// True when the user is registered through this way; Backend asks once per RegisterType.
	/// </summary>
	bool IsRegisterBy(RegisterType register);
}

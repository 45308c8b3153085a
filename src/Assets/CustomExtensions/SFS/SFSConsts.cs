/// <summary>
/// Holds string key constants whose values match the field names put into the player SFSObject that
/// SFSCallExtension sends for a bot or robot.
/// </summary>
public class SFSConts {

	public const string id = "id";
	public const string userId = "userId";
	public const string urlAvatar = "URLavatar";
	public const string userName = "userName";
	public const string mail = "mail";
	public const string gender = "gender";
	public const string language = "language";
	public const string country = "country";
	public const string flag = "flag";
	public const string point = "points";
	public const string idBoxWaiting = "idBoxWaiting";
}

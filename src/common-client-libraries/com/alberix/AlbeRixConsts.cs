/*
 * Holds the shared constant keys, names and defaults used across the client, plus static helpers
 * that build derived names, format integers for the current culture, split delimited text and pick
 * a default avatar by gender code. The helpers keep no state and do not depend on each other.
 * Split falls back to SPLITTER_COMMA_REGEX, which is built from SPLITTER_COMMA, so changing that
 * constant also changes default splitting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class AlbeRixConsts
{
	public const string SPLITTER_COMMA						= ",";
	public const int UNKNOWN_ID								= -1;
	public const int MAX_USERNAME_LENGTH					= 12;
	public const int DEFAULT_SFS_PORT						= 9933;
	public const float PROFILE_AVATAR_PERCENTAGE			= 0.5f;
	public const float PROFILE_AVATAR_INVERSE_PERCENTAGE	= 0.5f;
	public const SFSProtocol DEFAULT_SFS_PROTOCOL			= SFSProtocol.TCP;
	public const string DEFAULT_SFS_ROOM					= "Lobby";
	public const string VERTICAL_ORIENTATION_SYMBOL			= "V";

	public const string CONFIGKEY_BACKEND_URL				= "BackendURL";
	public const string CONFIGKEY_BACKEND_PORT				= "BackendPort";
	public const string CONFIGKEY_BACKEND_PROTOCOL			= "BackendProtocol";
	public const string CONFIGKEY_FORCE_GOS					= "ForceGameObjects";
	public const string CONFIGKEY_LOG_SEVERITY				= "LoggingSeverity";
	public const string CONFIGKEY_SFS_SERVER				= "SmartFoxServerURL";
	public const string CONFIGKEY_SFS_PORT					= "SmartFoxServerPort";
	public const string CONFIGKEY_SFS_PROTOCOL				= "SmartFoxServerProtocol";
	public const string CONFIGKEY_SFS_ZONE					= "SmartFoxServerZone";
	public const string CONFIGKEY_SFS_ROOM					= "SmartFoxServerRoom";
	public const string CONFIGKEY_AFFILIATE_ID				= "AffiliateId";
	public const string CONFIGKEY_STARTING_CULTURE			= "StartingCulture";
	public const string CONFIGKEY_LANGUAGES					= "Languages";

	public const string PROGID_LAST_LEVEL					= "lastlevel";
	public const string CONFIGKEY_PROGID_GAMENAME			= "GameName";
	public const string CONFIGKEY_PROGID_BACKENDENGINE		= "BackendEngine";
	public const string CONFIGKEY_PROGID_COMMUNITY			= "Community";
	public const string CONFIGKEY_PROGID_POINTS				= "experience";
	public const string PROGID_LVL_UP_POINTS				= "lvlUpAmountXP";
	public const string PROGID_SPECIAL_SKIN					= "Skin7";

	public const string PREFSKEY_USERID						= "userId";
	public const string PREFSKEY_USERPROFILE				= "userInfo";
	public const string PREFSKEY_USEROBJECTS				= "userObjects";
	public const string PREFSKEY_LAST_QUIT					= "lastQuit";

	public const string KEY_USERPROFILE_USERID				= "userId";
	public const string KEY_USERPROFILE_USERNAME			= "username";
	public const string KEY_USERPROFILE_GENDER				= "gender";
	public const string KEY_USERPROFILE_LANGUAGE			= "language";
	public const string KEY_USERPROFILE_COUNTRY				= "country";
	public const string KEY_USERPROFILE_ISINTERN			= "isIntern";
	public const string KEY_USERPROFILE_FBACCESSTOKEN		= "fbAccessToken";
	public const string KEY_USERPROFILE_AVATAR				= "avatar";

	public const string STRING_DEFAULT_GAMENAME				= "Default";
	public const string ASSET_GAME_OBJECTS					= "GameObjects";
	public const string ASSET_GAME_PRIVATE					= "GamePrivateConfig";

	public const string PROGID_CREDITS						= "credits";
	public const string PROGID_LASTPLAYEDGAME				= "lastplayedgame";
	public const string PROGID_VIP							= "vip_user";
	public const string PROGID_FRIEND_LIMITS				= "limited_friends";
	public const string PROGID_ACHIEVEMENTS_COUNT			= "achievement_count_";
	public const string PROGID_FRIENDS						= "friends";
	public const string PROGID_UNFINISHED_TRANSACTIONS		= "unfinished_gw_transactions";

	public const string TYPE_OBJECT_ACHIEVEMENT				= "achievement";
	public const string TYPE_OBJECT_CREDITS					= "credits";
	public const string TYPE_OBJECT_COLLECTION				= "collection";
	public const string TYPE_OBJECT_SKIN					= "skin";
	public const string TYPE_OBJECT_BODY					= "avatar_body";
	public const string TYPE_OBJECT_STICKER					= "sticker";

	public const string NOTIFICATION_PARAMETER_NOTIFICATION	= "notification";
	public const string NOTIFICATION_PARAMETER_ITEM			= "item";

	public const string FOLDER_TRANSLATIONS					= "Translations/";
	public const string FOLDER_TERMS						= "Terms/";

	public const string SCREEN_LEGAL						= "LegalMenu";
	public const string SCREEN_ADVANTAGES					= "AdvantagesMenu";
	public const string SCREEN_ADVANTAGESVIP				= "AdvantagesVipPopup";

	/// <summary>
	/// Matches the comma together with any whitespace on either side, so Split trims spaces next to
	/// separators. A comma has no special meaning in a regex, so it is matched literally.
	/// Whitespace at the very start or end of the input is kept.
	/// </summary>
	public static readonly Regex SPLITTER_COMMA_REGEX		= new Regex(string.Format("\\s*{0}\\s*", SPLITTER_COMMA));
	public static readonly string SCREEN_PATH_UPPER			= "..";
	public static readonly string SCREEN_PATH_CURRENT		= ".";
	public static readonly string SCREEN_PATH_JOINER		= "/";
	/// <summary>
	/// The joiner as a one-character array, the form string.Split takes.
	/// </summary>
	public static readonly char[] SCREEN_PATH_SPLITTER		= SCREEN_PATH_JOINER.ToCharArray();

	/// <summary>
	/// Appends the enum value's ToString result, which is the member name for a defined value and
	/// the number for an undefined one.
	/// </summary>
	public static string GetBodyProgId(AlbeRixGender gender) {
		return string.Format("avatarbody_{0}", gender);
	}

	public static string GetObjectNameWithOrientation(string name, ConfigMenus.ScreenOrientationE orientation) {
		StringBuilder objectName = new StringBuilder();
		objectName.Append(name);
		// Only Vertical adds the suffix, so "Menu" becomes "MenuV". Horizontal and any other value
		// leave the name unchanged.
		switch(orientation) {
		case ConfigMenus.ScreenOrientationE.Vertical:
			objectName.Append(VERTICAL_ORIENTATION_SYMBOL);
			break;
		case ConfigMenus.ScreenOrientationE.Horizontal:
		default:
			break;
		}
		return objectName.ToString();
	}

	public static string ToStringInt(int value) {
		// N0 adds group separators and drops decimals, using the culture the localization instance
		// reports. For example, 1234567 becomes "1,234,567" under an English-US culture.
		return value.ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo);
	}

	/// <summary>
	/// Splits on each match of the splitter and returns the pieces in order. Null or empty input
	/// gives an empty collection.
	/// </summary>
	public static IEnumerable<string> Split(string input, Regex splitter = null) {
		if(splitter == null) {
			splitter = SPLITTER_COMMA_REGEX;
		}
		ICollection<string> parts = new LinkedList<string>();
		if(!string.IsNullOrEmpty(input)) {
			int position = 0;
			bool found = true;
			while(found) {
				Match match = splitter.Match(input, position);
				found = match.Success;
				int start = position;
				int end;
				if(found) {
					// The piece ends just before the match, and the next piece starts right after
					// it.
					end = match.Index - 1;
					position = match.Index + match.Length;
				} else {
					end = input.Length - 1;
				}
				// Each match adds an entry, which is null when two separators touch or the input
				// starts with one. After the last match a piece is added only if text remains, so
				// a trailing separator adds nothing. Trace with "a , b,,c": the match " , " gives
				// "a", the next "," gives "b", the touching "," gives null, and the rest gives
				// "c".
				if(found || end >= start) {
					parts.Add(end >= start ? input.Substring(start, end - start + 1) : null);
				}
			}
		}
		return parts;
	}

	public static string GetAvatarDefault(string gender) {
		string avatar = null;
		// Only the codes "m" and "f" have a default image; any other value, including null,
		// returns null.
		switch(gender) {
		case "m":
			avatar = "http://cdn.example/data/assets/default_him_110x283.png";
			break;
		case "f":
			avatar = "http://cdn.example/data/assets/default_her_92x280.png";
			break;
		}
		return avatar;
	}
}

using System;

/// <summary>
/// Each property reads ConfigAsset on every access; nothing is cached here.
/// </summary>
public class AlbeRixConfig
{		
	/// <summary>
	/// The name of the game.
	/// </summary>
	/// <value>The name of the game.</value>
	public static string GameName {
		get { return ConfigAsset.Instance.GetValue<string>("GameName"); }
	}
	
	/// <summary>
	/// The backend engine URL.
	/// </summary>
	/// <value>The backend engine URL.</value>
	public static string BackendEngine {
		get { return ConfigAsset.Instance.GetValue<string>("BackendEngine"); }
	}

	/// <summary>
	/// Community the current game is part of.
	/// </summary>
	/// <value>The community.</value>
	public static string Community {
		get { return ConfigAsset.Instance.GetValue<string>("Community"); }
	}

	/// <summary>
	/// The global points progId
	/// </summary>
	public static string ProgIdPoints {
		// The property name and the config key differ: it reads the "experience" key.
		get { return ConfigAsset.Instance.GetValue<string>("experience"); }
	}

	/// <summary>
	/// The affiliate identifier.
	/// </summary>
	/// <value>The affiliate identifier.</value>
	public static int AffiliateId {
		get { return ConfigAsset.Instance.GetValue<int>("AffiliateId", 0); }
	}
	
	/// <summary>
	/// The whether to force latest backend or not.
	/// </summary>
	public static bool ForceGameObjects {
		get { return ConfigAsset.Instance.GetValue<bool>("ForceGameObjects", false); }
	}

	/// <summary>
	/// The logging severity.
	/// </summary>
	public static Logging.Severity LoggingSeverity {
		get { 
			// Get default value
			Logging.Severity value = UnityEngine.Debug.isDebugBuild ? Logging.Severity.ALL : Logging.Severity.CRITICAL;
			string valueTxt = ConfigAsset.Instance.GetValue<string>("LoggingSeverity");
			// The value computed above is passed as the fallback for a missing or unrecognised
			// setting.
			value = SecureEnum.Parse<Logging.Severity>(typeof(Logging.Severity), valueTxt, value);
			return value; 
		}
	}

	#region SmartFox
	
	/// <summary>
	/// The SFS server.
	/// </summary>
	public static string SfsServer {
		get {
			return ConfigAsset.Instance.GetValue<string> ("SmartFoxServerURL");
		}
	}
	
	/// <summary>
	/// The SFS port.
	/// </summary>
	public static int SfsPort {
		get {
			// Falls back to the default port only when the key is absent. A present key is read as
			// an int.
			return ConfigAsset.Instance.Contains ("SmartFoxServerPort") ? ConfigAsset.Instance.GetValue<int> ("SmartFoxServerPort") : AlbeRixConsts.DEFAULT_SFS_PORT;
		}
	}
	
	/// <summary>
	/// The SFS protocol.
	/// </summary>
	public static SFSProtocol SfsProtocol {
		get {
			// Uses direct when the key is absent, and also passes direct as the fallback for an
			// unrecognised value.
			return ConfigAsset.Instance.Contains ("SmartFoxServerProtocol") ? SecureEnum.Parse<SFSProtocol> (ConfigAsset.Instance.GetValue<string> ("SmartFoxServerProtocol"), SFSProtocol.direct) : SFSProtocol.direct;
		}
	}
	
	/// <summary>
	/// The SFS zone.
	/// </summary>
	public static string SfsZone {
		get {
			// With no zone configured, the game name is used as the zone.
			return ConfigAsset.Instance.GetValue<string> ("SmartFoxServerZone", GameName);
		}
	}
	
	/// <summary>
	/// The SFS room.
	/// </summary>
	public static string SfsRoom {
		get {
			return ConfigAsset.Instance.GetValue<string> ("SmartFoxServerRoom", "Lobby");
		}
	}
	
	/// <summary>
	/// The Pay GW game ID.
	/// </summary>
	/// <value>The paygw game identifier.</value>
	public static string PaygwGameId {
		get { return ConfigAsset.Instance.GetValue<string> ("payGWGameId"); }
	}
	
	/// <summary>
	/// The Pay GW login.
	/// </summary>
	/// <value>The paygw login.</value>
	public static string PaygwLogin {
		get { return ConfigAsset.Instance.GetValue<string> ("payGWLogin"); }
	}
	
	/// <summary>
	/// The Pay GW password.
	/// </summary>
	/// <value>The paygw.</value>
	public static string PaygwPass {
		get { return ConfigAsset.Instance.GetValue<string> ("payGWPass"); }
	}
	
	/// <summary>
	/// The Pay GW article identifier.
	/// </summary>
	/// <value>The paygw article identifier.</value>
	public static string PaygwArticleId {
		get { return ConfigAsset.Instance.GetValue<string> ("payGWArticleId"); }
	}
	
	/// <summary>
	/// The Pay GW category.
	/// </summary>
	/// <value>The paygw category.</value>
	public static string PaygwCategory {
		get { return ConfigAsset.Instance.GetValue<string> ("payGWCategory"); }
	}
	
	/// <summary>
	/// The last level prog id.
	/// </summary>
	/// <value>The last level prog identifier.</value>
	public static string LastLevelProgid {
		// Derived from GameName: a game named "Foo" gives "lastlevel_Foo".
		get { return "lastlevel_" + GameName; }
	}
	
	/// <summary>
	/// The special skin prog id.
	/// </summary>
	/// <value>The special skin identifier.</value>
	public static string SpecialSkinProgid {
		// Derived from GameName: "Foo" gives "Skin7_Foo".
		get { return "Skin7_" + GameName; }
	}
	
	/// <summary>
	/// Starting culture to work with.
	/// </summary>
	/// <value>The starting culture.</value>
	public static string StartingCulture {
		get { return ConfigAsset.Instance.GetValue<string> ("StartingCulture"); }
	}
	
		/// <summary>
	/// Comma separated list of avaible languages.
	/// </summary>
	/// <value>The languages.</value>
	public static string Languages {
		// Returned as the raw comma-separated text; it is not split here.
		get { return ConfigAsset.Instance.GetValue<string> ("Languages"); }
	}
	
	#endregion
}

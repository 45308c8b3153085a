using UnityEngine;

/// <summary>
/// 	Control <c>Logging.Severity</c>.
/// 	Singleton
///		Severity max: Show logs up to this threshold
/// </summary>
public class LoggingConfig : MonoBehaviour {
	//
	// Attributes
	//
	
	private static LoggingConfig instance;
	
	private static string GAMEOBJECT_INSTANCE = "_LoggingConfig";
	public static LoggingConfig	Instance {
		get { 
			if ( instance == null ) {
				// Create Instance
				GameObject gameObject = new GameObject( GAMEOBJECT_INSTANCE );
				gameObject.AddComponent<LoggingConfig>();
				instance = gameObject.GetComponent<LoggingConfig>();
			}
			
			return instance;
		}
	}

	//
	// Print to Console control
	//
	private Logging.Severity configSeverity;
	public Logging.Severity severity = Logging.Severity.Warning;	// Severity max: Show logs up to this threshold
	
	//
	// MonoBehaviour implementation
	//
	
	private void Awake () { 
		SetSeverity( severity );
	}
		
	private void Update () { 
		if ( configSeverity != severity ) {
			// Print Logging severity settings has changed in inspector, so redo it
			SetSeverity( severity );
		}
	}
	
	public void SetSeverity ( string severity ) {
		// Parse severity set with level code or name (Info, Debug, Warning, None ...)
		Logging.Severity parsedSeverity = Logging.Severity.All;
		if ( SecureEnum.TryParse<Logging.Severity>( typeof( Logging.Severity ), severity, out parsedSeverity ) ) {
			this.severity = parsedSeverity;
		}
	}
	
	private void SetSeverity ( Logging.Severity severity ) { 
		Logging.LogSeverity = severity;
		
		configSeverity = severity;
	}
}

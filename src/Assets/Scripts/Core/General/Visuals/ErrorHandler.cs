/*
 * Hooks the first instance into Unity's log callback and forwards Error messages to onError and
 * Exception messages with their stack trace to onException.
 */
using UnityEngine;

public class ErrorHandler : MonoBehaviour
{
	public delegate void OnException ( string message, string stackTrace );		
	public OnException onException;
	
	public delegate void OnError ( string message );
	public OnError onError;
		
	private static ErrorHandler	instance;
	public static ErrorHandler	Instance
	{
		get { return instance; }
		private set {}
	}
	
	private void Awake () 
	{
		if ( instance == null ) 
		{
			// Only one ErrorHandler in a project
			instance = this;
			
			// Only the first instance registers, so later copies never get log messages.
			Application.RegisterLogCallback( instance.HandleLog );
		}
	}	
	
	private void HandleLog ( string logString, string stackTrace, LogType type ) {
		switch ( type ) {
		case LogType.Error:
			if ( onError != null ) {
				onError.Invoke( logString );
			}
			break;
			
		case LogType.Exception:
			if ( onException != null ) {
				onException.Invoke( logString, stackTrace );
			}
			break;
			
		// Log, Warning and Assert entries are dropped.
		default:
			break;
		}
	}
}

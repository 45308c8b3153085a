/*
 * Keeps the latest NetStateChecker result, shortens the checker's ping interval while the network
 * is down, and raises onNetStateChange only when Ok flips.
 */
using UnityEngine;

public class NetStateListener : MonoBehaviour {
	//
	// Events declarations
	//
	
	public delegate void OnNetStateChange ( NetStateListener listener );
	
	//
	// Events
	//
	
	public static OnNetStateChange			onNetStateChange;
	
	//
	// Properties
	//
	
	public float				checkFrequencySecondsKO;
	public float				checkFrequencySecondsDefault;
	
	public bool					Ok { get; private set; }
	
	//
	// Smell Code
	//
	
	private NetStateChecker netStateChecker;
	
	//
	// MonoBehaviour implementation
	//
	
	private void Awake ()
	{
		// The checker may not have run Awake yet, so this waits for its one-shot instance event
		// instead.
		if ( NetStateChecker.Instance == null ) {
			NetStateChecker.onSingletoneInstance += OnNetStateCheckerInstanced;
		} else {
			StartListening( NetStateChecker.Instance );
		}
	}
	
	//
	// Callbacks
	//
	
	private void OnNetStateCheckerInstanced ( NetStateChecker instance ) {
		// Removed before attaching so the handler only runs once.
		NetStateChecker.onSingletoneInstance -= OnNetStateCheckerInstanced;
		
		StartListening( instance );
	}
	
	//
	// Private impl
	//
	
	void StartListening ( NetStateChecker netStateChecker ) {
		this.netStateChecker = netStateChecker;
		
		// The checker's current interval becomes the default that is restored after recovery,
		// replacing any inspector value.
		if ( netStateChecker != null ) {
			// Get Singleton!
			checkFrequencySecondsDefault = netStateChecker.CheckFrequencySeconds;
			
			// Start listening
			netStateChecker.onNetStateCheckEnds += OnNetStateChanges;
		}
	}
	
	private void OnNetStateChanges ( NetStateCheckerResponse response ) { 
		Logging.LogVerbose( "{0}", response );
		
		if ( netStateChecker != null ) {
			// Ok starts false, so a first failing check raises no event.
			bool changes = Ok != response.Ok;
			// Set up response values
			Ok = response.Ok;
			// With a default of 60 and KO of 5, a failed ping sets the interval to 5 s and a
			// success sets it back to 60, while a KO of 0 or less keeps 60.
			netStateChecker.CheckFrequencySeconds = !Ok && checkFrequencySecondsKO > 0.0f ? checkFrequencySecondsKO : checkFrequencySecondsDefault;
			
			// Send event
			if ( changes && onNetStateChange != null ) {
				onNetStateChange.Invoke( this );
			}
		}
	}
}

/*
 * Pings a configured IP with Unity's Ping at a set interval and reports whether it answered in
 * time. Awake makes the first instance the shared Instance and notifies static subscribers. Update
 * counts elapsed time and, when the interval passes or CheckNow is set, starts a coroutine that
 * polls the ping once per frame. The coroutine wraps the result with its NetStateCheckerRequest
 * and passes it to onNetStateCheckEnds.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Check Internet status: OK and KO
/// Singleton
/// </summary>
public class NetStateChecker : MonoBehaviour {
	//
	// Events declarations
	//
	public delegate void OnNetStateCheckEnds ( NetStateCheckerResponse response );

	//
	// Properties
	//
	public string	Ip;
	public bool		CheckNow;
	/// <summary>
	/// Timeout for one ping: a ping still pending after this many seconds counts as failed.
	/// </summary>
	public float	PingMaxSeconds = 2.0f;
	public float	CheckFrequencySeconds = 60.0f;
	public bool 	CheckAtStart = true;
	public bool 	Check = true;
	
	public OnNetStateCheckEnds				onNetStateCheckEnds;
	
	// Singleton's properties
	public static SingletoneDelegates.OnSingletoneInstance<NetStateChecker>		onSingletoneInstance;
	
	public static NetStateChecker 	Instance;
	
	//
	// Smell Code
	//
	
	private float lastCheckSecondsAgo;

	//
	// MonoBehaviour implementation
	//

	private void Awake () { 
		if ( Instance == null ) {
			// Only one instance is allowed
			Instance = this;
			// float.MaxValue is above any CheckFrequencySeconds, so the first Update starts a ping
			// at once, while 0 waits one full interval.
			lastCheckSecondsAgo = CheckAtStart ? float.MaxValue : 0.0f;
			
			if ( onSingletoneInstance != null ) {
				// Send event
				onSingletoneInstance.Invoke( this );
			}
		}
	}
	
	private void Update ()
	{
		if ( Check && !string.IsNullOrEmpty( Ip ) ) {
			// CheckNow is cleared once used, so each time it is set it starts one ping and
			// restarts the interval.
			if ( CheckNow || lastCheckSecondsAgo >= CheckFrequencySeconds ) {
				// Reset
				CheckNow = false;
				lastCheckSecondsAgo = 0.0f;
				
				StartCoroutine( NetStateRequestCoroutine( new NetStateCheckerRequest( Time.time, new Ping( Ip ) ) ) );
			} else {
				// Wait to timestamp
				lastCheckSecondsAgo += Time.deltaTime;
			}
		}
	}	

	//
	// Private implementation	
	//
	
	private IEnumerator NetStateRequestCoroutine ( NetStateCheckerRequest request ) {
		Logging.LogDebug( "NetStateCheckerRequest({0})", request );
		
		Ping ping = request.ping;

		float coroutineSeconds = 0.0f;
		while ( true ) {
			yield return new WaitForEndOfFrame ();
			// Time only grows on frames where the ping is still pending, so it roughly measures
			// how long the ping took, capped just past PingMaxSeconds.
			if ( ping.isDone || coroutineSeconds > PingMaxSeconds ) {
				break;
			} else {
				coroutineSeconds += Time.deltaTime;
			}
		}

		// Ok only means the ping finished before the timeout: with a 2 s limit, a ping done after
		// 0.5 s gives true, and one still pending at 2.01 s gives false.
		bool ok = coroutineSeconds < PingMaxSeconds;
		Logging.LogVerbose( "NetStateCheckerRequest({0}): ok={1}", request, ok );
		
		if ( onNetStateCheckEnds != null ) {
			onNetStateCheckEnds.Invoke( new NetStateCheckerResponse( ok, request )  );
		}
	}
}

public class NetStateCheckerRequest {
	//
	// Properties
	//
	public float	StartTime { get; private set; }
	public Ping		ping { get; private set; }

	//
	// Constructors
	//
	public NetStateCheckerRequest ( float time, Ping ping )
	{
		StartTime = time;
		this.ping = ping;
	}

	public override string ToString () {
		// Reads ping.ip, so the request needs a non-null Ping.
		return string.Format ("{{NetStateCheckerRequest: StartTime={0}, ping={1}}}", StartTime, ping.ip );
	}
}

public class NetStateCheckerResponse {
	//
	// Properties
	//
	public bool						Ok { get; private set; }
	public NetStateCheckerRequest	Request { get; private set; }
	
	//
	// Constructors
	//
	
	public NetStateCheckerResponse(bool ok, NetStateCheckerRequest request)
	{
		Ok = ok;
		Request = request;
	}

	public override string ToString () {
		return string.Format ("{{NetStateCheckerResponse: Ok={0}, Request={1}}}", Ok, Request);
	}
}

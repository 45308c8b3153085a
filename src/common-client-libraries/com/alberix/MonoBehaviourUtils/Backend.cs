/*
 * Singleton MonoBehaviour that keeps a connection to the backend and sends signed requests to it.
 * Init(BackendInitData) stores the settings, creates the protocol and moves to INITED; from then
 * on, Update runs a state machine that sends a hello, retries after failures and pings once the
 * connection has been idle too long. Every request goes through Call, which builds a signed URL,
 * fetches it with WWW, turns transport, empty or JSON failures into a synthetic error result and
 * hands a BackendResponse to the caller's callback. Registration queries are passed on to the
 * Registar.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// API for comunicate with PHP backend
/// </summary>
public class Backend : MonoBehaviour, IRegistar {
	public const float DEFAULT_RETRY_SECONDS		= 1f;
	public const float DEFAULT_MAX_IDLE_SECONDS		= 60f;
	public const BackendProtocolType DEFAULT_PROTOCOL	= BackendProtocolType.HTTP;
	public const int UNKOWN_ID = -1;
	public const long UNKOWN_ID_L = -1;

	private const string GAMEOBJECT_INSTANCE = "_BACKEND_";
	public delegate void OnBackendStateChange(Backend Backend, BackendState previousState);
	/// <summary>
	/// Fired by the State setter with the previous state, and only when the state actually changes.
	/// </summary>
	public static OnBackendStateChange onBackendStateChange;
	
	public enum BackendState {
		DEFAULT,
		INITED,
		CONNECTING,
		CONNECTION_FAILED,
		CONNECTION_TRY,
		CONNECTED
	}
	
	/// <summary>
	/// Delay after a failed hello before the next one is sent.
	/// </summary>
	public float retrySeconds = DEFAULT_RETRY_SECONDS;
	/// <summary>
	/// Idle time in CONNECTED after which a ping is sent.
	/// </summary>
	public float maxIdleSeconds = DEFAULT_MAX_IDLE_SECONDS;
	
	private static Backend INSTANCE = null;
	public static Backend instance {
		get {
			// Reassigns INSTANCE on every read from SingletoneUnity.Instantiate, passing the
			// current instance and the object name.
			INSTANCE = SingletoneUnity.Instantiate<Backend>(INSTANCE, GAMEOBJECT_INSTANCE);
			return INSTANCE;
		}
	}

	private BackendInitData data = null;
	private BackendInitData Data {
		get {
			if(data == null) {
				// Thrown when the settings are read before Init(BackendInitData); BuildURL reads
				// them, so every request needs that call first.
				throw new InvalidOperationException("Not inited data", new ArgumentNullException("data"));
			}
			return data;
		}
		set { data = value; }
	}

	/// <summary>
	/// Reads from the protocol, which only Init(BackendInitData) creates.
	/// </summary>
	public long timestampDiff { get { return protocol.GetTimestampDiff(); } }

	private Backend() {
	}
	
	public					BackendProtocolType protocolType	= DEFAULT_PROTOCOL;
	/// <summary>
	/// Number of hellos sent since the last pass through INITED.
	/// </summary>
	public					int connectionTries					= 0;
	/// <summary>
	/// Time spent in CONNECTION_TRY and CONNECTING since the last pass through INITED.
	/// </summary>
	public					float TrySeconds = 0f;
	/// <summary>
	/// Time since the last request or successful reply; Call resets it to zero.
	/// </summary>
	public					float idleSeconds					= 0f;
	private					IBackendProtocol protocol			= null;
	public					BackendState state					= BackendState.DEFAULT;
	/// <summary>
	/// Countdown before the next hello; it is set to retrySeconds after a failure.
	/// </summary>
	public 					float retryIn						= 0f;

	public IRegistar Registar {
		get;
		set;
	}

	public BackendState State {
		get {
			return state;
		}
		private set{
			// Assigning the current value does nothing and raises no event.
			if(state != value) {
				BackendState previous = state;
				state = value;
				if(onBackendStateChange != null) {
					onBackendStateChange( this, previous );
				}
			}
		}
	}
	/// <summary>
	/// DEFAULT is the state in which Update does nothing.
	/// </summary>
	public void Reset() { State = BackendState.DEFAULT; }
	
	public void Init() { State = BackendState.INITED; }
	public void Init(BackendInitData initData) {
		// Resetting first stops Update from connecting while the settings and protocol are being
		// replaced.
		Reset();
		Data = initData;

		// The current field values are passed as fallbacks, so settings absent from initData keep
		// their present values.
		retrySeconds 			= initData.Get<float>(BackendInitDataSetKey.retrySeconds, retrySeconds);
		maxIdleSeconds 			= initData.Get<float>(BackendInitDataSetKey.maxIdleSeconds, maxIdleSeconds);
		protocolType			= initData.Get( BackendInitDataSetKey.protocolType, protocolType );

		protocol = BackendProtocolFactory.NewInstance ( protocolType );
		protocol.Init( new Dictionary< string, object > {
			{BackendProtocolParameter.host.ToString (), Data.Get<string>(BackendInitDataSetKey.url)},
			{BackendProtocolParameter.port.ToString (), Data.Get <int>(BackendInitDataSetKey.port)},
		} );
		// Moving to INITED makes the next Update start the handshake with the new protocol.
		Init ();
	}

	[Obsolete("Use Init(BackendInitData" )]
	public void Init( IDictionary<string, object> parameters ) {
		// Reuses the existing protocol, so Init(BackendInitData) must already have created it.
		protocol.Init( parameters );
		Init();
	}

	
	#region MonoBehaviour Implementation
	private void Awake() {
		// Keeps the first Backend alive across scene loads and destroys any later one that
		// SingletoneUnity does not return as this object.
		Backend instance = SingletoneUnity.Instantiate<Backend>(this, null);
		if(null == INSTANCE && (null == instance || this == instance)) {
			INSTANCE = this;
			GameObject.DontDestroyOnLoad(gameObject);
		} else {
			GameObject.DestroyImmediate(gameObject);
		}
	}
	
	private void Update() {
		switch(State) {
		case BackendState.DEFAULT:
			break;
		case BackendState.INITED:
			TrySeconds 		= 0f;
			connectionTries 	= 0 ;
			State 				= BackendState.CONNECTION_TRY;
			break;
		case BackendState.CONNECTION_TRY:
			// retryIn must drop below zero. Starting from 0 after INITED, the first hello goes out
			// one frame later; after a failure with retrySeconds of 1, it goes out once about a
			// second of deltaTime has been subtracted.
			if(retryIn < 0f) {
				connectionTries++;
				// CONNECTING waits for the hello callback, which moves to CONNECTED or
				// CONNECTION_FAILED.
				State = BackendState.CONNECTING;
				StartCoroutine(Call(protocol.GetParametersHello(),
						(BackendResponse response) => {
							if(protocol.HelloResponded( response )) {
								idleSeconds = 0f;
								State = BackendState.CONNECTED;
							} else {
								State = BackendState.CONNECTION_FAILED;
							}
			}));
			} else {
				retryIn -= Time.deltaTime;
			}
			TrySeconds += Time.deltaTime;
			break;
		case BackendState.CONNECTING:
			TrySeconds += Time.deltaTime;
			break;
		case BackendState.CONNECTION_FAILED:
			retryIn = retrySeconds;
			State = BackendState.CONNECTION_TRY;
			break;
		case BackendState.CONNECTED:
			idleSeconds += Time.deltaTime;
			if(idleSeconds >= maxIdleSeconds) {
				// Call sets idleSeconds to zero as soon as it is invoked, so the ping is not sent
				// again every frame while the reply is pending. A failed ping sends the machine
				// back to INITED for a fresh handshake.
				StartCoroutine(Call(
					protocol.GetParametersPing(),
					(BackendResponse response) => {
						if(protocol.PingResponded( response ) ) {
							idleSeconds = 0f;
						} else {
							State = BackendState.INITED;
						}
				})
				);
			}
			break;
		}
	}
	#endregion
	
	private string BuildURL(Dictionary<string, string> parameters) {
		if(!parameters.ContainsKey("version")) {
			// The version is added before signing so the signature covers it; this also adds the
			// key to the caller's dictionary.
			parameters["version"] = Data.Get<Version>(BackendInitDataSetKey.version).ToString();
		}
		string signature = protocol.Sign( parameters );

		return URLBuilder.BuildURLStatic( signature, parameters, new StringModifier ( WWW.EscapeURL ) );
	}
	
	// PROTOTYPE OF INVOKER BACKEND
	private void CallBackend(Dictionary<string,string> data, Action<BackendResponse> whenDone) {
		StartCoroutine(
			Call(data, result => {
				whenDone(result);
			})
		);
	}
	
	/// <summary>
	/// Not an iterator itself: the lines up to the WWW creation run when Call is invoked, and the
	/// callback passed to YieldWWW runs when the request ends, with every outcome reaching
	/// whenDone.
	/// </summary>
	private IEnumerator Call(Dictionary<string, string> data, Action<BackendResponse> whenDone) {
		idleSeconds = 0f;
		BackendErrorsTypes? errorType = null;
		string errorMessage = null;
		string url = BuildURL(data);
		
		Dictionary<string,object> result = null;
		
		WWW www = new WWW(url);
		Web web = new Web();
		return web.YieldWWW(www, (bool wwwOk, WWW wwwResponse) => {
			// 1. CHECK IF CONNECTION WITH BACKEND WAS ESTABLISHED
			if(wwwOk) {
				// 1.1. It was: TRY TO PARSE THE RESPONSE RETURNED BY THE BACKEND
				string responseToParse = www.text;
				if(!string.IsNullOrEmpty(responseToParse)) {
					result = (Dictionary<string, object>)MiniJSON.JsonDecode( responseToParse );
					if(result == null) {
						errorType = BackendErrorsTypes.UNITY;
						errorMessage = string.Format("JSON error parsing at: {0}", MiniJSON.GetLastErrorIndex ());
					}
				} else {
					errorType = BackendErrorsTypes.EMPTY_RESPONSE;
				}
			} else {
				// 1.2. It wasn't: MOVE TO THE "CONNECTING" STATE AND TRY TO CONECT AGAIN 
				errorType = BackendErrorsTypes.NO_CONNECTION;
			}
			
			Dictionary<string,object> context = new Dictionary<string, object>();
			
			// Failures are turned into the backend's own error shape, {"result": false, "message":
			// {code, type, message}}, so ResultIsError treats them like errors sent by the
			// backend.
			if(errorType.HasValue) {
				
				BackendErrorsEnum errorEnum = BackendErrorsEnum.GetErrorEnum(errorType.Value);
				Dictionary<string,object> error = new Dictionary<string, object> {
					{"code", errorEnum.code},
					{"type", errorEnum.type},
					{"message", errorMessage == null ? errorEnum.message: errorMessage}
				};
				result = new Dictionary<string, object> {
					{"result", false},
					{"message", error}
				};

				// A lost connection adds the WWW to the error context and drops a CONNECTED
				// backend back to INITED, so Update redoes the handshake.
				if(errorType == BackendErrorsTypes.NO_CONNECTION) {
					context.Add ( "www", www );
					if(errorType.HasValue) {
						if(State == BackendState.CONNECTED) {
							State = BackendState.INITED;
						}
					}
				}
			}
			
			Logging.LogDebug("{0}=>{1}", url, MiniJSON.JsonEncode(result));

			BackendError backendError = ResultIsError( result, context );
			BackendResponse backendResult = new BackendResponse(result, backendError);
			whenDone(backendResult);
		});
	}

	[Obsolete("Errors are returned in BackendResponse")]
	public string			lastError		{ get; private set; }
	private BackendError ResultIsError(Dictionary<string, object> result, Dictionary<string, object> context = null) {
		BackendError error = null;
		// A missing or false "result" counts as an error.
		bool isOk = SecureDictionaryAccesor.GetValue<bool>(result, "result", false); 
		if(!isOk) {
			error = new BackendError();
			object errorSource = result["message"];
			// A string message means the whole result is passed to the error; a dictionary is used
			// as the error itself; anything else becomes a "Malformed backend error" message.
			if(errorSource is string) {
				error.Set(result, context);
			} else if(errorSource is Dictionary<string, object>) {
				error.Set((Dictionary<string, object>)errorSource, context );			
			} else {
				error.Set ( 
					new Dictionary<string, object> { 
						{ "message", string.Format("Malformed backend error:  {0}", result == null ? "null": result.ToString()) } 
					},
					context );				
			}
			// Also keeps a formatted "type(code): message" copy for the older lastError property.
			lastError = string.Format("{0}({1}): {2}", error.type, error.code, error.message);
		}
		return error;
	}
	
	/// <summary>
	/// Public entry point for requests; done receives a BackendResponse for both successful and
	/// failed calls.
	/// </summary>
	public void InvokeBackend(Dictionary<string,string> arguments, Action<BackendResponse> done) { 
		CallBackend(arguments, result => {
			done(result);
		});
	}

	public bool IsSolitary() {
		// Without a Registar, this and IsRegisterBy return false.
		return Registar != null && Registar.IsSolitary();
	}
	public bool IsRegisterBy( RegisterType register ) {
		return Registar != null && Registar.IsRegisterBy( register );
	}
	public bool IsAnonymous() {
		return ! IsRegistrant ();
	}
	public bool IsRegistrant() {
		bool result = false;
		// A solitary registrar is never a registrant; otherwise the loop stops at the first
		// RegisterType that IsRegisterBy accepts.
		if(!IsSolitary()) {
			var registerTypes = Enum.GetValues( typeof(RegisterType) ).GetEnumerator();
			while(registerTypes.MoveNext() && ! result) {
				RegisterType rt = (RegisterType)registerTypes.Current;
				result = IsRegisterBy ( rt );
			}
		}
		return result;		
	}
	public bool IsTotal() {
		// True only if every RegisterType is registered, so with no Registar this is false unless
		// RegisterType has no values.
		bool result = true;
		var registerTypes = Enum.GetValues( typeof(RegisterType) ).GetEnumerator();
		while(registerTypes.MoveNext() && result) {
			RegisterType rt = (RegisterType)registerTypes.Current;
			result = IsRegisterBy ( rt );
		}
		return result;
	}
}

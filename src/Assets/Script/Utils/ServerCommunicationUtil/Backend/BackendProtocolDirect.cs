using System;
using System.Collections.Generic;
using CyteTec.Numbers;
using CyteTec.Time;
using DateTime = System.DateTime;

/// <summary>
/// A <see cref="IBackendProtocol">backend protocol</see> which uses an ip and a port to connect to a server.
/// </summary>
/// <seealso cref="IBackendProtocol" />
public class BackendProtocolDirect : IBackendProtocol {
	
	/// <summary>
	/// The dictionary validator.
	/// </summary>
	private static readonly DictionaryValidator VALIDATOR = new DictionaryValidator(
		new Dictionary<object, Type>() 
		{
			{BackendProtocolParameter.host.ToString(), typeof( string )},
			{BackendProtocolParameter.port.ToString(), typeof( int )},
		}
	);
	
	/// <summary>
	/// The host.
	/// </summary>
	private string host;
	
	/// <summary>
	/// The port.
	/// </summary>
	private int port;
	
	/// <summary>
	/// The secret algorithm.
	/// </summary>
	private SecretAlgorithm secretAlgorithm = new SecretAlgorithm();
	
	/// <summary>
	/// The random.
	/// </summary>
	private LongRandom random = new LongRandom();
	
	/// <summary>
	/// The base URL.
	/// </summary>
	private string baseUrl;

	/// <summary>
	/// Gets the time stamp diference.
	/// </summary>
	/// <value>The time stamp diference.</value>
	public long timestampDiff { get; protected set; }

	protected BackendProtocolDirect() : base()
	{

	}


	/// <summary>
	/// Gets the protocol type.
	/// </summary>
	/// <returns>The protocol type.</returns>
	public virtual BackendProtocolType GetProtocolType()
	{
		return BackendProtocolType.Direct;
	}

	/// <summary>
	/// Init the specified parameters.
	/// </summary>
	/// <param name="parameters">Parameters.</param>
	public virtual void Init(IDictionary<string, object> parameters)
	{
		VALIDATOR.Validate((System.Collections.IDictionary)parameters, true);
		var host = (string) parameters[BackendProtocolParameter.host.ToString()];
		var port = (int) parameters[BackendProtocolParameter.port.ToString()];
		
		SetConnectionData(host,port);
	}	
	
	/// <summary>
	/// Gets the parameters hello.
	/// </summary>
	/// <returns>The parameters hello.</returns>
	public virtual Dictionary<string, string> GetParametersHello ()
	{
		// Hello and ping build identical payloads. Sign leaves both unchanged because of their
		// action.
		var result = new Dictionary<string, string>();
		result.Add("action","GetTimestampDiff");
		result.Add("timestamp",TimeUtil.DateTimeToUnixTimestamp(DateTime.UtcNow).ToString());
		return result;
	}

	/// <summary>
	/// Gets the parameters ping.
	/// </summary>
	/// <returns>The parameters ping.</returns>
	public Dictionary<string, string> GetParametersPing ()
	{
		var result = new Dictionary<string, string>();
		result.Add("action","GetTimestampDiff");
		result.Add("timestamp",TimeUtil.DateTimeToUnixTimestamp(DateTime.UtcNow).ToString());
		return result;
	}

	/// <summary>
	/// Helloes the responded.
	/// </summary>
	/// <returns><c>true</c>, if responded was helloed, <c>false</c> otherwise.</returns>
	/// <param name="response">Response.</param>
	public virtual bool HelloResponded(BackendResponse response)
	{
		// Host and port in the reply override the current ones. Any parse or cast failure marks
		// the hello as failed. If the failure comes after the diff was parsed, timestampDiff keeps
		// the new value.
		bool result = response.Result;
		if (result)
		{
			try
			{
				this.timestampDiff = long.Parse(response.Response["timestampDiff"].ToString());
				if (response.Response.ContainsKey("host"))
				{
					this.host = (string) response.Response["host"];
				}
				if (response.Response.ContainsKey("port"))
				{
					// Port must arrive as a boxed int. Any other numeric type throws, and the
					// hello then counts as failed.
					this.port = (int) response.Response["port"];
				}
				SetConnectionData(this.host, this.port);
			}
			catch (Exception e)
			{
				result = false;
				Logging.LogError(e.ToString(),e);
			}
		}
		return result;
	}	
	
	/// <summary>
	/// Pingeds the responded.
	/// </summary>
	/// <returns><c>true</c>, if responded was pinged, <c>false</c> otherwise.</returns>
	/// <param name="response">Response.</param>
	public virtual bool PingResponded( BackendResponse response )
	{
		return response.Result;
	}	
	
	/// <summary>
	/// Only requests other than GetTimestampDiff are signed. Hello and ping go out with just their
	/// own timestamp. Returns the base URL, which stays null until SetConnectionData has run.
	/// </summary>
	public string Sign(Dictionary<string,string> parametersInOut)
	{
		string action = SecureDictionaryAccesor.GetValue<string>(parametersInOut,"action",string.Empty);
		if (action != "GetTimestampDiff")
		{
			// Local time is shifted by the diff learned from the hello. For example, local 1000
			// with diff 5 sends 1005.
			long time = TimeUtil.DateTimeToUnixTimestamp(DateTime.UtcNow) + timestampDiff;
			// The key is sent as a non-negative number and is also fed into the secret along with
			// the time.
			long random = Math.Abs(this.random.NextLong());
			string value = secretAlgorithm.evaluate(time,random);
			parametersInOut["timestamp"] = time.ToString();
			parametersInOut["key"] = random.ToString();
			parametersInOut["value"] = value;
			parametersInOut["timestampDiff"] = timestampDiff.ToString();
		}
		return baseUrl;
	}

	public long GetTimestampDiff() 
	{
		return timestampDiff;
	}

	protected void SetConnectionData(string host, int port)
	{
		this.host = host;
		this.port = port;
		baseUrl = string.Format("{0}:{1}",host, port);
	}
}

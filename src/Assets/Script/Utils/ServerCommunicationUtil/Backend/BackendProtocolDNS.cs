using System;
using System.Collections.Generic;
using System.Net;
using CyteTec.Concurrent;
using CyteTec.Numbers;

/// <summary>
/// A <see cref="IBackendProtocol">backend protocol</see> which uses a domain name to connect to a server.
/// </summary>
public class BackendProtocolDNS : BackendProtocolDirect {
	public const string PROTOCOL = "http://";
	public const int PORT = 9999;	

	private string domain;
	private IPAddress[] hosts;
	private int hostsIndex;
	private bool resolved;
	
	/// <summary>
	/// The dictionary validator.
	/// </summary>
	private static readonly DictionaryValidator VALIDATOR = new DictionaryValidator(
		new Dictionary<object, Type>() 
		{
			{BackendProtocolParameter.domain.ToString(), typeof( string )},
		}
	);
	
	/// <summary>
	/// The secret algorithm.
	/// </summary>
	private SecretAlgorithm secretAlgorithm;
	
	/// <summary>
	/// The random.
	/// </summary>
	private LongRandom random;

	protected BackendProtocolDNS() : base() 
	{
		hosts = new IPAddress[]{};
	}

	/// <summary>
	/// Gets the protocol type.
	/// </summary>
	/// <returns>The protocol type.</returns>
	public override BackendProtocolType GetProtocolType()
	{
		return BackendProtocolType.DNS;
	}

	/// <summary>
	/// Init the specified parameters.
	/// </summary>
	/// <param name="parameters">Parameters.</param>
	public override void Init(IDictionary<string, object> parameters)
	{
		VALIDATOR.Validate((System.Collections.IDictionary)parameters, true);
		this.domain = (string) parameters[BackendProtocolParameter.domain.ToString()];
	}	

	/// <summary>
	/// Gets the parameters hello.
	/// </summary>
	/// <returns>The parameters hello.</returns>
	public override Dictionary<string, string> GetParametersHello ()
	{
		// The host is advanced before every hello, so each retry targets the next address.
		NextHost();
		return base.GetParametersHello();
	}	
	
	
	/// <summary>
	/// Helloes the responded.
	/// </summary>
	/// <returns><c>true</c>, if responded was helloed, <c>false</c> otherwise.</returns>
	/// <param name="response">Response.</param>
	public override bool HelloResponded(BackendResponse response)
	{
		// Unlike the base class, any host or port in the reply is ignored, which keeps the rotated
		// address.
		bool result = response.Result;
		if (result)
		{
			try
			{
				this.timestampDiff = long.Parse(response.Response["timestampDiff"].ToString());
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
	/// The lookup is asynchronous and sets resolved only in its callback, so the calls made before
	/// it completes use the domain name. A failed lookup leaves an empty list, so only the domain
	/// is used.
	/// </summary>
	private void ResolveDomain() 
	{
		hostsIndex = 0;
		NetUtil.Instance.NSLookUpAsync(domain, (CoroutineResult<IPAddress[]> result) => {
			hosts = result.Result ?? new IPAddress[]{};
			resolved = true;
		});
	}

	/// <summary>
	/// Each call moves to the next resolved address. Before resolution finishes, or after the last
	/// address, it uses the domain name and resets the index. With two addresses the cycle is
	/// addr0, addr1, domain, addr0.
	/// </summary>
	private void NextHost( )
	{
		if ( !resolved )
		{
			ResolveDomain();
		}
		
		if ( resolved && hostsIndex < hosts.Length )
		{
			// The same PORT is used for every resolved address.
			SetConnectionData(PROTOCOL + hosts[hostsIndex].ToString(), PORT );
			hostsIndex++;
		} else {
			SetConnectionData(PROTOCOL + domain, PORT );
			hostsIndex = 0;
		}
	}
}

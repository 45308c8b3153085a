/*
 * Base for Google Analytics hit requests. It stores parameter values keyed by
 * GoogleAnalyticsParameters, checks them in Init against the subclass's mandatory list, and
 * exposes them through Keys and the indexer for GoogleAnalytics to turn into query parameters.
 * Response starts as Ok and is replaced after sending.
 */
using System;
using System.Collections.Generic;

public abstract class GoogleAnalyticsRequest
{
	private IDictionary<GoogleAnalyticsParameters, string> parameters;
	public GoogleAnalyticsResponse Response;
	
	protected GoogleAnalyticsRequest()
	{
		parameters = new Dictionary<GoogleAnalyticsParameters, string>();
		Response = new GoogleAnalyticsResponse(GoogleAnalyticsResponseStatus.Ok);
	}
	
	protected abstract ICollection<GoogleAnalyticsParameters> GetMandatoryParameters();
	
 	/// <summary>
 	/// All missing mandatory keys are gathered before throwing, and a throw leaves the earlier
 	/// values untouched. On success the values are copied, extra keys included, so later changes to
 	/// the caller's dictionary have no effect.
 	/// </summary>
 	public void Init(IDictionary<GoogleAnalyticsParameters, string> parameters)
	{
		ICollection<GoogleAnalyticsParameters> missingParameters = new List<GoogleAnalyticsParameters>();
		foreach (GoogleAnalyticsParameters mandatoryParameter in GetMandatoryParameters())
		{
			if (!parameters.ContainsKey(mandatoryParameter)) 
			{
				missingParameters.Add(mandatoryParameter);
			}
		}
		
		if (missingParameters.Count > 0)
		{
			throw new ArgumentException(
				string.Format("Parameters mandatory not found: {0}", MiniJSON.JsonEncode(missingParameters)));
		}
		
		this.parameters.Clear();
		foreach (GoogleAnalyticsParameters key in parameters.Keys)
		{
			this.parameters[key] = parameters[key];	
		}
	}
	
	public IEnumerator<GoogleAnalyticsParameters> Keys
	{
		get { return parameters.Keys.GetEnumerator(); }
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for a key that Init did not supply.
	/// </summary>
	public string this[GoogleAnalyticsParameters key]
	{
		get { return parameters[key]; }
	}
	
	public override string ToString ()
	{
		return string.Format ("[GoogleAnalyticsRequest: parameters={0}, response={1}]", MiniJSON.JsonEncode(parameters), Response.ToString());
	}
}

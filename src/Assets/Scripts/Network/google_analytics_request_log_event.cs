/*
 * Marks which parameters an event hit request must have: GetMandatoryParameters returns the app,
 * property and client identifiers, the app version, and the event's category and action.
 */
using System.Collections.Generic;

/// <summary>
/// Record an event hit
/// </summary>
public class GoogelAnalyticsRequestLogEvent : GoogleAnalyticsRequest
{
	/// <summary>
	/// One static list serves every request of this type; ScreenRes and Screen are not among them.
	/// </summary>
	private static ICollection<GoogleAnalyticsParameters> MANDATAORY_PARAMETERS = 
		new List<GoogleAnalyticsParameters>(new [] { 	GoogleAnalyticsParameters.AppName, 
														GoogleAnalyticsParameters.BundleID,
														GoogleAnalyticsParameters.PropertyId, 
														GoogleAnalyticsParameters.ClientID, 
														GoogleAnalyticsParameters.AppVersion,
														GoogleAnalyticsParameters.EventCategory,
														GoogleAnalyticsParameters.EventAction});
	
	protected override ICollection<GoogleAnalyticsParameters> GetMandatoryParameters()
	{
		return MANDATAORY_PARAMETERS;
	}
}

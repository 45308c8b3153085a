/*
 * Screen-view request whose Init requires six parameters: app name, bundle ID, property ID, client
 * ID, app version and screen.
 */
using System.Collections.Generic;

/// <summary>
/// Record a screeview hit
/// </summary>
public class GoogleAnalyticsRequestLogScreen : GoogleAnalyticsRequest
{
	private static ICollection<GoogleAnalyticsParameters> MANDATAORY_PARAMETERS = 
		new List<GoogleAnalyticsParameters>(new [] { 	GoogleAnalyticsParameters.AppName, 
														GoogleAnalyticsParameters.BundleID,
														GoogleAnalyticsParameters.PropertyId, 
														GoogleAnalyticsParameters.ClientID, 
														GoogleAnalyticsParameters.AppVersion,
														GoogleAnalyticsParameters.Screen});
	
	/// <summary>
	/// Returns the shared static list itself, so changing it changes the rules for every instance.
	/// </summary>
	protected override ICollection<GoogleAnalyticsParameters> GetMandatoryParameters()
	{
		return MANDATAORY_PARAMETERS;
	}
}

/*
 * Sends screen-view and event hits to Google Analytics' Measurement Protocol by building a GET URL
 * and handing a WWW to Web.YieldWWW. Each method puts the hit type, then the request's parameters
 * renamed through REQUEST_TO_URL, then the fixed URL_CONSTS into one dictionary. URLBuilder turns
 * that dictionary into the escaped URL. In the callback given to YieldWWW, ProcessResponse turns
 * the outcome into a GoogleAnalyticsResponse that is stored on the request before onDone runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//
// Basic Sample of Measumemnt protocol for Google Analytics
// https://developers.google.com/analytics/devguides/collection/protocol/v1/
// 
// This code is not (intended to be) exception save and does not 
// replace a decent Google Analytics library. It's only meant as a 
// code example how to use the measurement protocol API for GA.
public class GoogleAnalytics 
{
	private const string URL_BASE = "http://www.google-analytics.com/collect";
	/// <summary>
	/// Every parameter a request holds needs an entry here, or the lookup in LogScreen and LogEvent
	/// throws KeyNotFoundException.
	/// </summary>
	private static readonly IDictionary<GoogleAnalyticsParameters, string> REQUEST_TO_URL = new Dictionary<GoogleAnalyticsParameters, string>
	{
		{ GoogleAnalyticsParameters.ScreenRes, 		"sr" },
		{ GoogleAnalyticsParameters.AppName, 		"an" },
		{ GoogleAnalyticsParameters.PropertyId, 	"tid" },
		{ GoogleAnalyticsParameters.BundleID, 		"aid" },
		{ GoogleAnalyticsParameters.ClientID, 		"cid" },
		{ GoogleAnalyticsParameters.AppVersion, 	"av" },
		{ GoogleAnalyticsParameters.Screen, 		"cd" },
		{ GoogleAnalyticsParameters.EventCategory,	"ec" },
		{ GoogleAnalyticsParameters.EventAction,	"ea" },
	};
	
	/// <summary>
	/// Appended to every hit. These keys must differ from "t" and from the REQUEST_TO_URL values,
	/// because IDictionary.Add throws on a duplicate key.
	/// </summary>
	private static readonly IDictionary<string, string> URL_CONSTS = new Dictionary<string, string>
	{
		{ "v",		"1" },
		{ "ul",		"en-us" },
		{ "a",		"448166238" },
		{ "_u", 	".sB" },
		{ "_v", 	"ma1b3" },
		{ "qt",		"2500" },
		{ "z",		"185" },
	};
		
	public static IEnumerator LogScreen(GoogleAnalyticsRequestLogScreen request, System.Action<GoogleAnalyticsRequestLogScreen> onDone = null)
	{
		Logging.LogVerbose("GoogleAnalytics.LogEvent({0})", request.ToString());

		// Prepare Google Analytics Parameters
		IDictionary analyticsParameters = new Dictionary<object, object> {{ "t", "appview" }};
		
		// Keys returns a new enumerator each call, which the using block disposes.
		using (IEnumerator<GoogleAnalyticsParameters> keyIter = request.Keys)
		{
			while (keyIter.MoveNext())
			{
				analyticsParameters.Add(REQUEST_TO_URL[keyIter.Current], request[keyIter.Current]);
			}
		}

		foreach (string key in URL_CONSTS.Keys)
		{
			analyticsParameters.Add(key, URL_CONSTS[key]);
		}

		// Build url with the parameters
		URLBuilder urlBuilder = new URLBuilder();
		string url = urlBuilder.BuildURL(URL_BASE, analyticsParameters, WWW.EscapeURL);

		// Create a GA request
		Web web = new Web();
		
		// When onDone is null, the response is neither processed nor stored on the request.
		return web.YieldWWW(new WWW(url), (okWeb, www) => {
			if (onDone != null)
			{
				request.Response = ProcessResponse(okWeb, www);
				onDone(request);
			}
		});
	}
	
	public static IEnumerator LogEvent(
		GoogelAnalyticsRequestLogEvent request, System.Action<GoogelAnalyticsRequestLogEvent> onDone = null)
	{
		Logging.LogVerbose("GoogleAnalytics.LogEvent({0})", request.ToString());

		// Prepare Google Analytics Parameters
		IDictionary analyticsParameters = new Dictionary<object, object> {{ "t", "event" }};
		
		using (IEnumerator<GoogleAnalyticsParameters> keyIter = request.Keys)
		{
			while (keyIter.MoveNext())
			{
				analyticsParameters.Add(REQUEST_TO_URL[keyIter.Current], request[keyIter.Current]);
			}
		}

		foreach (string key in URL_CONSTS.Keys)
		{
			analyticsParameters.Add(key, URL_CONSTS[key]);
		}

		// Build url with the parameters
		URLBuilder urlBuilder = new URLBuilder();
		string url = urlBuilder.BuildURL(URL_BASE, analyticsParameters, WWW.EscapeURL);

		// Create a GA request
		Web web = new Web();
		
		return web.YieldWWW(new WWW(url), (okWeb, www) => {
			if (onDone != null)
			{
				request.Response = ProcessResponse(okWeb, www);
				onDone(request);
			}
		});
	}
	
	private static GoogleAnalyticsResponse ProcessResponse(bool ok, WWW www)
	{
		GoogleAnalyticsResponseStatus status = GoogleAnalyticsResponseStatus.Ok;
		string message = null;
		if (ok)
		{
			string httpStatus = SecureDictionaryAccesor.Get(www.responseHeaders, "STATUS", default(string));
			// Only the exact status line "HTTP/1.1 200 OK" counts as success. For example,
			// "HTTP/1.1 404 Not Found" yields Error with that text as the message.
			if (string.IsNullOrEmpty(httpStatus) || "HTTP/1.1 200 OK" != httpStatus)
			{
				message = httpStatus;
				status = GoogleAnalyticsResponseStatus.Error;
			}
		}
		else
		{
			// A failed WWW gives NoConnection with no message.
			status = GoogleAnalyticsResponseStatus.NoConnection;
		}
		
		return new GoogleAnalyticsResponse(status, message);
	}
}

/*
 * Holds the status and optional message of a sent hit. Message depends on status: Error returns
 * the stored text, other non-Ok statuses a fixed text from STATUS_TO_MESSAGE, and Ok returns null.
 * Setting Message forces Error, while setting Status to anything but Error clears the text.
 */
using System.Collections.Generic;

public class GoogleAnalyticsResponse
{
	public GoogleAnalyticsResponseStatus status = GoogleAnalyticsResponseStatus.Ok;
	
	private static Dictionary<GoogleAnalyticsResponseStatus, string> STATUS_TO_MESSAGE =
		new Dictionary<GoogleAnalyticsResponseStatus, string>
		{ { GoogleAnalyticsResponseStatus.Ok, "Ok" }, 
		  { GoogleAnalyticsResponseStatus.NoConnection, "No connection" } };
	
	private string message;
	
	/// <summary>
	/// Message is set first and Status last, so the status argument wins. For example, (Ok, "x")
	/// ends as Ok with no message, and (Error, "x") keeps "x".
	/// </summary>
	public GoogleAnalyticsResponse(GoogleAnalyticsResponseStatus status = GoogleAnalyticsResponseStatus.Ok,
		string message = null)
	{
		Message = message;
		Status = status;
	}
	
	public GoogleAnalyticsResponseStatus Status 
	{
		get { return status; }
		set
		{
			status = value;
			if (status != GoogleAnalyticsResponseStatus.Error)
			{
				message = null;
			}
		}
	}
	
	public string Message
	{
		get
		{
			string result = null;
			if (status == GoogleAnalyticsResponseStatus.Error)
			{
				result = message;
			}
			else if (Status != GoogleAnalyticsResponseStatus.Ok)
			{
				result = STATUS_TO_MESSAGE[Status];
			}
			
			return result == null ? null : result;
		}
		set
		{
			status = GoogleAnalyticsResponseStatus.Error;
			this.message = value;
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[GoogleAnalyticsResponse: Status={0}, Message={1}]", Status, Message);
	}
}

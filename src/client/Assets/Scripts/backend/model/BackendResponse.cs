/*
 * Wraps a decoded backend reply: the "result" flag, the "message" dictionary and an optional
 * error. A null reply counts as a failure, and Response is never null, so callers can read keys
 * without checking.
 */
using System;

using System.Collections.Generic;


public class BackendResponse
{

    public BackendResponse(Dictionary<string, System.Object> response, BackendError error = null)
    {
        if (null == response)
        {
            this.Result = false;
            this.Response = null;
        }
        else
        {
            // The stored value must be a Boolean, or the cast throws InvalidCastException. The
            // same holds for "message", which must be a Dictionary<string, object>.
            this.Result = response.ContainsKey("result")? (Boolean)response["result"] : false;
            this.Response = response.ContainsKey("message")? (Dictionary<string,System.Object>)response["message"] : null;
        }

        // Covers both a null reply and a reply without "message".
        if (null == this.Response) {
            this.Response = new Dictionary<string, object>();
        }

        this.Error = error;
    }

    public Boolean Result {get; private set;}
    public Dictionary<string, System.Object> Response {get; private set;}
    public BackendError Error {get; private set;} 
}

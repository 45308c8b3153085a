/*
 * Holds the details of a failed backend call. Set marks the error as present and fills code, type
 * and message from a response dictionary, taking any missing entry from the UNKNOWN record of
 * BackendErrorsEnum.
 */
using System;
using System.Collections.Generic;

public class BackendError {
	private const string KEY_CODE		= "code";
	private const string KEY_TYPE		= "type";
	private const string KEY_MESSAGE	= "message";

	/// <summary>
	/// context must exist before any Set call, because Set adds into it rather than replacing it.
	/// </summary>
	public BackendError() {
		context = new DictionaryObject<string>();
		Reset();
	}
	
	public bool isSet { get; private set; }
	public int code { get; private set; }
	public string type { get; private set; }
	public string message { get; private set; }
	public DictionaryObject<string> context { get; private set; }
	
	
	/// <summary>
	/// Clears only the flag; code, type, message and context keep their last values.
	/// </summary>
	public void Reset() { isSet = false; }
	
	public void Set(Dictionary<string, object> values, Dictionary<string,object> context = null) { 
		isSet = true;
		
		int _code = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).code;
		if(values.ContainsKey(KEY_CODE)) {
			int parsedCode = 0;
			// A value whose text is not an integer, such as "abc" or "12.5", keeps the UNKNOWN
			// code.
			if(Int32.TryParse(values[KEY_CODE].ToString(), out parsedCode)) {
				_code = parsedCode;
			}
		}
		code = _code;
		
		string _type = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).type;
		if(values.ContainsKey(KEY_TYPE)) { 
			_type = values[KEY_TYPE].ToString();
		}
		type = _type;
		
		string _message = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN).message;
		if(values.ContainsKey(KEY_MESSAGE)) { 
			_message = values[KEY_MESSAGE].ToString();
		}
		message = _message;
		
		// New entries are added to those already held; earlier entries are not removed.
		if(context != null) {
			foreach(var p in context) {
				this.context.Add(p.Key, p.Value);
			}
		}
	}
	
	public override string ToString() {
		return String.Format ("[BackendError: isSet={0}, code={1}, type={2}, message={3}, context={4}]", isSet, code, type, message, context);
	}
}

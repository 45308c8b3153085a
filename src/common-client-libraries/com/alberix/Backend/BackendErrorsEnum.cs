/*
 * Builds, once per type load, a lookup from each BackendErrorsTypes value to a fixed record of
 * code, type text and message, which GetErrorEnum returns.
 */
using System.Collections.Generic;
using System;

public class BackendErrorsEnum {
	private static string[] TYPES	= new string[] {
		"BackendErrorUnknown",
		"BackendErrorConnectivity",
		"BackendEmptyResponse",
		"BackendUnityError",
		"BackendUnknownElement"
	};

	private static string[] MESSAGES	= new string[] {
		"Unknown errr",
		"No connection",
		"Empty response from backend",
		"Unity programming error",
		"Element not found"
	};

	private static readonly Dictionary<BackendErrorsTypes, BackendErrorsEnum> BACKEND_ERRORS;
	static BackendErrorsEnum() {
		BACKEND_ERRORS = new Dictionary<BackendErrorsTypes, BackendErrorsEnum>();
		int i = 0;
		// Pairs the i-th value in Enum.GetValues order, which is sorted by underlying value, with
		// the i-th entries of TYPES and MESSAGES. All three must stay aligned, and code is the
		// enum's integer value.
		foreach(BackendErrorsTypes errorType in Enum.GetValues(typeof(BackendErrorsTypes))) {
			BACKEND_ERRORS.Add(errorType, new BackendErrorsEnum((int)errorType, TYPES[i], MESSAGES[i]));
			++i;
		}
	}

	private BackendErrorsEnum(int code, string type, string message) {
		this.code		= code;
		this.type		= type;
		this.message	= message;
	}

	public int code { get; private set; }
	public string type { get; private set; }
	public string message { get; private set; }

	/// <summary>
	/// The indexer throws KeyNotFoundException for a value that is not a defined member, such as an
	/// out-of-range cast.
	/// </summary>
	public static BackendErrorsEnum GetErrorEnum(BackendErrorsTypes errorType) { return BACKEND_ERRORS[errorType]; }
}

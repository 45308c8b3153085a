/*
 * Describes the fields of a version 2.1 backend init record as four lists that line up by
 * position: keys, expected types, defaults and mandatory flags. Each getter returns its list
 * unchanged.
 */
using System;
using System.Collections.Generic;

public class BackendInitDataSet_2_1 : BackendInitDataSet {
	
	/// <summary>
	/// Reading the lists by position: url is a mandatory string with an empty default, and port is
	/// a mandatory int defaulting to -1. Version (default 2.1) and protocolType (default HTTP) are
	/// optional.
	/// </summary>
	private static readonly IEnumerable<object> Keys = new List<object>(){
		BackendInitDataSetKey.url,
		BackendInitDataSetKey.port,
		BackendInitDataSetKey.version,
		BackendInitDataSetKey.protocolType
	};
	
	private static readonly IEnumerable<Type> Types = new List<Type>(){
		typeof(string),
		typeof(int),
		typeof(Version),
		typeof(BackendProtocolType)
	};
	
	private static readonly IEnumerable<object> Defaults = new List<object>(){
		string.Empty,
		-1,
		new Version(2,1),
		BackendProtocolType.HTTP
	};
	
	private static readonly IEnumerable<bool> Mandatories = new List<bool>(){
		true,
		true,
		false,
		false
	};
	
	public override IEnumerable<object> GetKeys() {
		return Keys;
	}
	
	public override IEnumerable<Type> GetTypes() {
		return Types;
	}
	
	public override IEnumerable<bool> GetMandatories() {
		return Mandatories;
	}
	
	public override IEnumerable<object> GetDefaults() {
		return Defaults;
	}
}

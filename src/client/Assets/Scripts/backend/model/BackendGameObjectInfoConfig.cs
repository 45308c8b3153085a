/*
 * Describes where a value lives in a BackendGameObjectInfo (which list and which index), or a
 * fallback value of one of three kinds. Each public constructor chains to the private one, so any
 * field it does not set keeps that constructor's default.
 */
using System;


using UnityEngine;

public class BackendGameObjectInfoConfig
{
	/// <summary>
	/// Defaults: Index -1 (no slot), properties list, null string, and the MinValue sentinels that
	/// BackendGameObjectInfo also uses for unparseable numbers.
	/// </summary>
	private   BackendGameObjectInfoConfig()
	{
		this.Index = -1;
		this.InfoType = BackendExtraDataKey.properties;
		this.DefaultProperty = null;
		this.DefaultInteger = Int64.MinValue;
		this.DefaultFloat = Double.MinValue; 
	}
	
	/// <summary>
	/// The only constructor that sets a real slot. The default-value constructors keep Index at -1.
	/// </summary>
	public BackendGameObjectInfoConfig(int index, BackendExtraDataKey infoType) : this()
	{
		this.Index =  index;
		this.InfoType = infoType;
	}
	
	public BackendGameObjectInfoConfig(string defaultValue) : this()
	{
		this.DefaultProperty = defaultValue;
	}
	
	public BackendGameObjectInfoConfig(double defaultValue) : this()
	{
		this.DefaultFloat = defaultValue;
	}
	
	public BackendGameObjectInfoConfig(long defaultValue) : this()
	{
		this.DefaultInteger = defaultValue;
	}
	
	public string DefaultProperty { get; set; }
	public long DefaultInteger { get; set; }
	public double DefaultFloat { get; set; }
	public int Index { get; private set; }
	public BackendExtraDataKey InfoType { get; private set; }
}

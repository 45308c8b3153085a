/*
 * Version 1.0 setup data: seven connection settings, each defined by the same position in four
 * static parallel lists, which the overrides return unchanged.
 */
using System;
using System.Collections.Generic;

public class SFSInitDataSet_1_0 : SFSInitDataSet
{
    /// <summary>
    /// Order matters: entry i here matches entry i in Types, Defaults and Mandatories, so adding a
    /// key means editing all four lists.
    /// </summary>
    private static readonly IEnumerable< object > Keys = new List< object >
    {
        SFSInitDataSetKey.url,
        SFSInitDataSetKey.port,
        SFSInitDataSetKey.zone,
        SFSInitDataSetKey.room,
        SFSInitDataSetKey.protocol,
        SFSInitDataSetKey.extensionName,
        SFSInitDataSetKey.extensionClassName
    };

    private static readonly IEnumerable< Type > Types = new List< Type >
    {
        typeof( string ),
        typeof( int ),
        typeof( string ),
        typeof( string ),
        typeof( SFSProtocol ),
        typeof( string ),
        typeof( string )
    };

    private static readonly IEnumerable< object > Defaults = new List< object >
    {
        string.Empty, 
        -1, 
        string.Empty,
        string.Empty,
        SFSProtocol.direct,
        string.Empty,
        string.Empty,
    };

    /// <summary>
    /// Url, port, zone and room are mandatory; protocol and the extension names may fall back to
    /// their defaults.
    /// </summary>
    private static readonly IEnumerable< bool > Mandatories = new List< bool >
    {
        true,
        true,
        true,
		true,
		false,
		false,
		false,
    };

    /// <summary>
    /// Each getter returns the shared static list itself, so every instance sees the same objects.
    /// </summary>
    public override IEnumerable< object > GetKeys()
    {
        return Keys;
    }

    public override IEnumerable< Type > GetTypes()
    {
        return Types;
    }

    public override IEnumerable< bool > GetMandatories()
    {
        return Mandatories;
    }

    public override IEnumerable< object > GetDefaults()
    {
        return Defaults;
    }
}

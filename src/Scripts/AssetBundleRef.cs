/*
 * Records one asset bundle's identifier, URL, version, load state and loaded AssetBundle handle.
 * It does no loading itself: callers move State through the enum values and assign BundleRef, and
 * every property reads or writes its field with no validation.
 */
using System;
using UnityEngine;

public class AssetBundleRef
{
    /// <summary>
    /// Load lifecycle values; nothing in this class enforces the order of transitions between them.
    /// </summary>
    public enum assetBundleState_t
    {
        UNLOADED,
        LOADING,
        LOADED,
        ERROR
    };

    private string progId;
    private string url;
    private int version;
    private assetBundleState_t state;
    private AssetBundle bundleRef;

    public AssetBundleRef(string progIdIn, string strUrlIn, int intVersionIn)
    {
        progId = progIdIn;
        url = strUrlIn;
        version = intVersionIn;
        // A new reference starts UNLOADED with no bundle attached, until a caller sets both.
        state = assetBundleState_t.UNLOADED;
        bundleRef = null;
    }

    public string ProgId
    {
        get
        {
            return progId;
        }

        set
        {
            progId = value;
        }
    }

    public string Url
    {
        get
        {
            return url;
        }

        set
        {
            url = value;
        }
    }

    public int Version
    {
        get
        {
            return version;
        }

        set
        {
            version = value;
        }
    }

    public assetBundleState_t State
    {
        get
        {
            return state;
        }

        set
        {
            state = value;
        }
    }

    public AssetBundle BundleRef
    {
        get
        {
            return bundleRef;
        }

        set
        {
            bundleRef = value;
        }
    }
}

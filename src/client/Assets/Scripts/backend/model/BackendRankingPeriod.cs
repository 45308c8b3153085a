/*
 * Defines the ranking periods as single-bit flags and builds masks from them. The static
 * constructor makes one shared instance per enum value and computes MASK_ALL from all of them. The
 * helpers combine, subtract and test bits against those instance masks.
 */
using System;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This is an enumeration of all available rankings
/// Each mask is a 2^n value to bitwiseOr masks
/// </summary>
public enum BackendRankingPeriodType
{
	/// <summary>
	/// Each value is a distinct bit, so MASK_ALL is 127 (bits 0 to 6) and masks can be combined
	/// with |.
	/// </summary>
	TODAY = 1<<0, WEEK = 1<<1, MONTH = 1<<2, 
	YEAR = 1<<3, SEASON = 1<<4, ALL = 1<<5, global = 1<<6
}

public class BackendRankingPeriod
{
    private static readonly Dictionary<BackendRankingPeriodType, BackendRankingPeriod> Types;

	private BackendRankingPeriod(BackendRankingPeriodType type)
	{
		this.Type = type;
	}

    /// <summary>
    /// When this object is loaded <b>Types</b> are inicialized
    /// </summary>    
    static BackendRankingPeriod()
	{
		// Types must be filled before BuildMask runs, because BuildMask looks each period up in
		// it.
		Types = new Dictionary<BackendRankingPeriodType, BackendRankingPeriod>();
		
        // Enum.GetValues returns a typed array, so it can be cast to IEnumerable of the enum.
        IEnumerable<BackendRankingPeriodType> types = (IEnumerable<BackendRankingPeriodType>) Enum.GetValues(typeof(BackendRankingPeriodType));
		foreach(BackendRankingPeriodType type in types)
		{
			Types[type] = new BackendRankingPeriod(type);
		}
		
		MASK_ALL = BuildMask(types);
	}
	
	public static readonly int MASK_ALL;
	
	/// <summary>
	/// XOR toggles bits: GetMaskAllBut(WEEK) is 127 ^ 2 = 125. Passing the same type twice toggles
	/// its bit back on.
	/// </summary>
	public static int GetMaskAllBut(params BackendRankingPeriodType[] butTypes)
	{
		int mask = MASK_ALL;
		foreach(BackendRankingPeriodType but in butTypes)
		{	
		    mask ^= Types[but].Mask;
		}
		return mask;
	}

	/// <summary>
	/// True if the period's bit is set. For example, mask 125 with WEEK gives 125 &amp; 2 = 0, so
	/// false.
	/// </summary>
	public static bool IsRankeable(int mask, BackendRankingPeriod ranking)
	{
		return (0 != (mask & ranking.Mask));
	}
	
	public static int BuildMask(IEnumerable<BackendRankingPeriodType> rankings)
	{
		int mask = 0;
		foreach(BackendRankingPeriodType ranking in rankings)
		{
			mask = mask | Types[ranking].Mask;
		}
		
		return mask;
	}

    public BackendRankingPeriodType Type { get; private set;}

	public int Mask
	{
        get 
        {
			return (int)Type;
		}
	}
	
}

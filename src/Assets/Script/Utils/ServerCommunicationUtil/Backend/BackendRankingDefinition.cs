using System;
using System.Collections.Generic;

/// <summary>
/// Backend ranking definition.
/// Is the client side representation of a backend ranking definition,
/// which usually is defined in the backend.
/// Each instance of this class should describe a single Backendranking.
/// </summary>
public class BackendRankingDefinition
{
	/// <summary>
	/// Build a BackendRankingDefinition instance for a given game entity (key).
	/// </summary>
	/// <param name="gameEntityKey">The game entity key</param>
	/// <param name="period">The primary ranking period</param>
	/// <param name="periods">The secondary ranking periods, if any</param>
	/// <seealso cref="BackendRankingPeriodType"/>
	/// <seealso cref="BackendGameEntityKey"/>
    public BackendRankingDefinition(string gameEntityKey, 
									BackendRankingPeriodType period = BackendRankingPeriodType.global, 
									params BackendRankingPeriodType[] periods) : this(new string[]{gameEntityKey}, period, periods)
    { }

	/// <summary>
	/// Build a BackendRankingDefinition instance for a given list of game entities.
	/// </summary>
	/// <param name="gameEntityKeys">List of game entity keys</param>
	/// <param name="period">Primary ranking period</param>
	/// <param name="periods">Secondary ranking periods, if any</param>
	/// <seealso cref="BackendRankingPeriodType"/>
	/// <seealso cref="BackendGameEntityKey"/>
    public BackendRankingDefinition( string[] gameEntityKeys, 
								     BackendRankingPeriodType period = BackendRankingPeriodType.global, 
									 params BackendRankingPeriodType[] periods )
    {
    	if (null == gameEntityKeys) 
		{
			throw new ArgumentNullException( "gameEntityKeys" );
		}
		
		if ( 0 >= gameEntityKeys.Length ) 
		{
			throw new ArgumentOutOfRangeException( "gameEntityKeys", "must be greater than 0" );
		}
		
		int periodMask = BackendRankingPeriod.BuildMask(new List<BackendRankingPeriodType>(periods) {period});
        this.Data = new Dictionary<string,string>();
		this.Data["rankTo"] = string.Join(",",gameEntityKeys);
        this.Data["rankable"] = periodMask.ToString();
    }

	/// <summary>
	/// Gets the data to be transmited to the backend.
	/// This is an implementation detail, and calling code shouldn't need to access this object.
	/// </summary>
    public Dictionary<string,string> Data {get; private set;} 
}

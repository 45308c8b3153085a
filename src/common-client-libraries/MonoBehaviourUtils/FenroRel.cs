/*
 * Static helpers that find a country's flag image URL and turn a point total into a level. Both
 * read the game objects held by PerpetuousObjectBehaviour.Instance.GameInfo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FenroRel : MonoBehaviour
{
	private static string DEFAULT_COUNTRY = "XX";
	private const string DEFAULT_FLAG = "http://assets.example/assets/upload/XX_109x77.png";
	
	//Get's the flag progId
	public static string GetFlagProgId(string country) {
		// Upper-cases the code so "es" and "ES" map to the same key; country must not be null
		// here, and GetFlagUrl substitutes the default code before calling.
		return string.Format("flag{0}", country.ToUpper());
	}

	public static string GetFlagUrl(string country) {
		string c = !string.IsNullOrEmpty(country) ? country.ToUpper(): DEFAULT_COUNTRY;
	
		BackendGameObjectInfo flag = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[GetFlagProgId(c)];
		// If the country's flag object is missing, the default country's flag is tried; if neither
		// yields a non-empty "url", DEFAULT_FLAG is returned.
		if(flag == null) {
			flag = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[GetFlagProgId(DEFAULT_COUNTRY)];	
		}
		return flag != null && !string.IsNullOrEmpty(flag["url"] as string) ? flag["url"] as string : DEFAULT_FLAG;
	}
	
	public static float GetLevel(int points) {
		int cfgLevelsUpper                      = 1000;
		GameInfoBehaviour gameInfo              = PerpetuousObjectBehaviour.Instance.GameInfo;
		IList<int> levelIds                     = new List<int>(gameInfo.GameObjects.GetIdsByType ("level"));
		BackendGameObjectInfo cfgLevelsUpperObj = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[ AlbeRixConsts.PROGID_LVL_UP_POINTS ];
            	
		if ( cfgLevelsUpperObj != null ) {
			cfgLevelsUpper = System.Int32.Parse ( cfgLevelsUpperObj[ "config" ] as string );
		}

        // Fractional level: with the fallback of 1000 points per level, 2500 points gives 2.5. The
        // config string goes through Int32.Parse, which throws on a non-numeric value.
        return (float)points / (float) cfgLevelsUpper;
	}
	
	public static float GetProgress(int points) {
		// Fractional part of the level, so 2500 points (level 2.5) gives 0.5.
		return GetLevel(points) - (int)GetLevel(points);
	}
}

/*
 * Opens a URL: in the web player, through a JavaScript window.open call so it gets a new window;
 * otherwise through Unity's own OpenURL.
 */
using UnityEngine;
using System;

namespace CyteTec.Application
{
	public class Application
	{
		public static void OpenURL( string url, bool openOtherWindow = true) {
			if(UnityEngine.Application.isWebPlayer && openOtherWindow) {
				// Backslashes are escaped before quotes so that the backslashes added for quotes
				// aren't doubled again.
				string escapedUrl = url == null ? null : url.Replace("\\", "\\\\").Replace("'", "\\'");
				UnityEngine.Application.ExternalEval( string.Format("window.open('{0}')", escapedUrl) );
			} else {
				UnityEngine.Application.OpenURL(url);
			}
		}
	}
}

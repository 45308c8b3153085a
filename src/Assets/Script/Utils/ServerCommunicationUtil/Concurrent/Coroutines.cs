/*
 * When started with StartCoroutine, it waits the given number of seconds and then calls the action
 * once.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CyteTec.Concurrent {
	public class Coroutines {
		public static IEnumerator WaitAndRetry(float seconds, Action a) {
			yield return new WaitForSeconds(seconds);
			a();
		}
	}
}

using UnityEngine;

public class SingletoneDelegates {
	public delegate void OnSingletoneInstance<T>(T instance);
}

public static class SingletoneUnity {
	/// <summary>
	/// The current instance; else one found in the scene; else, given a name, a new GameObject holding one.
	/// </summary>
	public static T Instantiate<T>(T current, string goName) where T : Component {
		if (current != null) {
			return current;
		}
		T found = Object.FindObjectOfType(typeof(T)) as T;
		if (found == null && goName != null) {
			found = new GameObject(goName).AddComponent<T>();
		}
		return found;
	}
}

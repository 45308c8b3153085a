/*
 * A component with a single private Enable method whose body is empty.
 */
using UnityEngine;

using BWF;

using Beetle.Notifications;
using Beetle.Util.Localization;

public class SelteZoButtonCommunity : MonoBehaviour 
{
	private void Enable()
	{
	}
}

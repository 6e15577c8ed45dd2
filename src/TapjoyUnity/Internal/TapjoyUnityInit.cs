/*
 * Installs the Android API binding in Awake, before Start runs on any object in the same scene.
 */
using UnityEngine;

namespace TapjoyUnity.Internal
{
	/// <summary>
	/// Used to initialize Tapjoy SDK on Android devices.
	/// </summary>
	public sealed class TapjoyUnityInit : MonoBehaviour
	{
		private void Awake()
		{
			ApiBindingAndroid.Install();
		}
	}
}

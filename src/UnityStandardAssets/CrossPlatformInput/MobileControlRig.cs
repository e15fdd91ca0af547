using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityStandardAssets.CrossPlatformInput
{
	[ExecuteInEditMode]
	public class MobileControlRig : MonoBehaviour
	{
		// Disable the control rig's child objects.
		private void OnEnable()
		{
			CheckEnableControlRig();
		}


		private void Start()
		{
			// Add an event system to the scene if none is present.
			if (FindObjectOfType<EventSystem>() == null)
			{
				var esys = new GameObject("EventSystem");
				esys.AddComponent<EventSystem>();
				esys.AddComponent<StandaloneInputModule>();
			}
		}

		private void CheckEnableControlRig()
		{
			EnableControlRig(false);
		}

		private void EnableControlRig(bool enabled)
		{
			try
			{
				foreach (Transform tr in transform)
				{
					tr.gameObject.SetActive(enabled);
				}
			}
			catch (Exception)
			{
				// cant disable the object!
			}
		}
	}
}

/*
 * A component that forwards oncomplete and onupdate to its assigned delegates. On completion it
 * passes its GameObject, then destroys itself.
 */
using UnityEngine;
using System;

namespace JallaTor.Common
{
	public class itweenCompleteScript : MonoBehaviour
	{
		public VoidDelegate onTweenCompleted;
		public Action<float> onTweenUpdate;

		void oncomplete ()
		{
			if (onTweenCompleted != null)
				onTweenCompleted (gameObject);

			GameObject.Destroy (this);
		}

		void onupdate (float value)
		{
			if (onTweenUpdate != null)
				onTweenUpdate (value);
		}

		public delegate void VoidDelegate (GameObject go);

	}
}

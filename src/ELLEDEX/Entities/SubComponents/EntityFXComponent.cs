using System;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
	public class EntityFXComponent : MonoBehaviour
	{
		/// <summary>
		/// Raised when a player entity's effects call for a camera shake.
		/// </summary>
		public static Action s_onPlayerCameraShakeEvent;
	}
}

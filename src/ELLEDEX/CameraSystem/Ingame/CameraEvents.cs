using System;
using MM.Entities;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
	[Serializable]
	public class CameraFocusData
	{
		public float m_fCameraAnchorSmoothTime;
		public float m_fCameraFieldOfView;
		public float m_fZoomSmoothTime;
	}

	/// <summary>
	/// Moves the camera's focus to the transform; a null transform clears the focus.
	/// </summary>
	public class SetCameraFocusEvent : GeneralGameEvent
	{
		public Transform m_tTransformFocus;
		public CameraFocusData m_cameraFocusData = new CameraFocusData();
	}

	/// <summary>
	/// Base of the presentation events: the invoker holds the PresentationCameraHelper, the
	/// callbacks run when the loading screen has faded in and out.
	/// </summary>
	public abstract class CameraPresentationModeEvent : GeneralGameEvent
	{
		public Action m_onLoadingScreenFadedIn;
		public Action m_onLoadingScreenFadedOut;
		public GameObject m_goInvoker;

		protected CameraPresentationModeEvent(Action _onLoadingScreenFadedIn, Action _onLoadingScreenFadedOut, GameObject _goInvoker)
		{
			this.m_onLoadingScreenFadedIn = _onLoadingScreenFadedIn;
			this.m_onLoadingScreenFadedOut = _onLoadingScreenFadedOut;
			this.m_goInvoker = _goInvoker;
		}
	}

	public class EnterCameraPresentationModeEvent : CameraPresentationModeEvent
	{
		public EnterCameraPresentationModeEvent(Action _onLoadingScreenFadedIn, Action _onLoadingScreenFadedOut, GameObject _goInvoker)
			: base(_onLoadingScreenFadedIn, _onLoadingScreenFadedOut, _goInvoker) { }
	}

	public class StopCameraPresentationModeEvent : CameraPresentationModeEvent
	{
		public StopCameraPresentationModeEvent(Action _onLoadingScreenFadedIn, Action _onLoadingScreenFadedOut, GameObject _goInvoker)
			: base(_onLoadingScreenFadedIn, _onLoadingScreenFadedOut, _goInvoker) { }
	}

	/// <summary>
	/// Adds the entities on the given transforms to the camera's dynamic follow targets.
	/// </summary>
	public class AddCameraFollowTargetEvent : GeneralGameEvent
	{
		public Transform[] m_arEntityFollowTargets;
	}

	public class ClearCameraFollowTargetsEvent : GeneralGameEvent
	{
	}

	/// <summary>
	/// Fixes the camera FOV at m_fCameraFOV, for m_fDuration seconds when positive; with
	/// m_bClearCameraFOVChange set it resets the FOV instead.
	/// </summary>
	public class ChangeCameraFOVEvent : GeneralGameEvent
	{
		public bool m_bClearCameraFOVChange;
		public float m_fCameraFOV;
		public float m_fDuration;
		public float m_fOverrideZoomSmoothTime;
	}

	/// <summary>
	/// Keeps the camera from snapping to the players after their next teleport.
	/// </summary>
	public class BlockCameraTeleportEvent : GeneralGameEvent
	{
	}

	public class PlayerLifetimeStatsEvent : GeneralGameEvent
	{
		public bool m_bLifetimeStatsActive;
	}
}

/*
 * Drives a free-flying debug camera that takes over from the CameraController while active. Enable
 * records the start poses and field of view and switches the two controllers, and Disable restores
 * them and switches back. Each Update reads the keyboard and mouse and runs in one of two modes.
 * In free mode the arrow keys move the rig and a middle-mouse drag turns the camera. In look-at
 * mode the arrow keys rotate the rig, keypad keys move a target offset around the first active
 * player entity, and the camera keeps looking at that target.
 */
using System;
using WelroRix.Singletons;
using MM.Entities;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
	public class FreeFlyCameraController : MonoBehaviour
	{
		#region Private Fields

		[SerializeField]
		private Camera              m_camera;
		[SerializeField]
		private CameraController    m_cameraController;
		[SerializeField]
		private float               m_fMoveSpeed                  = 10f;
		[SerializeField]
		private float               m_fMoveAcceleration           = 10f;
		[SerializeField]
		private float               m_fRotateSpeed                = 5f;

		/// <summary>
		/// Rate, in units per second squared, at which the look-at offset velocity approaches its
		/// keypad target speed of 5.
		/// </summary>
		private float               m_fLookAtAcceleration         = 20f;

		private bool                m_bShowUI                     = true;
		
		private Vector3?            m_v3DisablePosition           = null;

		private bool                m_bLookAtTarget               = false;
		private bool                m_bKeepDistanceToPlayer       = false;
		/// <summary>
		/// Both this direction and m_fDistanceToPlayer are captured once, when keep-distance is
		/// switched on, and are not updated later.
		/// </summary>
		private Vector3             m_v3DirectionToCam;
		private float               m_fDistanceToPlayer           = 0f;

		// cached input vectors
		private Vector3             m_v3Forward;
		private Vector3             m_v3Right;

		private bool                m_bMoving                     = false;
		private Quaternion          m_quatOriginalRotation;
		private Quaternion          m_quatDisableRotation;

		// velocity for camera anchor position smoothing
		private Vector3             m_v3CameraAnchorVelocity;
		private Vector2             m_v2MousePositionLast;

		private Vector3             m_v3transLookAtTargetOffset;
		private Vector3             m_v3InternalLookAtMove;
		private Vector3             m_v3InternalMoveDirection;

		[SerializeField]
		private Transform           m_transLookAtTargetDisplay;

		// default values to reset to when camera is disabled
		private Vector3             m_v3ControllerStartPosition;
		private Quaternion          m_qControllerStartRotation;
		private Vector3             m_v3CameraStartPosition;
		private Quaternion          m_qCameraStartRotation;

		private float               m_fStartFOV;

		#endregion
		#region Public Static Fields

		public static float        s_fFOV;

		#endregion

		#region Private Methods

		private void Awake()
		{
			// Starts disabled so Update does nothing until Enable runs.
			enabled = false;
			m_transLookAtTargetDisplay.gameObject.SetActive( false );
		}

		// gets called by the CameraController when switching the controller
		public void Enable()
		{
			// Disable restores exactly these values, so calling it before any Enable moves both
			// transforms to zero position and the default quaternion.
			m_v3ControllerStartPosition = transform.position;
			m_qControllerStartRotation  = transform.rotation;
			m_v3CameraStartPosition     = m_camera.transform.position;
			m_qCameraStartRotation      = m_camera.transform.rotation;

			// s_fFOV is public and static, so other code can change the field of view; Update
			// applies it to the camera every frame.
			s_fFOV = m_fStartFOV        = m_camera.fieldOfView;

			// Only one of the two controllers is enabled at a time, so they never both drive the
			// camera.
			m_cameraController.enabled = false;
			enabled = true;
		}

		//gets called by the CameraController when switching the controller
		public void Disable()
		{
			m_transLookAtTargetDisplay.gameObject.SetActive( false );
			transform.SetPositionAndRotation( m_v3ControllerStartPosition, m_qControllerStartRotation );
			m_camera.transform.SetPositionAndRotation( m_v3CameraStartPosition, m_qCameraStartRotation );
			m_camera.fieldOfView = m_fStartFOV;

			m_cameraController.enabled = true;
			enabled = false;
		}

		public void ToggleKeepDistanceToPlayer()
		{
			// Needs at least one entry in the active player list, because index 0 is read here and
			// in every Update while this or look-at mode is on.
			m_bKeepDistanceToPlayer = ! m_bKeepDistanceToPlayer;

			if( m_bKeepDistanceToPlayer )
			{
				m_fDistanceToPlayer    = Vector3.Distance( transform.position, EntityManager.Instance.liActivePlayerEntities[0].transform.position );
				m_v3DirectionToCam = ( transform.position - EntityManager.Instance.liActivePlayerEntities[0].transform.position ).normalized;
			}
		}

		private void Update()
		{
			if( Input.GetKeyDown( KeyCode.F6 ) )
			{
				m_bShowUI = ! m_bShowUI;

				Cursor.visible = m_bShowUI;
			}

			// The target marker shows only when the UI is visible and look-at mode is on.
			m_transLookAtTargetDisplay.gameObject.SetActive( m_bShowUI && m_bLookAtTarget );

			if( Input.GetKeyDown( KeyCode.F8 ) )
				m_bLookAtTarget = ! m_bLookAtTarget;

			// Each press scales speed by 1.5, e.g. 10 becomes 15, then 22.5, and one Minus press
			// brings it back to 15.
			if( Input.GetKeyDown( KeyCode.Plus ) || Input.GetKeyDown( KeyCode.KeypadPlus ) )
				m_fMoveSpeed    *= 1.5f;
			else if( Input.GetKeyDown( KeyCode.Minus ) || Input.GetKeyDown( KeyCode.KeypadMinus ) )
				m_fMoveSpeed    /= 1.5f;


			Vector3 v3KeyboardDir   = Vector3.zero;

			// cache input direction vectors if last frame pressed state was false
			// this way camera stops moving in direction of when key was pressed and not to follow cam rotation
			if( ! m_bLookAtTarget || Input.GetMouseButton( 2 ) || ! m_bMoving )
			{
				m_v3Forward       = m_camera.transform.forward;
				m_v3Right         = m_camera.transform.right;

				// Without the middle button the vectors are flattened so arrow movement stays
				// horizontal; while dragging, they keep their pitch and movement follows the view
				// up or down.
				if( ! Input.GetMouseButton( 2 ) )
				{
					m_v3Forward.y = 0f;
					m_v3Right.y   = 0f;
				
					m_v3Forward.Normalize();
					m_v3Right.Normalize();
				}
			}

			m_bMoving = false;

			// Unscaled time keeps the camera responsive even when Time.timeScale is zero or
			// slowed.
			var deltaTime = Time.unscaledDeltaTime;

			if( m_bLookAtTarget )
			{
				if(      Input.GetKey( KeyCode.UpArrow   ) )
				{
					m_bMoving = true;

					// Here m_fMoveSpeed is read as degrees per second, so the default 10 turns the
					// rig 10 degrees each second around its own axis.
					transform.Rotate( Vector3.right * m_fMoveSpeed * deltaTime, Space.Self );
				}
				else if( Input.GetKey( KeyCode.DownArrow ) )
				{
					m_bMoving = true;

					transform.Rotate( -Vector3.right * m_fMoveSpeed * deltaTime, Space.Self );
				}

				if(      Input.GetKey( KeyCode.LeftArrow  ) )
				{
					m_bMoving = true;

					transform.Rotate( Vector3.up * m_fMoveSpeed * deltaTime, Space.Self );
				}
				else if( Input.GetKey( KeyCode.RightArrow ) )
				{
					m_bMoving = true;

					transform.Rotate( -Vector3.up * m_fMoveSpeed * deltaTime, Space.Self );
				}
			}
			else
			{
				if(      Input.GetKey( KeyCode.UpArrow   ) )
				{
					m_bMoving       = true;

					// Pressing forward and right together is not normalized, so diagonal movement
					// is about 1.41 times faster.
					v3KeyboardDir  += m_v3Forward;
				}
				else if( Input.GetKey( KeyCode.DownArrow ) )
				{
					m_bMoving       = true;

					v3KeyboardDir  -= m_v3Forward;
				}

				if( Input.GetKey( KeyCode.LeftArrow ) )
				{
					m_bMoving       = true;

					v3KeyboardDir  -= m_v3Right;
				}
				else if( Input.GetKey( KeyCode.RightArrow ) )
				{
					m_bMoving       = true;

					v3KeyboardDir  += m_v3Right;
				}
			}

			Vector3 rotateDir = Vector3.zero;
			if( Input.GetMouseButton( 2 ) )
			{
				// get mouse delta in screen space
				var v2MouseDelta             = (Vector2)Input.mousePosition - m_v2MousePositionLast;

				// get input proportional to screen height
				v2MouseDelta                /= Screen.height;

				// angle by which to rotate per second relative to mouse's screen movement
				rotateDir                   += Vector3.up * v2MouseDelta.x * deltaTime * m_fRotateSpeed * 360f;
				// Example: a 54 pixel move on a 1080 pixel screen gives 0.05, and 0.05 × 5 × 360 =
				// 90, scaled by deltaTime, so about 1.4 degrees at 60 frames per second.
				rotateDir                   -= m_camera.transform.right * v2MouseDelta.y * deltaTime * m_fRotateSpeed * 360f;
			}

			if( m_bKeepDistanceToPlayer )
			{
				// position keeping a certain distance directly behind the player
				var v3TargetPosition = EntityManager.Instance.liActivePlayerEntities[0].transform.position + m_v3DirectionToCam * m_fDistanceToPlayer;
				// While following the player, keyboard movement is skipped and
				// m_v3InternalMoveDirection keeps its last value, so the rig resumes at that speed
				// when following is switched off.
				transform.position = Vector3.SmoothDamp( transform.position, v3TargetPosition, ref m_v3CameraAnchorVelocity, 0.25f, Mathf.Infinity, deltaTime );
			}
			else
			{
				// Velocity ramps toward the target speed at m_fMoveAcceleration per second, e.g.
				// from rest to 10 in one second with the defaults, and eases back to zero the same
				// way once keys are released.
				m_v3InternalMoveDirection = Vector3.MoveTowards( m_v3InternalMoveDirection, v3KeyboardDir * m_fMoveSpeed, m_fMoveAcceleration * deltaTime );
				transform.position       += m_v3InternalMoveDirection * deltaTime;
			}

			if( m_bLookAtTarget )
			{
				// keep moving at unchanged speed relative to cam facing direction
				var v3Right       = m_camera.transform.right;
				var v3Forward     = m_camera.transform.forward;

				v3Right.y   = 0f;
				v3Forward.y = 0f;
				
				v3Right.Normalize();
				v3Forward.Normalize();

				var v3MoveDirection = Vector3.zero;
				if(      Input.GetKey( KeyCode.Keypad6 ) )
				{
					v3MoveDirection          += v3Right;
				}
				else if( Input.GetKey( KeyCode.Keypad4 ) )
				{
					v3MoveDirection          -= v3Right;
				}

				if(      Input.GetKey( KeyCode.Keypad8 ) )
				{
					v3MoveDirection          += v3Forward;
				}
				else if( Input.GetKey( KeyCode.Keypad2 ) )
				{
					v3MoveDirection          -= v3Forward;
				}

				if(      Input.GetKey( KeyCode.Keypad9 ) )
				{
					v3MoveDirection          += Vector3.up;
				}
				else if( Input.GetKey( KeyCode.Keypad3 ) )
				{
					v3MoveDirection          += Vector3.down;
				}

				// The offset velocity reaches 5 units per second in 0.25 s with the default rate;
				// pressing two axes gives about 7.07, because the direction is not normalized.
				m_v3InternalLookAtMove                = Vector3.MoveTowards( m_v3InternalLookAtMove, v3MoveDirection * 5f, deltaTime * m_fLookAtAcceleration );

				m_v3transLookAtTargetOffset          += m_v3InternalLookAtMove * deltaTime;

				var v3TargetPosition               = EntityManager.Instance.liActivePlayerEntities[0].transform.position + m_v3transLookAtTargetOffset;

				// LookAt overwrites the camera rotation, so mouse rotation applies only in free
				// mode.
				m_camera.transform.LookAt( v3TargetPosition );

				m_transLookAtTargetDisplay.position = v3TargetPosition;
			}
			else
			{
				m_camera.transform.Rotate( rotateDir, Space.World );
			}

			m_v2MousePositionLast = Input.mousePosition;

			// Applied last so that any change to s_fFOV during the frame takes effect.
			m_camera.fieldOfView = s_fFOV;
		}

		#endregion
	}
}

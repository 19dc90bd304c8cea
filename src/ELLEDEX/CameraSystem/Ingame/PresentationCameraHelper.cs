/*
 * Sets up a presentation view in the editor and in play mode: PresentationCameraData holds the
 * camera anchor, the look-at target, the field of view and objects to turn toward the camera. The
 * helper runs in edit mode too. Start applies a forced world rotation outside play mode only. Each
 * gizmo pass moves an existing helper camera onto the anchor and turns the listed objects to face
 * it. Object rotations are cached on the first turn and restored by RevertObjectRotations. Enter
 * and stop requests are raised as events that carry this game object.
 */
using System;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
	#region Sub-Types

	[Serializable]
	public class PresentationCameraData
	{
		#region Members exposed to the editor

		[SerializeField]
		private Transform   m_tCameraPositionAnchor;
		[SerializeField]
		private Transform   m_tCameraLookAt;
		/// <summary>
		/// Field of view in degrees, given to the helper camera when it is created and on every
		/// gizmo update.
		/// </summary>
		[SerializeField]
		private float       m_fCameraFOV            = 17.5f;
		[SerializeField]
		private Transform[] m_arRotateTowardsCamera = null;

		#endregion

		#region Getter Methods

		public Transform tCameraPositionAnchor  => m_tCameraPositionAnchor;
		public Transform tCameraLookAt          => m_tCameraLookAt;
		public float     fCameraFOV             => m_fCameraFOV;
		public Transform[] arRotateTowardsCamera=> m_arRotateTowardsCamera;

		#endregion
	}

	#endregion

	/// <summary>
	/// Runs in edit mode as well, so the gizmo preview and the forced rotation, which is for edit
	/// mode only, work in the editor.
	/// </summary>
	[ExecuteAlways]
	public class PresentationCameraHelper : MonoBehaviour
	{
		#region Members exposed to the editor

		[TooltipAttribute("Edit Mode Only: Force a specific world space rotation.")]
		[SerializeField]
		private bool                    m_bForceWorldSpaceRotation    = true;
		[SerializeField]
		private Vector3                 m_v3ForceRotation             = new Vector3( 0f, -45f, 0f );
		[SerializeField]
		private PresentationCameraData  m_presentationCameraData;

		#endregion Members exposed to the editor
		#region Private Fields

		private GameObject              m_goCameraHelperObject        = null;
		private Camera                  m_helperCamera                = null;
		
		/// <summary>
		/// Holds the local rotations from before the first turn toward the camera, index for index
		/// with arRotateTowardsCamera, and is null while nothing is cached.
		/// </summary>
		private Quaternion[]            m_arObjectRotationCache       = null;

		#endregion

		#region Getter/Setter Methods

		public PresentationCameraData PresentationCameraData => m_presentationCameraData;

		#endregion

		#region MonoBehaviour Methods

		private void Start()
		{
			UpdateForcedRotation();
		}

		#endregion

		#region Interface

		public void UpdateForcedRotation()
		{
			// Skips play mode, so the forced rotation only changes the scene while editing.
			if(     ! m_bForceWorldSpaceRotation || Application.isPlaying )
				return;

			transform.SetPositionAndRotation( transform.position, Quaternion.Euler( m_v3ForceRotation ) );
		}

		#endregion

		#region MonoBehaviour Methods

		private void OnDrawGizmos()
		{
			UpdateHelperCamera();
		}

		#endregion
		#region Private Methods

		private void UpdateHelperCamera()
		{
			// The camera exists only after CreateHelperCamera has run, so gizmo passes do nothing
			// until then.
			if( m_helperCamera == null )
			{
				// Potential warning. So far deactivated.
				return;
			}

			m_helperCamera.transform.position = m_presentationCameraData.tCameraPositionAnchor.position;
			m_helperCamera.transform.LookAt( m_presentationCameraData.tCameraLookAt );
			m_helperCamera.fieldOfView        = m_presentationCameraData.fCameraFOV;

			RotateObjectsTowardsCamera( m_helperCamera.transform );
		}

		public void RotateObjectsTowardsCamera( Transform _tCamera )
		{
			if( m_presentationCameraData.arRotateTowardsCamera == null || m_presentationCameraData.arRotateTowardsCamera.Length == 0 )
				return;

			// Store rotations
			bool bCacheRotations = m_arObjectRotationCache == null || m_arObjectRotationCache.Length != m_presentationCameraData.arRotateTowardsCamera.Length;
			if( bCacheRotations )
			{
				// The rotations are stored only when the cache is made, so repeated calls keep the
				// ones from before the first call until RevertObjectRotations clears the cache.
				m_arObjectRotationCache = new Quaternion[ m_presentationCameraData.arRotateTowardsCamera.Length ];
			}

			for( int i = 0; i < m_arObjectRotationCache.Length; i++ )
			{
				var t = m_presentationCameraData.arRotateTowardsCamera[i];
				
				if( bCacheRotations )
					m_arObjectRotationCache[i] = t.localRotation;

				var v3DirToCamera = _tCamera.position - t.position;
				// Flattening to the horizontal plane means the objects only turn around the
				// vertical axis and stay upright.
				v3DirToCamera.y   = 0;

				t.rotation        = Quaternion.LookRotation( v3DirToCamera );
			}
		}

		private void CreateHelperCamera()
		{
			// Without a look-at target no camera is made; the position anchor is still read and
			// must be set.
			if( m_presentationCameraData.tCameraLookAt == null )
				return;

			m_goCameraHelperObject = new GameObject( "Presentation Camera Helper" );
			m_goCameraHelperObject.transform.SetParent( transform );

			m_helperCamera = m_goCameraHelperObject.AddComponent<Camera>();

			m_helperCamera.fieldOfView = m_presentationCameraData.fCameraFOV;

			m_helperCamera.transform.position = m_presentationCameraData.tCameraPositionAnchor.position;
			m_helperCamera.transform.LookAt( m_presentationCameraData.tCameraLookAt );
		}

		private void DestroyHelperCamera()
		{
			RevertObjectRotations();

			if( m_goCameraHelperObject == null )
			{
				// When the reference is null, the child is found by the name it was given at
				// creation.
				m_goCameraHelperObject = transform.tFindChildByName( "Presentation Camera Helper" ).gameObject;
			}

			// DestroyImmediate is used because the helper also runs in edit mode.
			DestroyImmediate( m_goCameraHelperObject );
		}

		public void RevertObjectRotations()
		{
			if( m_arObjectRotationCache == null )
				return;

			// Restores local rotations in the same index order they were cached in, then clears
			// the cache so the next turn caches afresh.
			for( int i = 0; i < m_arObjectRotationCache.Length; i++ )
			{
				m_presentationCameraData.arRotateTowardsCamera[i].localRotation = m_arObjectRotationCache[i];
			}

			m_arObjectRotationCache = null;
		}

		public void EnterCameraPresentation()
		{
			UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent( new EnterCameraPresentationModeEvent( null, null, gameObject ) );
		}

		public void StopCameraPresentation()
		{
			UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent( new StopCameraPresentationModeEvent( null, null, gameObject ) );
		}

		/// <summary>
		/// Returns true only while the application is playing.
		/// </summary>
		private bool bShowCamPresentationButtons() => Application.isPlaying;

		#endregion Private Methods
	}
}

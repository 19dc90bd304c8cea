using System;
using System.Linq;
using WelroRix.Unity;
using ELLEDEX.Environment;
using UnityEngine;

namespace ELLEDEX.CameraSystem.Ingame
{
	/// <summary>
	/// <para>Helper class to update the matte background provided by the ELLEDEX.CameraSystem.Ingame.CameraController.</para>
	/// <para>First set the background, then start the repositioning. Use the unity trigger of the attached GenericCollider to start and stop the movement. </para>
	/// </summary>
	[RequireComponent( typeof( GenericCollider ) )]
	public class MattePaintingBackgroundHelper : MonoBehaviour
	{
		#region Sub-Types

		/// <summary>
		/// Properties and settings for matte painting layers
		/// </summary>
		[Serializable]
		public class MattePaintingLayerSettings
		{
			#region Sub-Types

			/// <summary>
			/// The numeric values are the order used by the CameraController calls. Each layer has
			/// its own settings field on the helper.
			/// </summary>
			public enum MattePaintingLayer
			{
				Foreground = 0,
				Midground,
				Background,
			}

			#endregion

			#region Public Properties

			public bool                                         bChangeMaterialsByDaytime   => m_bChangeMaterialsByDaytime;

			#endregion
			#region Public Properties

			public MattePaintingLayer                           ePaintingLayer              => m_ePaintingLayer;

			public float                                        fXPositionOffsetFactor      => m_fXPositionOffsetFactor;

			public float                                        fYPositionOffsetFactor      => m_fYPositionOffsetFactor;

			public Vector2                                      v2MaxXPosition              => m_v2MaxXPosition;

			public Vector2                                      v2MaxYPosition              => m_v2MaxYPosition;

			#endregion

			#region Public Fields

			/// <summary>
			/// Stores the layer's local position taken from the CameraController on trigger enter.
			/// Offsets are added to this base each frame instead of to the current position, so
			/// they do not compound. The value is reset to zero on exit.
			/// </summary>
			[NonSerialized]
			public Vector3                                      m_v3MatteBackgroundLocalPosition;

			#endregion

			#region Interface

			/// <summary>
			/// Returns material depending on daytime controller.
			/// </summary>
			/// <returns></returns>
			public Material GetMaterial()
			{
				// Unknown daytimes fall through to m_matBackground. If daytime switching is on,
				// that field is cleared by the editor callback, so the result may be null.
				if( m_bChangeMaterialsByDaytime )
				{
					switch( DaytimeManager.s_eActiveDaytime )
					{
						case DaytimeManager.Daytime.MORNING:
							return m_matMorning;
						case DaytimeManager.Daytime.NOON:
							return m_matNoon;
						case DaytimeManager.Daytime.EVENING:
							return m_matEvening;
						case DaytimeManager.Daytime.MIDNIGHT:
							return m_matMidnight;
						default:
							break;
					}
				}

				return m_matBackground;
			}

			#endregion
			#region Private Methods

			/// <summary>
			/// Set null depending on what daytime materials are not used.
			/// </summary>
			private void OnEditorChangeMaterialsByDaytimeChanged()
			{
				// Keeps only one set of material references, either a single background or the
				// four daytime materials, so the unused set is never shown.
				if( m_bChangeMaterialsByDaytime )
				{
					// Null no daytime materials.
					m_matBackground = null;
				}
				else
				{
					// Null daytime materials 
					m_matMorning  = null;
					m_matNoon     = null;
					m_matEvening  = null;
					m_matMidnight = null;
				}
			}

			#endregion

			#region Private Fields

			[Header( "Movement" )]
			[SerializeField]
			private MattePaintingLayer                          m_ePaintingLayer;
			[SerializeField]
			private bool                                        m_bChangeMaterialsByDaytime = false;
			[SerializeField]
			private Material                                    m_matBackground;
			[SerializeField]
			private Material                                    m_matMorning;
			[SerializeField]
			private Material                                    m_matNoon;
			[SerializeField]
			private Material                                    m_matEvening;
			[SerializeField]
			private Material                                    m_matMidnight;
			[SerializeField]
			[Tooltip( "Factor the X-distance from backgroud helper to camera controller is multiplied with. F.e. dist. is 7, factor 0.001 = 0.007" )]
			private float                                       m_fXPositionOffsetFactor    = 0f;
			[SerializeField]
			[Tooltip( "Factor the Z-distance from backgroud helper to camera controller is multiplied with. F.e. dist. is 7, factor 0.001 = 0.007" )]
			private float                                       m_fYPositionOffsetFactor    = 0f;
			[SerializeField]
			[Tooltip( "Max value the X-position offset is clamped to." )]
			private Vector2                                     m_v2MaxXPosition;
			[SerializeField]
			[Tooltip( "Max value the Z-position offset is clamped to." )]
			private Vector2                                     m_v2MaxYPosition;

			#endregion
		}

		#endregion

		#region Unity Inspector Methods

		[SerializeField]
		[Tooltip( "If entered, the matte painting background is set and position updates starts. Make sure the collider is not exited while in the room" )]
		private GenericCollider                                     m_genericCollider           = null;
		[SerializeField]
		[Tooltip( "A fixed offset that is added additionally to the movement behaviour.")]
		private Vector3                                             m_v3FixedLocalOffset        = Vector3.zero;
		[SerializeField]
		[Range( 1f, 2f )]
		[Tooltip( "X and Y Scale of Matte Painting Anchor will be multiplied with this factor." )]
		private float                                               m_fAnchorZoomFactor         = 1f;
		[SerializeField]
		private MattePaintingLayerSettings                          m_foregroundLayerSettings   = null;
		[SerializeField]
		private MattePaintingLayerSettings                          m_midgroundLayerSettings    = null;
		[SerializeField]
		private MattePaintingLayerSettings                          m_backgroundLayerSettings   = null;

		#endregion
		#region Private Fields

		private CameraController                                    m_cameraController          = null;

		private bool                                                m_bParallaxActive           = false;

		#endregion

		#region MonoBehaviour Methods

		private void OnDestroy()
		{
			DaytimeManager.s_onDaytimeChangedEvent -= OnDaytimeChanged;
			
			if( m_bParallaxActive )
			{
				RevertBackgroundMaterial();
			}
		}

		private void Start( )
		{
			DaytimeManager.s_onDaytimeChangedEvent += OnDaytimeChanged;
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// Updates material of daytimes.
		/// </summary>
		private void OnDaytimeChanged()
		{
			// Daytime changes while the camera is outside the trigger are ignored. The
			// materials are still chosen on the next enter through GetMaterial.
			if( ! m_bParallaxActive )
			{
				return;
			}

			// Layers with a single fixed material are left untouched so their material is not
			// reapplied.
			if( m_foregroundLayerSettings.bChangeMaterialsByDaytime )
			{
				m_cameraController.UpdateMattePaintingLayerMaterial( MattePaintingLayerSettings.MattePaintingLayer.Foreground,
					                                                 m_foregroundLayerSettings.GetMaterial() );
			}

			if( m_midgroundLayerSettings.bChangeMaterialsByDaytime )
			{
				m_cameraController.UpdateMattePaintingLayerMaterial( MattePaintingLayerSettings.MattePaintingLayer.Midground,
					                                                 m_midgroundLayerSettings.GetMaterial() );
			}

			if( m_backgroundLayerSettings.bChangeMaterialsByDaytime )
			{
				m_cameraController.UpdateMattePaintingLayerMaterial( MattePaintingLayerSettings.MattePaintingLayer.Background,
					                                                 m_backgroundLayerSettings.GetMaterial() );
			}
		}

		/// <summary>
		/// Start background updates when parallax background is entered by camera
		/// </summary>
		/// <param name="_other"></param>
		private void OnTriggerEnter( Collider _other )
		{
			// Only colliders whose root holds a CameraController count. The flag ignores repeated
			// enters, for example from several child colliders, so the cached base positions are
			// not overwritten while parallax is active.
			if( m_bParallaxActive || ! _other.transform.root.TryGetComponent( out CameraController cameraController ) )
			{
				return;
			}

			m_cameraController    = cameraController;

			m_bParallaxActive     = true;

			// Settings are applied before the base positions are cached, so the positions read are
			// the layer positions after the anchor scale and materials are set.
			SetBackgroundSettings();

			CacheMatteBackgroundLocalPosition();
		}

		/// <summary>
		/// Stop background updates when parallax background is exited by camera and reset matte background position
		/// </summary>
		/// <param name="_other"></param>
		private void OnTriggerExit( Collider _other )
		{
			if( ! m_bParallaxActive || ! _other.transform.root.TryGetComponent( out CameraController cameraController ) )
			{
				return;
			}

			m_bParallaxActive = false;

			RevertBackgroundMaterial();

			// Base positions are cleared only in this helper's cache. The layers are not moved
			// back here.
			m_foregroundLayerSettings.m_v3MatteBackgroundLocalPosition = Vector3.zero;
			m_midgroundLayerSettings.m_v3MatteBackgroundLocalPosition  = Vector3.zero;
			m_backgroundLayerSettings.m_v3MatteBackgroundLocalPosition = Vector3.zero;
		}

		/// <summary>
		/// Caches original local position of layers to avoid compounding of local position for each used layer.
		/// </summary>
		private void CacheMatteBackgroundLocalPosition()
		{
			m_foregroundLayerSettings.m_v3MatteBackgroundLocalPosition = m_cameraController.v3GetMatteBackgroundLocalPosition( MattePaintingLayerSettings.MattePaintingLayer.Foreground );

			m_midgroundLayerSettings.m_v3MatteBackgroundLocalPosition = m_cameraController.v3GetMatteBackgroundLocalPosition( MattePaintingLayerSettings.MattePaintingLayer.Midground );

			m_backgroundLayerSettings.m_v3MatteBackgroundLocalPosition = m_cameraController.v3GetMatteBackgroundLocalPosition( MattePaintingLayerSettings.MattePaintingLayer.Background );
		}

		/// <summary>
		/// Update background position while parallax is active
		/// </summary>
		void Update()
		{
			if( ! m_bParallaxActive )
			{
				return;
			}

			UpdateBackgroundPosition();
		}

		/// <summary>
		/// Changes local position of matte painting bacground by given values.
		/// </summary>
		private void UpdateBackgroundPosition()
		{
			// Cam Position [worldspace]
			Vector3 v3NewLocalPosition = m_cameraController.transform.position - transform.position;

			// Rotate with anchor object
			v3NewLocalPosition = Quaternion.AngleAxis( m_cameraController.transform.rotation.eulerAngles.y, Vector3.up ) * v3NewLocalPosition;

			ApplySettingsToMattePaintingBackground( m_foregroundLayerSettings, v3NewLocalPosition );
			ApplySettingsToMattePaintingBackground( m_midgroundLayerSettings, v3NewLocalPosition );
			ApplySettingsToMattePaintingBackground( m_backgroundLayerSettings, v3NewLocalPosition );

			// Runs after all three layers are positioned each frame.
			m_cameraController.UpdateMatteBackgroundAnchorZScale();
		}

		/// <summary>
		/// Calculates local position depending on settings and distance of camera controller to helper class.
		/// </summary>
		/// <param name="_settings"></param>
		/// <param name="v3NewLocalPosition"></param>
		private void ApplySettingsToMattePaintingBackground( MattePaintingLayerSettings _settings, Vector3 v3NewLocalPosition )
		{
			// X position offset calculation
			float fXPositionOffset                 = v3NewLocalPosition.z * _settings.fXPositionOffsetFactor;

			// Y position offset calculation
			float fYPositionOffset                 = v3NewLocalPosition.x * -_settings.fYPositionOffsetFactor;

			// X position clamping.
			// X              = Outter room, no mirroring
			// X  X           = Inner room, positions has to be negative
			// X     X        = Positions are positive and respect highest max value 
			if( fXPositionOffset < 0 )
			{
				// Negative offsets are limited by v2MaxXPosition.x and positive ones by .y. With a
				// minimum of -2, an offset of -5 becomes -2, while -1 stays unchanged.
				fXPositionOffset = Mathf.Max( fXPositionOffset, _settings.v2MaxXPosition.x );
			}
			else
			{
				fXPositionOffset = Mathf.Min( fXPositionOffset, _settings.v2MaxXPosition.y );
			}

			// Y position clamping.
			if( fYPositionOffset < 0 )
			{
				fYPositionOffset = Mathf.Max( fYPositionOffset, _settings.v2MaxYPosition.x );
			}
			else
			{
				fYPositionOffset = Mathf.Min( fYPositionOffset, _settings.v2MaxYPosition.y );
			}

			// Set out local position
			v3NewLocalPosition.x = fXPositionOffset + _settings.m_v3MatteBackgroundLocalPosition.x;
			v3NewLocalPosition.y = fYPositionOffset + _settings.m_v3MatteBackgroundLocalPosition.y;
			// Depth never changes with the camera. Only X and Y slide for parallax.
			v3NewLocalPosition.z = _settings.m_v3MatteBackgroundLocalPosition.z;

			// Add fixed offset
			v3NewLocalPosition += m_v3FixedLocalOffset;

			m_cameraController.SetBackgroundLocalPosition( _settings.ePaintingLayer, v3NewLocalPosition );
		}

		/// <summary>
		/// Calls all commands to set each layer settings
		/// </summary>
		private void SetBackgroundSettings()
		{
			m_cameraController.SetMatteBackgroundAnchorScale( m_fAnchorZoomFactor );

			m_cameraController.SetMattePaintingLayerSettings( MattePaintingLayerSettings.MattePaintingLayer.Foreground, m_foregroundLayerSettings.GetMaterial() );
			m_cameraController.SetMattePaintingLayerSettings( MattePaintingLayerSettings.MattePaintingLayer.Midground,  m_midgroundLayerSettings.GetMaterial() );
			m_cameraController.SetMattePaintingLayerSettings( MattePaintingLayerSettings.MattePaintingLayer.Background, m_backgroundLayerSettings.GetMaterial() );
		}

		/// <summary>
		/// Revert material of each layer to default background
		/// </summary>
		private void RevertBackgroundMaterial()
		{
			if( m_cameraController == null )
			{
				return;
			}

			m_cameraController.RevertAnchorLocalScale();
			m_cameraController.RevertBackgroundMaterial( MattePaintingLayerSettings.MattePaintingLayer.Foreground );
			m_cameraController.RevertBackgroundMaterial( MattePaintingLayerSettings.MattePaintingLayer.Midground );
			m_cameraController.RevertBackgroundMaterial( MattePaintingLayerSettings.MattePaintingLayer.Background );
		}

		#endregion
	}
}

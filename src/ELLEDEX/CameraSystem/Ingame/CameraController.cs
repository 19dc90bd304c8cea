/*
 * Drives an in-game camera rig each frame: LateUpdate smooths the rig toward an anchor built from
 * one or two players' positions, their aim or lock offsets and on-screen auto-follow entities. It
 * then sets field of view from the distance between player one and a second focus point, and tilts
 * the camera parent to match. Listeners registered in OrderedAwake feed the state it reads: aiming
 * and hard-lock flags, the dynamic follow-target list, FOV overrides, a focus override that
 * replaces the anchor, and presentation mode, which moves the camera parent to a fixed view under
 * loading-screen fades. Optional ground clamping raycasts around the rig to stop the anchor moving
 * toward directions with no ground, and a separate section swaps and restores matte painting
 * layers for callers.
 */
using MM.CharacterCreation;
using MM.Entities;
using MM.Entities.PossessionSystem;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Gizmos;
using WelroRix.Unity.TransformUtility;
using MM.GameState;
using MM.LoadingScreenSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MM.LineOfSight;
using MM.InputUtils;

namespace ELLEDEX.CameraSystem.Ingame
{
	/// <summary>
	/// The singleton instance is created in OrderedAwake through the base CreateInstance call, so
	/// the ordered initializer decides when this controller becomes available; OrderedStart only
	/// reports completion.
	/// </summary>
	public class CameraController : MonoBehaviourSingleton<CameraController>, ICharacterCreatorCamera, IOrderedInitializable
	{
		//components
		[SerializeField]
		private Transform m_tCameraParent;
		/// <summary>
		/// Its local position is smoothed toward m_v3CameraLocalOffset every LateUpdate, even while
		/// paused, and its fieldOfView is written by UpdateCameraFOV.
		/// </summary>
		[SerializeField]
		private Camera m_camera;
		/// <summary>
		/// Detached from this hierarchy in OrderedAwake; UpdatePlayerFollowTargets points it at the
		/// rig when a second player entity exists, otherwise at player one with the rig passed as a
		/// second argument.
		/// </summary>
		[SerializeField]
		private CopyPositionAndRotation m_audioListenerFollowObject;
		public Camera Camera
		{
			get
			{
				return this.m_camera;
			}
		}

		public Transform tCameraParent
		{
			get
			{
				return this.m_tCameraParent;
			}
		}

		//adjustable variables
		[Header("Camera Anchor")]
		[SerializeField]
		private float m_fCameraFocusFinishedThreshhold = .25f;
		/// <summary>
		/// Smooth time for MoveCamera's normal follow; the lifetime-stats focus override reuses it
		/// as its anchor smooth time.
		/// </summary>
		[SerializeField]
		private float m_fCameraAnchorSmoothTime;
		/// <summary>
		/// CalculateFollowPosition moves the anchor from the players' mean toward the dynamic
		/// targets' mean by half this weight of the gap, so the default .33 moves it about 16.5% of
		/// the way.
		/// </summary>
		[SerializeField, Range(0, 1)]
		[Tooltip("From 0 (follows the player focus) to 1 (follows the target focus)")]
		private float m_fFocusOffsetWeight = .33f;
		/// <summary>
		/// Min and max are lerped by the normalized zoom distance into
		/// m_fCurrentCameraAnchorFocusOffset, which scales an aim offset by (1 + value) / 2: -1
		/// cancels the offset, 0 applies half and 1 applies all of it.
		/// </summary>
		[SerializeField, Range(-1, 1)]
		private float m_fMinCameraAnchorFocusOffset;
		[SerializeField, Range(-1, 1)]
		private float m_fMaxCameraAnchorFocusOffset;

		//internal variables
		private float m_fCurrentCameraAnchorFocusOffset;
		/// <summary>
		/// SmoothDamp velocity for the rig; TeleportToPlayer zeroes it so a snap does not carry old
		/// momentum into the next frame.
		/// </summary>
		private Vector3 m_v3CameraAnchorVelocity;
		/// <summary>
		/// Target the rig moves toward, written by CalculateFollowPosition and drawn as a gizmo.
		/// </summary>
		private Vector3 m_v3CameraAnchorFollowPosition;
		/// <summary>
		/// Previous anchor, saved at the start of CalculateFollowPosition; ClampFollowPosition uses
		/// it as the limit along blocked axes.
		/// </summary>
		private Vector3 m_v3LastCameraAnchorFollowPosition;
		/// <summary>
		/// Zero when the entity is null, which keeps the sum in CalculateFollowPosition equal to
		/// player one alone.
		/// </summary>
		private Vector3 m_v3PlayerOneFollowPosition;
		private Vector3 m_v3PlayerTwoFollowPosition;

		//adjustable variables
		[Header("Camera Zoom")]
		[SerializeField]
		private float m_fZoomSmoothTime = .1f;
		[Tooltip("When calculating zoom based off distance between 2 points, this is the distance for maximum zoom level.")]
		[SerializeField]
		private float m_fMinZoomPointDistanceSinglePlayer = 5f;
		[Tooltip("When calculating zoom based off distance between 2 points, this is the distance for minimum zoom level.")]
		[SerializeField]
		private float m_fMaxZoomPointDistanceSinglePlayer = 15f;
		/// <summary>
		/// The multiplayer pair is used whenever the active player count is anything other than
		/// exactly 1.
		/// </summary>
		[Tooltip("When calculating zoom based off distance between 2 points, this is the distance for maximum zoom level.")]
		[SerializeField]
		private float m_fMinZoomPointDistanceMultiplayer = 5f;
		[Tooltip("When calculating zoom based off distance between 2 points, this is the distance for minimum zoom level.")]
		[SerializeField]
		private float m_fMaxZoomPointDistanceMultiplayer = 15f;

		//internal variables
		private float m_fNormalizedZoomPointDistance;

		//adjustable variables
		[SerializeField]
		private float m_fMinFOV = 17.5f;
		/// <summary>
		/// Min, single-player max and coop max are all overwritten by ChangeCameraFOVEvent and
		/// restored from the defaults cached in OrderedAwake.
		/// </summary>
		[SerializeField]
		private float m_fMaxFovSinglePlayer = 17.5f;
		[SerializeField]
		private float m_fMaxFovCoop = 17.5f;
		/// <summary>
		/// Target FOV while zoom is toggled on, unless presentation data supplies its own FOV.
		/// </summary>
		[SerializeField]
		private float m_fZoomFOV = 10f;
		/// <summary>
		/// Maps the current FOV to the X euler angle RemapAngleToFOV gives the camera parent.
		/// </summary>
		[SerializeField]
		private AnimationCurve m_fovAngleRemapCurve;

		//runtime variables
		private bool m_bZoom;

		//cache
		private Vector3 m_v3InitialCameraParentLocalPosition;
		/// <summary>
		/// Local pose cached in OrderedAwake and restored by RevertPresentationModeSettings after
		/// presentation mode moved the parent.
		/// </summary>
		private Quaternion m_qInitialCameraParentLocalRotation;

		[Header("Presentation Camera")]
		//runtime variables
		private PresentationCameraHelper m_activePresentationCameraHelper;
		/// <summary>
		/// Null whenever no helper is active; LateUpdate, zoom, tilt and ToggleZoom test this to
		/// detect presentation mode.
		/// </summary>
		private PresentationCameraData ActivePresentationCameraData => this.m_activePresentationCameraHelper?.PresentationCameraData;

		[Header("Matte Painting Background")]
		[SerializeField]
		private GameObject m_goBackgroundAnchor;
		/// <summary>
		/// Evaluated at the current FOV to give the anchor's local Z scale.
		/// </summary>
		[SerializeField, Tooltip("Remaps the Local Z Scale of the Background Anchor GameObject based on the current camera FOV.")]
		private AnimationCurve m_backgroundAnchorZScaleCoopCurve;
		/// <summary>
		/// Holds the anchor scale from just before the most recent SetMatteBackgroundAnchorScale
		/// call; RevertAnchorLocalScale restores it.
		/// </summary>
		private Vector3 m_v3BackgroundAnchorScaleCache;
		/// <summary>
		/// The three layer records are what GetMattePaintingObjectData returns for the matching
		/// layer enum.
		/// </summary>
		[SerializeField]
		private MattePaintingObjectData m_foregroundLayerObjectData;
		[SerializeField]
		private MattePaintingObjectData m_midgroundLayerObjectData;
		[SerializeField]
		private MattePaintingObjectData m_backgroundLayerObjectData;

		//static variables
		public static bool s_bInPresentationTransition = false;

		/// <summary>
		/// The smooth time below applies to the camera's local offset from the rig, which lifetime
		/// stats shift sideways.
		/// </summary>
		[Header("Local Camera Follow")]
		//adjustable variables
		[SerializeField, Tooltip("Determines the time it takes for the camera to follow the local focus objects.")]
		private float m_fLocalCameraFollowSmoothTime = 1f;

		//runtime variables
		private Vector3 m_v3CameraLocalOffset;
		/// <summary>
		/// Velocity for the local offset SmoothDamp in LateUpdate.
		/// </summary>
		private Vector3 m_v3CameraLocalOffsetVelocity;

		//private variables
		private CameraFocusOverride m_cameraFocusOverride;
		/// <summary>
		/// The override path in LateUpdate runs only while this is true and a target is set; once
		/// this drops but the target stays, CalculateFollowPosition still anchors on that target,
		/// now with normal smoothing and distance-based FOV.
		/// </summary>
		private bool m_bFocusOverrideActive;
		/// <summary>
		/// Shared SmoothDamp velocity for FOV in both the override and normal paths.
		/// </summary>
		private float m_fZoomVelocity;

		//internal variables
		private int m_iPlayerCount;
		/// <summary>
		/// Set on spawn, but UpdatePlayerFollowTargets overwrites both from the possession
		/// controllers every unpaused LateUpdate outside the override path.
		/// </summary>
		private Entity m_followEntityP1;
		private Entity m_followEntityP2;
		/// <summary>
		/// Written by OnPlayerTargetingDataChanged; aiming and locking both add a cursor offset to
		/// the anchor and change zoom point B.
		/// </summary>
		private bool m_bPlayerOneIsAiming;
		private bool m_bPlayerTwoIsAiming;
		private PlayerEntityController m_entityControllerP1;
		private PlayerEntityController m_entityControllerP2;
		/// <summary>
		/// Starts false, so ToggleZoom does nothing until a wand event reports the wand inactive.
		/// </summary>
		private bool m_bWandStowed;
		/// <summary>
		/// Smoothed FOV, also used for the tilt curve and the background Z scale.
		/// </summary>
		private float m_fCurrentFOV;

		//adjustable variables
		[SerializeField]
		private float m_fDefaultOutlineDepthThreshold = .01f;
		[SerializeField]
		private float m_fLocalFollowOutlineDepthThreshold = .03f;

		//internal variables
		private float m_fDefaultMinFOV;
		private float m_fDefaultMaxFovSinglePlayer;
		private float m_fDefaultMaxFovCoop;
		/// <summary>
		/// Non-null while a FOV change is in force; it blocks ToggleZoom and can override the zoom
		/// smooth time.
		/// </summary>
		private ChangeCameraFOVEvent m_changeFOVEventCache = null;
		private IEnumerator coroCameraFOVReset;
		private bool m_bPlayerOneTargetLocked;
		private bool m_bPlayerTwoTargetLocked;

		/// <summary>
		/// Static, so it outlives the instance; it swallows exactly one teleport snap and is reset
		/// in OnDestroy.
		/// </summary>
		public static bool bOneTimePlayerTeleportationFollowBlock { get; set; }

		#region Custom Follow Position Clamping
		/// <summary>
		/// The settings below only take effect while ground clamping is enabled;
		/// ClampFollowPosition returns at once otherwise.
		/// </summary>
		[SerializeField, Tooltip("If true, uses down Raycasts in Target Direction to find Ground and stops moving if can't find any.")]
		private bool m_bClampPositionToGround;
		[SerializeField, Tooltip("The amount of Raycasts to make with given Spacing to find valid Ground.")]
		private int m_iPositionClampingRayCount = 3;
		[SerializeField]
		private LayerMask m_positionClampingLayerMask;
		[SerializeField, Tooltip("The distance between each Raycast to find valid Ground.")]
		private float m_fPositionClampingRaySpacing = 3f;
		[SerializeField]
		private float m_fPositionClampingRayLength = 5f;
		[SerializeField, Tooltip("The time a direction needs to be valid until the camera will start moving in said direction again.")]
		private float m_fUnclampConfirmationTime = .1f;

		/// <summary>
		/// Index order matters: ClampFollowPosition treats 0 as +z, 1 as -z, 2 as +x and 3 as -x.
		/// </summary>
		private static readonly Vector3[] s_arPositionClampingDirections = new Vector3[]
		{ Vector3.forward, Vector3.back, Vector3.right, Vector3.left };

		/// <summary>
		/// Debounced per-direction state that persists between frames and is what clamping and the
		/// gizmo colours use.
		/// </summary>
		private static readonly bool[] s_arDirectionValidStates = new bool[] { true, true, true, true };
		/// <summary>
		/// Last raw raycast result per direction, used to detect the moment ground reappears.
		/// </summary>
		private static readonly bool[] s_arDirectionShouldBeValidStates = new bool[] { true, true, true, true };
		/// <summary>
		/// Time.time at which each direction last switched from no ground to ground, starting the
		/// unclamp confirmation wait.
		/// </summary>
		private static readonly float[] s_arDirectionUnclampTimes = new float[s_arPositionClampingDirections.Length];
		#endregion

		/// <summary>
		/// Created lazily; Add does not check for duplicates, and OnEntityDefeated's List.Remove
		/// drops only one occurrence.
		/// </summary>
		private List<Entity> m_liDynamicEntityFollowTargets = null;

		/// <summary>
		/// Draws a ring at each clamping ray distance, a sphere at each direction's first ray point
		/// in white when valid and red when not, and the anchor and player follow positions.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			if (this.m_bClampPositionToGround)
			{
				for (int iRay = 0; iRay < this.m_iPositionClampingRayCount; iRay++)
				{
					LBGizmos.DrawWireCircle(
						transform.position,
						this.m_fPositionClampingRaySpacing * (iRay + 1),
						20,
						Quaternion.identity);
				}

				for (int iDirection = 0; iDirection < CameraController.s_arPositionClampingDirections.Length; iDirection++)
				{
					Color colOriginal = Gizmos.color;
					Gizmos.color = CameraController.s_arDirectionValidStates[iDirection] ? Color.white : Color.red;
					Gizmos.DrawWireSphere(
						transform.position + CameraController.s_arPositionClampingDirections[iDirection] * this.m_fPositionClampingRaySpacing,
						.25f);
					Gizmos.color = colOriginal;
				}
			}
			Gizmos.DrawWireSphere(
				this.m_v3CameraAnchorFollowPosition,
				.25f);
			Gizmos.DrawWireSphere(
				this.m_v3PlayerOneFollowPosition,
				.25f);

			if (this.m_iPlayerCount > 1)
			{
				Gizmos.DrawWireSphere(
						this.m_v3PlayerTwoFollowPosition,
						.25f);
			}
		}

		/// <summary>
		/// Statics outlive the instance, so the audio listener delegate and the teleport block flag
		/// are reset here along with the static event subscriptions.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			//cleanup events
			OnAudioListenerInitialized = null;
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate -= this.TryFollowPlayersAfterTeleport;
			GameStateManager.OnGameStateChanged -= this.OnGameStateChanged;
			PlayerEntitySpawner.OnPlayerEnititySpawned -= this.OnPlayerEnititySpawned;
			bOneTimePlayerTeleportationFollowBlock = false;

		}

		/// <summary>
		/// Caches default FOVs and the camera parent's initial pose before signalling completion,
		/// so later FOV resets and presentation reverts have values to restore.
		/// </summary>
		public void OrderedAwake(WelroRix.Unity.OrderedInitializer.InitializationCallback _finishedCallback)
		{
			base.CreateInstance();
			PlayerEntitySpawner.OnPlayerEnititySpawned += this.OnPlayerEnititySpawned;

			// Detached first, so subscribers receive a transform that no longer moves with this
			// hierarchy.
			this.m_audioListenerFollowObject.transform.SetParent(null);

			// invoke audio listener callback for sound manager;
			OnAudioListenerInitialized?.Invoke(this.m_audioListenerFollowObject.transform);
			// Cleared after invoking, so each subscriber registered before this point is called
			// once and later subscribers are not called by this controller.
			OnAudioListenerInitialized = null;

			// Every event listener below depends on this check, including those on the
			// GeneralGameEvent and EntityEvent managers and the game-state subscription.
			if (UnityEventManager<PlayerEntityEvent>.Instance != null)
			{
				//player events
				UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerToggleWandEvent>(this.OnToggledWand);
				// Registered as a lambda, so ToggleZoom ignores the event's contents.
				UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerToggleZoomEvent>(_event => this.ToggleZoom());

				//camera events
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<SetCameraFocusEvent>(this.SetCameraFocusOverride);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<EnterCameraPresentationModeEvent>(this.OnEnterPresentationCamera);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<StopCameraPresentationModeEvent>(this.OnStopPresentationCamera);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<AddCameraFollowTargetEvent>(this.OnAddCameraFollowTarget);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<ClearCameraFollowTargetsEvent>(this.OnClearCameraFollowTargets);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<ChangeCameraFOVEvent>(this.OnChangeCameraFOV);
				UnityEventManager<GeneralGameEvent>.Instance.AddListener<BlockCameraTeleportEvent>(this.OnBlockCameraTeleport);

				//entity events
				UnityEventManager<EntityEvent>.Instance.AddListener<EntityDestroyedEvent>(this.OnEntityDefeated);
				UnityEventManager<EntityEvent>.Instance.AddListener<EntitySpawnedEvent>(this.OnEntitySpawned);

				UnityEventManager<GeneralGameEvent>.Instance.AddListener<PlayerLifetimeStatsEvent>(this.OnPlayerLifetimeStatsEvent);

				UnityEventManager<PlayerEntityEvent>.Instance.AddListener<PlayerTargetingDataChangedEvent>(this.OnPlayerTargetingDataChanged);

				GameStateManager.OnGameStateChanged += this.OnGameStateChanged;
			}


			// Subscribed regardless of the event manager check, so teleport snapping works even
			// without it.
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate += this.TryFollowPlayersAfterTeleport;


			// Captured before any ChangeCameraFOVEvent can alter the live values.
			this.m_fDefaultMinFOV = this.m_fMinFOV;
			this.m_fDefaultMaxFovSinglePlayer = this.m_fMaxFovSinglePlayer;
			this.m_fDefaultMaxFovCoop = this.m_fMaxFovCoop;

			this.m_v3InitialCameraParentLocalPosition = this.m_tCameraParent.localPosition;
			this.m_qInitialCameraParentLocalRotation = this.m_tCameraParent.localRotation;

			_finishedCallback?.Invoke();
		}

		public void OrderedStart(WelroRix.Unity.OrderedInitializer.InitializationCallback _finishedCallback)
		{
			_finishedCallback?.Invoke();
		}

		/// <summary>
		/// Arms the one-shot block that TryFollowPlayersAfterTeleport consumes.
		/// </summary>
		private void OnBlockCameraTeleport(BlockCameraTeleportEvent _event)
		{
			bOneTimePlayerTeleportationFollowBlock = true;
		}

		/// <summary>
		/// Player ids other than 0 and 1 are ignored.
		/// </summary>
		private void OnPlayerEnititySpawned(int _iPlayerId, Entity _entity)
		{
			if (_iPlayerId == 0)
			{
				this.m_followEntityP1 = _entity;
			}
			else if (_iPlayerId == 1)
			{
				this.m_followEntityP2 = _entity;
			}
		}

		/// <summary>
		/// Static so other systems can subscribe before this instance exists; OrderedAwake invokes
		/// and then clears it.
		/// </summary>
		public static Action<Transform> OnAudioListenerInitialized;

		/// <summary>
		/// A pending block flag is consumed here, so only the first teleport after
		/// BlockCameraTeleportEvent is skipped.
		/// </summary>
		private void TryFollowPlayersAfterTeleport()
		{
			if (bOneTimePlayerTeleportationFollowBlock)
			{
				bOneTimePlayerTeleportationFollowBlock = false;
				return;
			}

			this.TeleportToPlayer();
		}

		/// <summary>
		/// With the default argument any focus override is cleared first, so the anchor is
		/// recomputed from the players before the rig snaps onto it.
		/// </summary>
		private void TeleportToPlayer(bool _bTryClearCamFocus = true)
		{
			if (_bTryClearCamFocus && this.m_cameraFocusOverride.m_tCameraFocusTarget != null)
			{
				//clear camera focus in case player died with camera focus override
				this.ClearCameraFocusOverride();
			}

			this.CalculateFollowPosition();
			this.transform.position = this.m_v3CameraAnchorFollowPosition;
			this.m_v3CameraAnchorVelocity = Vector3.zero;
		}

		public void SetCameraControllerRotation(float _fYRotation)
		{
			this.SetCameraRotation(new Vector3(transform.rotation.x, _fYRotation, transform.rotation.z));
		}

		private void SetCameraRotation(Vector3 _v3Rotation)
		{
			this.transform.rotation = Quaternion.Euler(_v3Rotation);
		}

		/// <summary>
		/// Entering a loading screen drops any FOV change so the next scene starts from the cached
		/// defaults.
		/// </summary>
		private void OnGameStateChanged(GameStateManager.GameState _eGameState)
		{
			if (_eGameState == GameStateManager.GameState.InLoadingScreen)
			{
				this.ResetCameraFOV();
			}
		}

		/// <summary>
		/// Order matters: local offset first so it still eases while paused, then the focus
		/// override path, then player follow and distance-based zoom.
		/// </summary>
		private void LateUpdate()
		{
			//update local camera
			//sets the local camera position, which will let the background follow the local focus object
			// if game is paused, only update camera position, skip all other updates
			this.m_camera.transform.localPosition = Vector3.SmoothDamp(
				this.m_camera.transform.localPosition,
				this.m_v3CameraLocalOffset,
				ref this.m_v3CameraLocalOffsetVelocity,
				this.m_fLocalCameraFollowSmoothTime);

			// While paused the rig, FOV and tilt stay frozen.
			if (GameStateManager.bGamePaused)
				return;

			// While an active override has a target, it alone sets FOV and anchor, with its own
			// smooth times.
			if (this.m_cameraFocusOverride.m_tCameraFocusTarget != null && this.m_bFocusOverrideActive)
			{
				this.UpdateCameraFOV(this.m_cameraFocusOverride.m_fCameraFieldOfView, this.m_cameraFocusOverride.m_fZoomSmoothTime);

				this.CalculateFollowPosition();
				this.transform.position = Vector3.SmoothDamp(
					this.transform.position,
					this.m_v3CameraAnchorFollowPosition,
					ref this.m_v3CameraAnchorVelocity,
					this.m_cameraFocusOverride.m_fCameraAnchorSmoothTime);

				// With the default threshold of .25 the override ends once the rig is within 0.25
				// units of the target, a squared distance below 0.0625.
				if (this.m_cameraFocusOverride.m_bStopAutomatically
					&& (this.m_v3CameraAnchorFollowPosition - this.transform.position).sqrMagnitude < this.m_fCameraFocusFinishedThreshhold * this.m_fCameraFocusFinishedThreshhold)
				{
					//camera focus has reached target
					this.m_bFocusOverrideActive = false;
				}

				// Skips player tracking and distance zoom for this frame.
				return;
			}

			// Read each frame, so the zoom branch and the player mean's divisor follow players
			// joining or leaving.
			this.m_iPlayerCount = EntityManager.Instance.liActivePlayerEntities.Count;

			this.UpdatePlayerFollowTargets();

			// With no player one entity the rig and FOV are left as they are.
			if (this.m_iPlayerCount > 0 && this.m_followEntityP1 != null)
			{
				// In presentation mode the rig holds still, but zoom still runs and targets the
				// presentation FOV.
				if (this.ActivePresentationCameraData == null)
				{
					this.CalculateFollowPosition();
					this.MoveCamera();
				}

				// A count of 2 without a second entity matches neither branch, so FOV is not
				// updated that frame.
				if (m_iPlayerCount == 2 && this.m_followEntityP2 != null)
				{
					this.DistanceBasedZoom(
						this.m_followEntityP1.tVisualCenterAnchor.position,
						this.v3GetAverageDynamicFollowTargetPosition(this.v3GetMultiplayerDistanceBasedZoomPositionB()),
						this.m_fMaxFovCoop);
				}
				else if (this.m_iPlayerCount == 1)
				{
					this.DistanceBasedZoom(
						this.m_followEntityP1.tVisualCenterAnchor.position,
						this.v3GetAverageDynamicFollowTargetPosition(this.v3GetSinglePlayerDistanceBasedZoomPositionB()),
						this.m_fMaxFovSinglePlayer);
				}
			}
		}

		/// <summary>
		/// Aiming beats hard lock; with neither, point B equals player one's center, giving
		/// distance zero and the minimum FOV before dynamic targets are averaged in.
		/// </summary>
		private Vector3 v3GetSinglePlayerDistanceBasedZoomPositionB()
		{
			if (this.m_bPlayerOneIsAiming)
			{
				return this.m_followEntityP1.EntityCursor.tVisual.position;
			}
			else if (this.m_bPlayerOneTargetLocked && this.m_followEntityP1.EntityCursor.CurrentSnapTargetEntity != null)
			{
				return this.m_followEntityP1.EntityCursor.CurrentSnapTargetEntity.tVisualCenterAnchor.position;
			}
			else
			{
				return this.m_followEntityP1.tVisualCenterAnchor.position;
			}
		}

		/// <summary>
		/// Example: P2 center (0,0,0), P1 aiming at cursor (4,0,0), P2 locked on (2,0,2) gives a
		/// sum of (6,0,2) divided by 3, about (2,0,0.67).
		/// </summary>
		private Vector3 v3GetMultiplayerDistanceBasedZoomPositionB()
		{
			Vector3 v3ZoomPositionB = this.m_followEntityP2.tVisualCenterAnchor.position;
			int iVectorAdds = 0;

			// Averages P2's center with each aiming or locked player's cursor or locked target.
			if (bTryAddPlayerFocusPosition(this.m_bPlayerOneIsAiming, this.m_bPlayerOneTargetLocked, this.m_followEntityP1, ref v3ZoomPositionB))
			{
				iVectorAdds++;
			}

			if (bTryAddPlayerFocusPosition(this.m_bPlayerTwoIsAiming, this.m_bPlayerTwoTargetLocked, this.m_followEntityP2, ref v3ZoomPositionB))
			{
				iVectorAdds++;
			}

			if (iVectorAdds > 0)
			{
				v3ZoomPositionB /= iVectorAdds + 1;
			}

			return v3ZoomPositionB;

			// Aiming takes precedence over hard lock; a lock without a current snap target adds
			// nothing.
			bool bTryAddPlayerFocusPosition(bool _bPlayerAiming, bool _bPlayerHardLocked, Entity _entity, ref Vector3 _v3VectorToAddTo)
			{
				if (_bPlayerAiming)
				{
					_v3VectorToAddTo += _entity.EntityCursor.tVisual.position;
					return true;
				}
				else if (_bPlayerHardLocked && _entity.EntityCursor.CurrentSnapTargetEntity != null)
				{
					_v3VectorToAddTo += _entity.EntityCursor.CurrentSnapTargetEntity.tVisualCenterAnchor.position;
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Averages the seed position together with the on-screen dynamic targets. With no on-screen
		/// targets the seed is returned unchanged.
		/// </summary>
		private Vector3 v3GetAverageDynamicFollowTargetPosition(Vector3 _v3Other)
		{
			Vector3 v3CombinedDynamicFollowTargetsPosition = _v3Other;
			int iCount = 0;

			if (this.m_liDynamicEntityFollowTargets != null && this.m_liDynamicEntityFollowTargets.Count > 0)
			{
				for (int iEntityFollowTarget = 0; iEntityFollowTarget < this.m_liDynamicEntityFollowTargets.Count; iEntityFollowTarget++)
				{
					// Unlike v3CalculateMeanDynamicEntityFollowTargetPosition, defeated and
					// hard-locked targets are not excluded here, only off-screen ones. Example:
					// seed (0,0,0) with on-screen targets at (3,0,0) and (6,0,0) gives (9,0,0) / 3
					// = (3,0,0).
					if (LineOfSightManager.Instance.bIsLineOfSightObjectOnScreen(this.m_liDynamicEntityFollowTargets[iEntityFollowTarget]))
					{
						v3CombinedDynamicFollowTargetsPosition += this.m_liDynamicEntityFollowTargets[iEntityFollowTarget].tVisualCenterAnchor.position;
						iCount++;
					}
				}
			}

			if (iCount > 0)
			{
				v3CombinedDynamicFollowTargetsPosition /= iCount + 1;
			}

			return v3CombinedDynamicFollowTargetsPosition;
		}


		/// <summary>
		/// Player one's controller is cached once found, while player two's is fetched every call
		/// so a second player joining or leaving is picked up.
		/// </summary>
		private void UpdatePlayerFollowTargets()
		{
			if (this.m_entityControllerP1 == null)
			{
				this.m_entityControllerP1 = EntityPossessionManager.Instance.GetPlayerController(iPlayerId: 0);
			}

			this.m_entityControllerP2 = EntityPossessionManager.Instance.GetPlayerController(iPlayerId: 1);


			this.m_followEntityP1 = this.m_entityControllerP1?.CurrentControlledEntity;
			this.m_followEntityP2 = this.m_entityControllerP2?.CurrentControlledEntity;


			// When neither entity exists the audio listener keeps its previous target.
			if (this.m_followEntityP2 != null)
			{
				this.m_audioListenerFollowObject.SetTarget(this.transform);
			}
			else if (this.m_followEntityP1 != null)
			{
				this.m_audioListenerFollowObject.SetTarget(this.m_followEntityP1.transform, this.transform);
			}
		}

		#region CameraFocusOverride
		/// <summary>
		/// A null focus transform clears the override instead of setting one.
		/// </summary>
		private void SetCameraFocusOverride(SetCameraFocusEvent _event)
		{
			if (_event.m_tTransformFocus != null)
			{
				this.SetCameraFocusOverride(new CameraFocusOverride(
					_tCameraFocusTransform: _event.m_tTransformFocus,
					_fCameraAnchorSmoothTime: _event.m_cameraFocusData.m_fCameraAnchorSmoothTime,
					_fCameraFieldOfView: _event.m_cameraFocusData.m_fCameraFieldOfView,
					_fZoomSmoothTime: _event.m_cameraFocusData.m_fZoomSmoothTime));
			}
			else
			{
				this.ClearCameraFocusOverride();
			}
		}

		/// <summary>
		/// Only entities whose data sheet asks for camera auto follow are tracked.
		/// </summary>
		private void OnEntitySpawned(EntitySpawnedEvent _event)
		{
			if (!_event.m_entitySender.DataSheet.bCameraAutoFollow)
			{
				return;
			}

			if (this.m_liDynamicEntityFollowTargets == null)
			{
				this.m_liDynamicEntityFollowTargets = new List<Entity>();
			}

			this.m_liDynamicEntityFollowTargets.Add(_event.m_entitySender);
		}

		/// <summary>
		/// Transforms without an Entity component on the same object, and null entries, are
		/// skipped.
		/// </summary>
		private void OnAddCameraFollowTarget(AddCameraFollowTargetEvent _event)
		{
			void AddDynamicEntityFollowTargets(Transform[] _arEntityFollowTargets)
			{
				if (_arEntityFollowTargets == null || _arEntityFollowTargets.Length == 0)
				{
					return;
				}

				for (int iFollowTarget = 0; iFollowTarget < _arEntityFollowTargets.Length; iFollowTarget++)
				{
					if (_arEntityFollowTargets[iFollowTarget] != null
						&& _arEntityFollowTargets[iFollowTarget].TryGetComponent<Entity>(out Entity entityComponent))
					{
						if (this.m_liDynamicEntityFollowTargets == null)
						{
							this.m_liDynamicEntityFollowTargets = new List<Entity>();
						}

						this.m_liDynamicEntityFollowTargets.Add(entityComponent);
					}
				}
			}

			AddDynamicEntityFollowTargets(_event.m_arEntityFollowTargets);
		}

		/// <summary>
		/// Removes the destroyed entity so it no longer pulls the anchor or the zoom point.
		/// </summary>
		private void OnEntityDefeated(EntityDestroyedEvent _event)
		{
			if (this.m_liDynamicEntityFollowTargets == null)
			{
				return;
			}

			this.m_liDynamicEntityFollowTargets.Remove(_event.m_entitySender);
		}

		/// <summary>
		/// Keeps the list instance, so later additions reuse it.
		/// </summary>
		private void OnClearCameraFollowTargets(ClearCameraFollowTargetsEvent _event)
		{
			if (this.m_liDynamicEntityFollowTargets != null)
			{
				this.m_liDynamicEntityFollowTargets.Clear();
			}
		}

		/// <summary>
		/// Clearing the cached event re-enables ToggleZoom and restores the default zoom smooth
		/// time in DistanceBasedZoom.
		/// </summary>
		private void ResetCameraFOV()
		{
			this.m_fMinFOV = this.m_fDefaultMinFOV;
			this.m_fMaxFovSinglePlayer = this.m_fDefaultMaxFovSinglePlayer;
			this.m_fMaxFovCoop = this.m_fDefaultMaxFovCoop;
			this.m_changeFOVEventCache = null;
		}

		/// <summary>
		/// All three limits get the same value, so the lerp in DistanceBasedZoom yields that FOV at
		/// any distance; with a duration of zero or less it holds until a clearing event, a loading
		/// screen or lifetime stats ending.
		/// </summary>
		private void OnChangeCameraFOV(ChangeCameraFOVEvent _event)
		{
			this.m_changeFOVEventCache = _event;

			if (this.m_changeFOVEventCache.m_bClearCameraFOVChange)
			{
				this.ResetCameraFOV();
				return;
			}

			this.m_fMinFOV = this.m_fMaxFovSinglePlayer = this.m_fMaxFovCoop = this.m_changeFOVEventCache.m_fCameraFOV;

			if (this.m_changeFOVEventCache.m_fDuration > 0.0f)
			{
				Coroutiner.StartCoroutineRef(ref this.coroCameraFOVReset, this.RoutCameraFOVReset(this.m_changeFOVEventCache.m_fDuration), true);
			}
		}

		/// <summary>
		/// Waits in scaled time, so a paused or slowed time scale delays the reset.
		/// </summary>
		private IEnumerator RoutCameraFOVReset(float _fDuration)
		{
			yield return new WaitForSeconds(_fDuration);

			//revert cameraFOV back to what it was
			this.ResetCameraFOV();
		}

		/// <summary>
		/// A null target is what every other check tests, so it alone ends both the override path
		/// and the override anchor in CalculateFollowPosition.
		/// </summary>
		private void ClearCameraFocusOverride()
		{
			this.m_bFocusOverrideActive = false;

			this.m_cameraFocusOverride.m_tCameraFocusTarget = null;
			this.m_cameraFocusOverride.m_fCameraFieldOfView = 0f;
			this.m_cameraFocusOverride.m_fZoomSmoothTime = 0f;
			this.m_cameraFocusOverride.m_fCameraAnchorSmoothTime = 0f;
		}

		/// <summary>
		/// Public entry for callers that build an override directly; it activates at once and
		/// replaces any previous one.
		/// </summary>
		public void SetCameraFocusOverride(CameraFocusOverride _override)
		{
			this.m_bFocusOverrideActive = true;

			this.m_cameraFocusOverride = _override;
		}
		#endregion

		#region Presentation Camera
		/// <summary>
		/// Invokers without a helper, or re-entering the already active helper, are ignored.
		/// </summary>
		private void OnEnterPresentationCamera(EnterCameraPresentationModeEvent _event)
		{
			PresentationCameraHelper newPresentationCameraHelper = _event.m_goInvoker.GetComponent<PresentationCameraHelper>();
			if (newPresentationCameraHelper == null || this.m_activePresentationCameraHelper == newPresentationCameraHelper)
			{
				return;
			}

			// When a presentation view is already active, the previous helper's rotations are
			// reverted under the fade, and the input rule set is pushed only for the first entry.
			bool bPresentationCameraActive = this.m_activePresentationCameraHelper != null;
			Action onFadedIn = _event.m_onLoadingScreenFadedIn;
			if (bPresentationCameraActive)
			{
				onFadedIn += this.m_activePresentationCameraHelper.RevertObjectRotations;
			}
			else
			{
				// Pushed only on first entry; FinishRevertPresentationMode pops it when
				// presentation mode ends.
				RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.LoadingScreen);
			}

			// Set before the fade, so from now LateUpdate stops moving the rig and zoom targets
			// the presentation FOV while the screen fades in.
			this.m_activePresentationCameraHelper = newPresentationCameraHelper;
			LoadingScreen.RequestFadeIn(TransitionType.Standard, () => OnEnterPresentationCameraScreenFadedIn(onFadedIn, _event.m_onLoadingScreenFadedOut));
		}

		/// <summary>
		/// When a player teleport is in progress, applying the presentation view waits until the
		/// teleport finishes; the local handler unsubscribes itself so it runs once.
		/// </summary>
		private void OnEnterPresentationCameraScreenFadedIn(Action _onLoadingScreenFadedIn, Action _onLoadingScreenFadedOut)
		{
			_onLoadingScreenFadedIn?.Invoke();

			if (EntityPossessionManager.bPlayerTeleportationActive)
			{
				EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate += TryFollowAfterTeleport;
			}
			else
			{
				FollowAfterTeleport(_onLoadingScreenFadedOut);
			}

			void TryFollowAfterTeleport()
			{
				EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate -= TryFollowAfterTeleport;
				FollowAfterTeleport(_onLoadingScreenFadedOut);
			}

			void FollowAfterTeleport(Action _onLoadingScreenFadedOut)
			{
				this.ApplyPresentationModeSettings();
				LoadingScreen.RequestFadeOut(TransitionType.Standard, _onLoadingScreenFadedOut);
			}
		}

		/// <summary>
		/// Passing false keeps any focus override while snapping the rig; the camera parent is then
		/// placed in world space at the anchor, aimed at the look target, and player visuals are
		/// hidden.
		/// </summary>
		private void ApplyPresentationModeSettings()
		{
			this.TeleportToPlayer(false);

			m_tCameraParent.position = this.ActivePresentationCameraData.tCameraPositionAnchor.position;
			this.m_tCameraParent.LookAt(this.ActivePresentationCameraData.tCameraLookAt);
			this.m_activePresentationCameraHelper.RotateObjectsTowardsCamera(this.m_tCameraParent);

			EntityPossessionManager.Instance.SetPlayerVisualState(false);
		}

		/// <summary>
		/// With no active presentation both callbacks run immediately, so the caller's sequence
		/// still completes.
		/// </summary>
		private void OnStopPresentationCamera(StopCameraPresentationModeEvent _event)
		{
			if (this.ActivePresentationCameraData == null)
			{
				_event.m_onLoadingScreenFadedIn?.Invoke();
				_event.m_onLoadingScreenFadedOut?.Invoke();
				return;
			}

			LoadingScreen.RequestTransition(TransitionType.Standard, true,
				() => RevertPresentationModeSettings(_onLoadingScreenFadedIn: _event.m_onLoadingScreenFadedIn),
				() => this.FinishRevertPresentationMode(_event.m_onLoadingScreenFadedOut));
		}

		/// <summary>
		/// Restores the cached parent pose, undoes the helper's object rotations and shows players
		/// again, all while the screen is covered.
		/// </summary>
		private void RevertPresentationModeSettings(Action _onLoadingScreenFadedIn)
		{
			this.m_tCameraParent.localPosition = this.m_v3InitialCameraParentLocalPosition;
			this.m_tCameraParent.localRotation = this.m_qInitialCameraParentLocalRotation;
			this.m_activePresentationCameraHelper.RevertObjectRotations();

			EntityPossessionManager.Instance.SetPlayerVisualState(true);

			_onLoadingScreenFadedIn?.Invoke();

			// Cleared after the callback so it still sees the presentation as active.
			this.m_activePresentationCameraHelper = null;
		}

		/// <summary>
		/// Pops the input rule set pushed on first entry, after the screen has faded out.
		/// </summary>
		private void FinishRevertPresentationMode(Action _onLoadingScreenFadedOut)
		{
			RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.LoadingScreen);
			_onLoadingScreenFadedOut?.Invoke();
		}
		#endregion

		/// <summary>
		/// While zoomed the normalized distance is not recalculated, so CalculateFollowPosition
		/// keeps using its last value for the focus offset. Example: min FOV 17.5, max 25,
		/// normalized 0.5 gives a target of 21.25.
		/// </summary>
		private void DistanceBasedZoom(Vector3 _v3PosA, Vector3 _v3PosB, float _fMaxFov)
		{
			float fTargetFOV;
			if (this.m_bZoom)
			{
				fTargetFOV = (this.ActivePresentationCameraData != null) ? this.ActivePresentationCameraData.fCameraFOV : this.m_fZoomFOV;
			}
			else
			{
				this.CalculateZoomPointDistance(_v3PosA, _v3PosB);
				fTargetFOV = (this.ActivePresentationCameraData != null) ?
					this.ActivePresentationCameraData.fCameraFOV : Mathf.Lerp(this.m_fMinFOV, _fMaxFov, this.m_fNormalizedZoomPointDistance);
			}

			// An event override smooth time of zero or less falls back to the default.
			float fSmoothTime = (this.m_changeFOVEventCache != null && this.m_changeFOVEventCache.m_fOverrideZoomSmoothTime > 0f) ?
				this.m_changeFOVEventCache.m_fOverrideZoomSmoothTime : this.m_fZoomSmoothTime;

			this.UpdateCameraFOV(fTargetFOV, fSmoothTime);
		}

		/// <summary>
		/// Example: min 5, max 15, distance 10 gives (10 - 5) / 10 = 0.5. Only the lower end is
		/// clamped, so values above 1 occur and are clamped later by Mathf.Lerp; min and max must
		/// differ to avoid dividing by zero.
		/// </summary>
		private void CalculateZoomPointDistance(Vector3 _v3PosA, Vector3 _v3PosB)
		{
			float fDistance = Vector3.Distance(_v3PosA, _v3PosB);
			float fMinZoomPointDistance = (this.m_iPlayerCount == 1) ? this.m_fMinZoomPointDistanceSinglePlayer : this.m_fMinZoomPointDistanceMultiplayer;
			float fMaxZoomPointDistance = (this.m_iPlayerCount == 1) ? this.m_fMaxZoomPointDistanceSinglePlayer : this.m_fMaxZoomPointDistanceMultiplayer;

			float fClampedDistance = Mathf.Max(fDistance, fMinZoomPointDistance);
			this.m_fNormalizedZoomPointDistance = (fClampedDistance - fMinZoomPointDistance) / (fMaxZoomPointDistance - fMinZoomPointDistance);
		}

		/// <summary>
		/// Uses the default Time.deltaTime of Mathf.SmoothDamp, unlike MoveCamera's unscaled time.
		/// </summary>
		private void UpdateCameraFOV(float _fTargetFOV, float _fSmoothTime)
		{
			this.m_fCurrentFOV = Mathf.SmoothDamp(
				this.m_fCurrentFOV,
				_fTargetFOV,
				ref this.m_fZoomVelocity,
				_fSmoothTime);

			this.m_camera.fieldOfView = this.m_fCurrentFOV;

			//adjust angle of camera parent to keep view of characters from having too much of a tilt
			this.RemapAngleToFOV();
		}

		/// <summary>
		/// Only the X angle comes from the curve, so each FOV maps to one tilt.
		/// </summary>
		private void RemapAngleToFOV()
		{
			// if in presenation mode, skip updating to presentation camera rotation
			if (this.ActivePresentationCameraData != null)
				return;

			this.m_tCameraParent.localRotation = Quaternion.Euler(
				this.m_fovAngleRemapCurve.Evaluate(this.m_fCurrentFOV),
				this.m_tCameraParent.localRotation.y,
				this.m_tCameraParent.localRotation.z);
		}

		/// <summary>
		/// Unscaled delta time lets the rig keep pace when the time scale changes.
		/// </summary>
		private void MoveCamera()
		{
			this.transform.position = Vector3.SmoothDamp(
				this.transform.position,
				this.m_v3CameraAnchorFollowPosition,
				ref this.m_v3CameraAnchorVelocity,
				this.m_fCameraAnchorSmoothTime,
				Mathf.Infinity,
				Time.unscaledDeltaTime);
		}

		/// <summary>
		/// The previous anchor is saved first for ClampFollowPosition. An override target wins
		/// outright and skips clamping. Example: P1 at (0,0,0), P2 at (10,0,0), count 2 gives
		/// (5,0,0); a dynamic mean of (5,0,10) adds (0,0,10) * .33 / 2, so the anchor is
		/// (5,0,1.65).
		/// </summary>
		private void CalculateFollowPosition()
		{
			this.m_v3LastCameraAnchorFollowPosition = this.m_v3CameraAnchorFollowPosition;
			if (this.m_cameraFocusOverride.m_tCameraFocusTarget != null)
			{
				this.m_v3CameraAnchorFollowPosition = this.m_cameraFocusOverride.m_tCameraFocusTarget.position;

				return;
			}

			this.m_v3CameraAnchorFollowPosition = Vector3.zero;
			this.m_fCurrentCameraAnchorFocusOffset = Mathf.Lerp(this.m_fMinCameraAnchorFocusOffset, this.m_fMaxCameraAnchorFocusOffset, this.m_fNormalizedZoomPointDistance);

			this.m_v3PlayerOneFollowPosition = this.v3CalculateCameraAnchorFollowPosition(
				this.m_followEntityP1,
				this.m_bPlayerOneTargetLocked || this.m_bPlayerOneIsAiming);

			this.m_v3PlayerTwoFollowPosition = this.v3CalculateCameraAnchorFollowPosition(
				this.m_followEntityP2,
				this.m_bPlayerTwoTargetLocked || this.m_bPlayerTwoIsAiming);

			var v3DynamicFollowTargetMeanPosition = this.v3CalculateMeanDynamicEntityFollowTargetPosition();
			// Zero stands for no valid targets, so a real mean exactly at the world origin is also
			// ignored.
			bool bDynamicFollowTargetsInRange = v3DynamicFollowTargetMeanPosition != Vector3.zero;
			var v3PlayersMeanFollowPosition = (this.m_v3PlayerOneFollowPosition + this.m_v3PlayerTwoFollowPosition) / Mathf.Max(1, this.m_iPlayerCount);
			var v3MeanFollowTargetsPositions = v3DynamicFollowTargetMeanPosition - v3PlayersMeanFollowPosition;

			this.m_v3CameraAnchorFollowPosition = bDynamicFollowTargetsInRange ?
				v3PlayersMeanFollowPosition + v3MeanFollowTargetsPositions * this.m_fFocusOffsetWeight / 2f :
				v3PlayersMeanFollowPosition;

			this.ClampFollowPosition();
		}

		/// <summary>
		/// Skips defeated targets, targets hard-locked by either player and off-screen ones, and
		/// uses each target's plain transform position; returns zero when none qualify.
		/// </summary>
		private Vector3 v3CalculateMeanDynamicEntityFollowTargetPosition()
		{
			bool bIsHardlockedByAnyPlayer(Entity _targetEntity)
			{
				if (this.m_bPlayerOneTargetLocked && this.m_followEntityP1.EntityCursor.CurrentSnapTargetEntity == _targetEntity)
				{
					return true;
				}

				// Player two's lock is checked only with more than one active player.
				if (this.m_iPlayerCount > 1 &&
					m_bPlayerTwoTargetLocked && this.m_followEntityP2.EntityCursor.CurrentSnapTargetEntity == _targetEntity)
				{
					return true;
				}

				return false;
			}

			if (this.m_liDynamicEntityFollowTargets == null)
			{
				return Vector3.zero;
			}

			Vector3 v3MeanPosition = Vector3.zero;
			int iValidPositions = 0;
			for (int iTarget = 0; iTarget < this.m_liDynamicEntityFollowTargets.Count; iTarget++)
			{
				if (!this.m_liDynamicEntityFollowTargets[iTarget].bDefeated
					&& !bIsHardlockedByAnyPlayer(this.m_liDynamicEntityFollowTargets[iTarget])
					&& LineOfSightManager.Instance.bIsLineOfSightObjectOnScreen(this.m_liDynamicEntityFollowTargets[iTarget]))
				{
					v3MeanPosition += this.v3CalculateCameraAnchorFollowPosition(
						this.m_liDynamicEntityFollowTargets[iTarget],
						_bPlayerAimingOrTargetLocked: false);

					iValidPositions++;
				}
			}

			if (iValidPositions > 0)
			{
				v3MeanPosition /= iValidPositions;
			}

			return v3MeanPosition;
		}

		/// <summary>
		/// Example: entity at (0,0,0), cursor at (4,0,0): focus offset 0 gives (2,0,0), 1 gives
		/// (4,0,0) and -1 gives the entity position.
		/// </summary>
		private Vector3 v3CalculateCameraAnchorFollowPosition(
			Entity _followEntityTarget,
			bool _bPlayerAimingOrTargetLocked)
		{
			if (_followEntityTarget == null)
				return Vector3.zero;

			Vector3 v3FollowOffset = _bPlayerAimingOrTargetLocked ?
				_followEntityTarget.EntityCursor.tVisual.position - _followEntityTarget.transform.position : Vector3.zero;

			return _followEntityTarget.transform.position +
				(.5f * v3FollowOffset * (1 + this.m_fCurrentCameraAnchorFocusOffset));
		}

		#region Custom Follow Position Clamping
		/// <summary>
		/// Runs only for moves shorter than one ray spacing, so large jumps such as teleports are
		/// never clamped; all four directions are probed every call because probing updates the
		/// debounced states.
		/// </summary>
		private void ClampFollowPosition()
		{
			if (!m_bClampPositionToGround)
			{
				return;
			}

			var v3CurrentCamPosition = this.transform.position;
			var v3DeltaDirection = this.m_v3CameraAnchorFollowPosition - v3CurrentCamPosition;

			if (v3DeltaDirection == Vector3.zero || v3DeltaDirection.sqrMagnitude > this.m_fPositionClampingRaySpacing * this.m_fPositionClampingRaySpacing)
			{
				return;
			}

			bool bIsAntiDirectionActive = false;

			for (int iDirection = 0; iDirection < CameraController.s_arPositionClampingDirections.Length; iDirection++)
			{
				if (!this.bShouldClampDirection(iDirection))
				{
					bIsAntiDirectionActive = true;
				}
			}

			if (bIsAntiDirectionActive)
			{
				// A blocked direction keeps the anchor from passing the previous anchor on that
				// axis, so the rig can still move away from missing ground but not toward it.
				if (!CameraController.s_arDirectionValidStates[0])
				{
					this.m_v3CameraAnchorFollowPosition.z = Mathf.Min(this.m_v3CameraAnchorFollowPosition.z, this.m_v3LastCameraAnchorFollowPosition.z);
				}

				if (!CameraController.s_arDirectionValidStates[1])
				{
					this.m_v3CameraAnchorFollowPosition.z = Mathf.Max(this.m_v3CameraAnchorFollowPosition.z, this.m_v3LastCameraAnchorFollowPosition.z);
				}

				if (!CameraController.s_arDirectionValidStates[2])
				{
					this.m_v3CameraAnchorFollowPosition.x = Mathf.Min(this.m_v3CameraAnchorFollowPosition.x, this.m_v3LastCameraAnchorFollowPosition.x);
				}

				if (!CameraController.s_arDirectionValidStates[3])
				{
					this.m_v3CameraAnchorFollowPosition.x = Mathf.Max(this.m_v3CameraAnchorFollowPosition.x, this.m_v3LastCameraAnchorFollowPosition.x);
				}
			}
		}

		/// <summary>
		/// Casts rays outward at growing distances and stops at the first that finds ground, so a
		/// direction is clamped only when every ray misses.
		/// </summary>
		private bool bShouldClampDirection(int _iDirection)
		{
			for (int iRay = 0; iRay < this.m_iPositionClampingRayCount; iRay++)
			{
				if (this.bFindGroundInDirection(_iDirection, iRay))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Losing ground invalidates a direction at once; regaining it needs ground for
		/// m_fUnclampConfirmationTime, e.g. ground seen at 5.00 after a miss makes it valid on the
		/// first check at or after 5.10. Each ray updates the state, so a near miss then a far hit
		/// in one pass restarts the timer.
		/// </summary>
		private bool bFindGroundInDirection(int _iDirection, int _iRay)
		{
			Vector3 v3Position = this.transform.position +
				CameraController.s_arPositionClampingDirections[_iDirection] *
				this.m_fPositionClampingRaySpacing * (_iRay + 1);

			bool bFoundGround = this.bTryFindGround(v3Position);

			if (bFoundGround && !CameraController.s_arDirectionShouldBeValidStates[_iDirection])
			{
				CameraController.s_arDirectionUnclampTimes[_iDirection] = Time.time;
			}

			CameraController.s_arDirectionShouldBeValidStates[_iDirection] = bFoundGround;

			if (CameraController.s_arDirectionValidStates[_iDirection] != bFoundGround)
			{
				if (!bFoundGround ||
					(Time.time - CameraController.s_arDirectionUnclampTimes[_iDirection]) >= this.m_fUnclampConfirmationTime)
				{
					CameraController.s_arDirectionValidStates[_iDirection] = bFoundGround;
				}
			}

			return bFoundGround;
		}

		/// <summary>
		/// The start is lifted slightly so a probe beginning exactly at ground height still hits
		/// that surface below it.
		/// </summary>
		private bool bTryFindGround(Vector3 _v3RayStart)
		{
			_v3RayStart.y += .05f;
			return Physics.Raycast(_v3RayStart,
				Vector3.down,
				this.m_fPositionClampingRayLength,
				this.m_positionClampingLayerMask);
		}
		#endregion

		/// <summary>
		/// Zoom toggles only with the wand stowed and no focus override, presentation view or FOV
		/// change in force.
		/// </summary>
		private void ToggleZoom()
		{
			if (!this.m_bWandStowed ||
				this.m_cameraFocusOverride.m_tCameraFocusTarget != null ||
				this.ActivePresentationCameraData != null ||
				this.m_changeFOVEventCache != null)
			{
				return;
			}

			this.m_bZoom = !this.m_bZoom;
		}

		/// <summary>
		/// Drawing the wand cancels zoom immediately.
		/// </summary>
		private void OnToggledWand(PlayerToggleWandEvent _event)
		{
			this.m_bWandStowed = !_event.m_bWandActive;

			if (!this.m_bWandStowed)
				this.m_bZoom = false;
		}

		/// <summary>
		/// A hard lock counts only while a current target exists; other player indices are ignored.
		/// </summary>
		private void OnPlayerTargetingDataChanged(PlayerTargetingDataChangedEvent _event)
		{
			if (_event.m_iRePlayer == 0)
			{
				this.m_bPlayerOneIsAiming = _event.m_targetingData.bIsAiming;
				this.m_bPlayerOneTargetLocked = _event.m_targetingData.bHardLock && _event.m_targetingData.CurrentTarget != null;
			}
			else if (_event.m_iRePlayer == 1)
			{
				this.m_bPlayerTwoIsAiming = _event.m_targetingData.bIsAiming;
				this.m_bPlayerTwoTargetLocked = _event.m_targetingData.bHardLock && _event.m_targetingData.CurrentTarget != null;
			}
		}

		#region Background
		/// <summary>
		/// Only logs an error; the anchor is not changed.
		/// </summary>
		void ICharacterCreatorCamera.ISetCameraAnchor(Transform _tAnchor)
		{
			Debug.LogError(" ICharacterCreatorCamera.ISetCameraAnchor was called. Functioanlity was disbled!");
		}

		/// <summary>
		/// X and Y are multiplied by the factor, while Z is taken from the curve at the current FOV
		/// rather than scaled.
		/// </summary>
		internal void SetMatteBackgroundAnchorScale(float _fAnchorScale)
		{
			this.m_v3BackgroundAnchorScaleCache = this.m_goBackgroundAnchor.transform.localScale;

			Vector3 v3NewScale = new Vector3(
				this.m_goBackgroundAnchor.transform.localScale.x * _fAnchorScale,
				this.m_goBackgroundAnchor.transform.localScale.y * _fAnchorScale,
				this.fGetBackgroundAnchorZScale());

			this.m_goBackgroundAnchor.transform.localScale = v3NewScale;
		}

		private float fGetBackgroundAnchorZScale()
		{
			return this.m_backgroundAnchorZScaleCoopCurve.Evaluate(this.m_fCurrentFOV);
		}

		/// <summary>
		/// Refreshes only Z, keeping any X and Y scaling in place.
		/// </summary>
		internal void UpdateMatteBackgroundAnchorZScale()
		{
			Vector3 v3NewScale = new Vector3(
				this.m_goBackgroundAnchor.transform.localScale.x,
				this.m_goBackgroundAnchor.transform.localScale.y,
				this.fGetBackgroundAnchorZScale());

			this.m_goBackgroundAnchor.transform.localScale = v3NewScale;
		}

		/// <summary>
		/// The original material is cached only when no cache exists, so repeated calls keep the
		/// first one for RevertBackgroundMaterial, while the local position cache is overwritten
		/// each call.
		/// </summary>
		internal void SetMattePaintingLayerSettings(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer, Material _material)
		{
			//don't crash if background material is missing
			if (_material == null)
			{
				return;
			}

			MattePaintingObjectData mattePaintingObjectData = this.GetMattePaintingObjectData(_ePaintingLayer);
			if (mattePaintingObjectData == null)
			{
				return;
			}

			//save background for later
			if (mattePaintingObjectData.m_matBackgroundCache == null)
			{
				mattePaintingObjectData.m_matBackgroundCache = mattePaintingObjectData.m_backgroundMeshRenderer.material;
			}

			//set loading screen background
			mattePaintingObjectData.m_backgroundMeshRenderer.material = _material;
			mattePaintingObjectData.m_v3BackgroundLocalPositionCache = mattePaintingObjectData.m_goBackground.transform.localPosition;
			mattePaintingObjectData.m_goBackground.SetActive(true);
		}

		/// <summary>
		/// Swaps the material without touching the caches, so a later revert still restores the
		/// material saved by SetMattePaintingLayerSettings.
		/// </summary>
		internal void UpdateMattePaintingLayerMaterial(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer, Material _material)
		{
			//don't crash if background material is missing
			if (_material == null)
			{
				return;
			}

			MattePaintingObjectData mattePaintingObjectData = this.GetMattePaintingObjectData(_ePaintingLayer);
			if (mattePaintingObjectData == null)
			{
				return;
			}

			mattePaintingObjectData.m_backgroundMeshRenderer.material = _material;
		}

		/// <summary>
		/// Unknown layers give null; v3GetMatteBackgroundLocalPosition and
		/// SetBackgroundLocalPosition use the result without a check, so they need one of the three
		/// layers.
		/// </summary>
		internal MattePaintingObjectData GetMattePaintingObjectData(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer)
		{
			switch (_ePaintingLayer)
			{
				case MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer.Foreground:
					return m_foregroundLayerObjectData;
				case MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer.Midground:
					return m_midgroundLayerObjectData;
				case MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer.Background:
					return m_backgroundLayerObjectData;
				default:
					return null;
			}
		}

		internal Vector3 v3GetMatteBackgroundLocalPosition(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer)
		{
			return this.GetMattePaintingObjectData(_ePaintingLayer).m_v3BackgroundLocalPositionCache;
		}

		internal void SetBackgroundLocalPosition(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer, Vector3 _v3Position)
		{
			this.GetMattePaintingObjectData(_ePaintingLayer).m_goBackground.transform.localPosition = _v3Position;
		}

		/// <summary>
		/// Does nothing when no material is cached, so a revert without a prior set, or a second
		/// revert, changes nothing; clearing the cache lets a later set cache afresh.
		/// </summary>
		internal void RevertBackgroundMaterial(MattePaintingBackgroundHelper.MattePaintingLayerSettings.MattePaintingLayer _ePaintingLayer)
		{
			MattePaintingObjectData mattePaintingObjectData = this.GetMattePaintingObjectData(_ePaintingLayer);
			if (mattePaintingObjectData == null)
			{
				return;
			}

			if (mattePaintingObjectData.m_matBackgroundCache == null)
			{
				return;
			}

			mattePaintingObjectData.m_backgroundMeshRenderer.material = mattePaintingObjectData.m_matBackgroundCache;
			mattePaintingObjectData.m_goBackground.transform.localPosition = mattePaintingObjectData.m_v3BackgroundLocalPositionCache;
			mattePaintingObjectData.m_matBackgroundCache = null;
			mattePaintingObjectData.m_goBackground.SetActive(false);
		}

		/// <summary>
		/// Restores the scale saved by the most recent SetMatteBackgroundAnchorScale.
		/// </summary>
		internal void RevertAnchorLocalScale()
		{
			this.m_goBackgroundAnchor.transform.localScale = this.m_v3BackgroundAnchorScaleCache;
		}
		#endregion

		#region Lifetime Stats
		/// <summary>
		/// FOV and camera local offset applied while lifetime stats are shown.
		/// </summary>
		[Header("Lifetime Stats")]
		[SerializeField]
		private float m_fLifetimeStatsFOV = 5f;
		[SerializeField]
		private Vector3 m_v3LifetimeStatsCameraOffset = new Vector3(.8f, 0f, 0f);

		private bool m_bLifetimeStatsActive = false;
		/// <summary>
		/// On, player one is turned to face the camera on the ground plane and held by a focus
		/// override that never stops automatically, with the camera shifted sideways; without
		/// player one only the flag changes. Off clears the override, any FOV change and the
		/// offset.
		/// </summary>
		private void OnPlayerLifetimeStatsEvent(PlayerLifetimeStatsEvent _event)
		{
			m_bLifetimeStatsActive = _event.m_bLifetimeStatsActive;
			if (_event.m_bLifetimeStatsActive)
			{
				if (m_followEntityP1 != null)
				{
					Vector3 v3LookDirection = -this.m_camera.transform.forward;
					v3LookDirection.y = 0f;
					this.m_followEntityP1.transform.forward = v3LookDirection;
					CameraFocusOverride cameraFocusOverride = new CameraFocusOverride(m_followEntityP1.transform, this.m_fCameraAnchorSmoothTime, this.m_fLifetimeStatsFOV, this.m_fZoomSmoothTime);
					cameraFocusOverride.m_bStopAutomatically = false;
					this.m_v3CameraLocalOffset = this.m_v3LifetimeStatsCameraOffset;
					this.SetCameraFocusOverride(cameraFocusOverride);
				}
			}
			else
			{
				this.ClearCameraFocusOverride();
				this.ResetCameraFOV();
				this.m_v3CameraLocalOffset = Vector3.zero;
			}

		}
		#endregion
	}
}

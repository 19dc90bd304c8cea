/*
 * Drives the camera rig end to end: each test builds a CameraScene, fires camera and player events
 * through the UnityEventManager singletons or invokes the game-state and possession callbacks
 * directly, advances frames with EngineLoop.Step, then checks the rig position, the camera's field
 * of view, the parent pitch and the audio listener. Expected numbers are derived from the 17.5
 * base FOV, the distance zoom range starting at 5 units and the serialized limits the tests set.
 * Rig, P1 and Fov read the scene stored by the last build.
 */
using CameraSystem.Example;
using ELLEDEX.CameraSystem.Ingame;
using MM.Entities;
using MM.Entities.PossessionSystem;
using MM.GameState;
using UnityEngine;
using WelroRix.Unity.EventManager;
using Xunit;

namespace CameraSystem.Tests
{
	public class CameraRigTests : SceneTest
	{
		/// <summary>
		/// Set by Build, or directly in the first test; Rig, P1 and Fov read it, so they are usable
		/// only after a scene is built.
		/// </summary>
		private CameraScene s;

		private Vector3 Rig => s.CameraController.transform.position;
		private Transform P1 => s.Players[0].transform;
		private float Fov => s.Camera.fieldOfView;

		/// <summary>
		/// Steps 60 frames after building so each test starts from a settled rig; one player by
		/// default.
		/// </summary>
		private CameraScene Build(int _iPlayers = 1)
		{
			s = CameraScene.Build(_iPlayers);
			EngineLoop.Step(60);
			return s;
		}

		private static void Send(GeneralGameEvent _event) => UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(_event);

		private static void SendPlayer(PlayerEntityEvent _event) => UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(_event);

		/// <summary>
		/// Defaults give the base FOV 17.5 with anchor smoothing .1; zoom smoothing is fixed at
		/// .05. A null transform clears the override.
		/// </summary>
		private static void Focus(Transform _t, float _fFov = 17.5f, float _fSmooth = .1f) =>
			Send(new SetCameraFocusEvent { m_tTransformFocus = _t, m_cameraFocusData = { m_fCameraAnchorSmoothTime = _fSmooth, m_fCameraFieldOfView = _fFov, m_fZoomSmoothTime = .05f } });

		/// <summary>
		/// A zero duration holds the change until a clear, as the FOV test expects; with _bClear
		/// the FOV value is not applied.
		/// </summary>
		private static void ChangeFov(float _fFov, float _fDuration = 0f, bool _bClear = false) =>
			Send(new ChangeCameraFOVEvent { m_fCameraFOV = _fFov, m_fDuration = _fDuration, m_bClearCameraFOVChange = _bClear });

		/// <summary>
		/// Steps first, 60 frames by default, then compares with a tolerance of .01.
		/// </summary>
		private void AssertFov(float _fExpected, int _iFrames = 60)
		{
			EngineLoop.Step(_iFrames);
			Assert.Equal(_fExpected, Fov, .01f);
		}

		private static Entity Spawn(Vector3 _v3Position, bool _bAutoFollow)
		{
			Entity entity = CameraScene.NewEntity("Target", _v3Position);
			entity.DataSheet.bCameraAutoFollow = _bAutoFollow;
			entity.gameObject.SetActive(true);
			return entity;
		}

		[Fact]
		public void SinglePlayerFollowsLeansTowardTheAimCursorAndZoomsByDistance()
		{
			// Builds without the settle frames so the listener handler is attached before the
			// first Step, which lets the test expect exactly one announcement.
			s = CameraScene.Build();
			int iAnnounced = 0;
			CameraController.OnAudioListenerInitialized += _t => { Assert.Same(s.AudioListener, _t); iAnnounced++; };
			s.CameraController.SetSerializedField("m_fMaxCameraAnchorFocusOffset", .5f);
			P1.position = new Vector3(3f, 0f, 2f);
			P1.rotation = Quaternion.Euler(0f, 90f, 0f);
			s.Players[0].EntityCursor.tVisual.localPosition = new Vector3(0f, 1f, 10f);
			EngineLoop.Step(60);
			SendPlayer(new PlayerTargetingDataChangedEvent { m_iRePlayer = 0, m_targetingData = { bIsAiming = true } });
			EngineLoop.Step(180);

			Assert.Equal(1, iAnnounced);
			// cursor 10 from the visual center: normalized (10 - 5) / (15 - 5), focus offset Lerp(0, .5, .5)
			AssertNear(P1.position + (s.Players[0].EntityCursor.tVisual.position - P1.position) * .5f * (1f + .25f), Rig);
			Assert.Equal(Mathf.Lerp(17.5f, 25f, .5f), Fov, .01f);
			// Parent pitch is expected at 40 plus half the FOV above 10: 40 + (21.25 - 10) / 2 =
			// 45.625 degrees.
			Assert.Equal(40f + (Fov - 10f) / 2f, s.CameraParent.localRotation.eulerAngles.x, .01f);
			// In single player the listener sits on the player but faces along the rig's forward.
			AssertNear(P1.position, s.AudioListener.position);
			AssertNear(s.CameraController.transform.forward, s.AudioListener.forward);
		}

		[Fact]
		public void CoopFollowsThePlayersMeanWithCoopZoomAndTheListenerOnTheRig()
		{
			// Coop zoom distance range becomes 5 to 25 units.
			Build(2).CameraController.SetSerializedField("m_fMaxZoomPointDistanceMultiplayer", 25f);
			s.Players[1].transform.position = new Vector3(12f, 0f, 0f);
			EngineLoop.Step(180);

			// Mean of x = 0 and x = 12 is 6; FOV is Lerp(17.5, 30, .35) = 21.875.
			AssertNear(new Vector3(6f, 0f, 0f), Rig);
			Assert.Equal(Mathf.Lerp(17.5f, 30f, (12f - 5f) / (25f - 5f)), Fov, .01f);
			AssertNear(Rig, s.AudioListener.position);

			// an on-screen target: the zoom measures from P1's center to the mean of P2's center
			// (or its mean with P1's aim cursor) and the target
			Spawn(new Vector3(6f, 0f, 0f), true);
			EngineLoop.Step(180);
			// The target at x = 6 and P2's center at 12 give a mean of 9, so (9 - 5) / 20 = .2 and
			// FOV 20.
			Assert.Equal(Mathf.Lerp(17.5f, 30f, (9f - 5f) / (25f - 5f)), Fov, .01f);
			SendPlayer(new PlayerTargetingDataChangedEvent { m_iRePlayer = 0, m_targetingData = { bIsAiming = true } });
			EngineLoop.Step(180);
			// P2's center (12, 1, 0) averaged with the cursor point (0, 0, 4) gives (6, .5, 2),
			// then with the target (6, 1, 0) gives (6, .75, 1); its distance from P1's center (0,
			// 1, 0) is about 6.09, so FOV is about 18.18.
			Vector3 v3ZoomB = ((new Vector3(12f, 1f, 0f) + new Vector3(0f, 0f, 4f)) / 2f + new Vector3(6f, 1f, 0f)) / 2f;
			Assert.Equal(Mathf.Lerp(17.5f, 30f, (Vector3.Distance(Vector3.up, v3ZoomB) - 5f) / (25f - 5f)), Fov, .01f);
		}

		[Fact]
		public void DynamicFollowTargetsPullTheAnchorWhileOnScreenAndListed()
		{
			Build();
			// Only near is expected to pull: the target at 40 is off screen and plain does not
			// auto-follow; 4 × .33 / 2 puts the rig at x = .66.
			Entity near = Spawn(new Vector3(4f, 0f, 0f), true);
			Spawn(new Vector3(40f, 0f, 0f), true);
			Entity plain = Spawn(new Vector3(-4f, 0f, 0f), false);
			EngineLoop.Step(120);
			AssertNear(new Vector3(4f * .33f / 2f, 0f, 0f), Rig);

			// Destroy is immediate in the stubs, so the target is gone for the next 120 frames.
			Object.Destroy(near.gameObject);
			EngineLoop.Step(120);
			AssertNear(Vector3.zero, Rig);

			// Null and empty lists are expected to change nothing; in the third list only plain
			// pulls, mirroring the near case at x = -.66.
			Send(new AddCameraFollowTargetEvent { m_arEntityFollowTargets = null });
			Send(new AddCameraFollowTargetEvent { m_arEntityFollowTargets = new Transform[0] });
			Send(new AddCameraFollowTargetEvent { m_arEntityFollowTargets = new[] { s.CameraParent, null, plain.transform } });
			EngineLoop.Step(120);
			AssertNear(new Vector3(-4f * .33f / 2f, 0f, 0f), Rig);

			Send(new ClearCameraFollowTargetsEvent());
			EngineLoop.Step(120);
			AssertNear(Vector3.zero, Rig);
		}

		[Fact]
		public void FocusOverrideMovesToTheTargetEndsByItselfAndClearsWithANullTransform()
		{
			Build();
			Transform tFocus = CameraScene.NewObject("Focus", null).transform;
			tFocus.position = new Vector3(10f, 0f, 5f);
			Focus(tFocus, 12f, .2f);
			EngineLoop.Step(10);
			// Replays 10 frames of SmoothDamp from the origin at smooth time .2, so it matches
			// only if the controller damps the same way with the same per-frame time step.
			Vector3 v3Expected = Vector3.zero, v3Velocity = Vector3.zero;
			for (int iFrame = 0; iFrame < 10; iFrame++)
				v3Expected = Vector3.SmoothDamp(v3Expected, tFocus.position, ref v3Velocity, .2f);
			AssertNear(v3Expected, Rig);
			// The FOV damps faster (.05), so after 10 frames it is already near 12.
			Assert.InRange(Fov, 11.9f, 12.3f);

			// once within the threshold the override ends: the FOV returns to the distance zoom
			EngineLoop.Step(180);
			AssertNear(tFocus.position, Rig);
			Assert.Equal(17.5f, Fov, .01f);

			Focus(null);
			EngineLoop.Step(180);
			AssertNear(P1.position, Rig);
		}

		[Fact]
		public void FovChangeHoldsUntilItsDurationAClearOrALoadingScreen()
		{
			Build();
			// The test expects 50 frames to fall inside the one-second change and 120 to pass it.
			ChangeFov(22f, 1f);
			AssertFov(22f, 50);
			AssertFov(17.5f, 70);

			ChangeFov(22f);
			AssertFov(22f, 120);
			ChangeFov(0f, _bClear: true);
			AssertFov(17.5f);

			ChangeFov(22f);
			AssertFov(22f);
			// Entering the loading screen drops the held change too.
			GameStateManager.OnGameStateChanged?.Invoke(GameStateManager.GameState.InLoadingScreen);
			AssertFov(17.5f);
		}

		[Fact]
		public void TeleportSnapsTheAnchorUnlessOneSnapIsBlocked()
		{
			Build();
			P1.position = new Vector3(30f, 0f, 0f);
			// The teleport callback is expected to snap the rig at once, without a Step.
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate?.Invoke();
			AssertNear(P1.position, Rig);

			// The block covers one teleport: the next snap is skipped and the one after it snaps
			// again.
			Send(new BlockCameraTeleportEvent());
			P1.position = new Vector3(60f, 0f, 0f);
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate?.Invoke();
			AssertNear(new Vector3(30f, 0f, 0f), Rig);

			P1.position = new Vector3(90f, 0f, 0f);
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate?.Invoke();
			AssertNear(P1.position, Rig);
		}

		[Fact]
		public void ZoomToggleWorksOnlyWithTheWandStowedAndNoOverride()
		{
			Build();
			void Toggle() => SendPlayer(new PlayerToggleZoomEvent());
			void Wand(bool _bActive) => SendPlayer(new PlayerToggleWandEvent { m_bWandActive = _bActive });

			// Before any wand event the toggle does nothing; once the wand is stowed it flips
			// between 10 and 17.5, and drawing the wand ends the zoom.
			Toggle();
			AssertFov(17.5f);
			Wand(false);
			Toggle();
			AssertFov(10f);
			Toggle();
			AssertFov(17.5f);
			Toggle();
			AssertFov(10f);
			Wand(true);
			AssertFov(17.5f);

			Wand(false);
			// A toggle sent during a focus override, or under a held FOV change, is ignored, so
			// clearing leaves the base FOV.
			Focus(P1);
			Toggle();
			Focus(null);
			AssertFov(17.5f);

			ChangeFov(17.5f);
			Toggle();
			ChangeFov(0f, _bClear: true);
			AssertFov(17.5f);
		}

		[Fact]
		public void GroundClampingHoldsTheAnchorAtTheEdgeUntilGroundIsConfirmed()
		{
			Build().CameraController.SetSerializedField("m_bClampPositionToGround", true);
			GameObject goGround = CameraScene.NewObject("Ground", null);
			goGround.layer = CameraScene.GroundLayer;
			goGround.transform.position = new Vector3(0f, -.5f, 0f);
			// A 20 × 1 × 20 box with its top at y = 0 and edges at x = ±10.
			goGround.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
			goGround.SetActive(true);

			// 200 steps of .05 take the player from the origin to x = 10, the ground edge.
			for (int iFrame = 0; iFrame < 200; iFrame++)
			{
				P1.position += new Vector3(.05f, 0f, 0f);
				EngineLoop.Step();
			}
			EngineLoop.Step(60);
			// the first ray ring (3 units ahead) left the ground edge at x = 10
			float fHeldX = Rig.x;
			Assert.InRange(fHeldX, 7f, 8.5f);

			// Scaling x by 3 moves the edge to x = 30; the rig holds for 5 frames, then reaches
			// the player within 180.
			goGround.transform.localScale = new Vector3(3f, 1f, 1f);
			EngineLoop.Step(5);
			Assert.Equal(fHeldX, Rig.x, .001f);
			EngineLoop.Step(180);
			AssertNear(P1.position, Rig);
		}

		[Fact]
		public void LifetimeStatsFramePlayerOneUntilClosed()
		{
			Build();
			ChangeFov(22f);
			// Opening the stats turns P1 to face back, zooms to 5 and shifts the camera .8
			// sideways; closing restores 17.5, not the 22 set before.
			Send(new PlayerLifetimeStatsEvent { m_bLifetimeStatsActive = true });
			AssertNear(Vector3.back, P1.forward);
			AssertFov(5f, 300);
			AssertNear(new Vector3(.8f, 0f, 0f), s.Camera.transform.localPosition);

			Send(new PlayerLifetimeStatsEvent { m_bLifetimeStatsActive = false });
			AssertFov(17.5f, 300);
			AssertNear(Vector3.zero, s.Camera.transform.localPosition);

			// with no controlled entity for player one there is nothing to frame
			EntityPossessionManager.Instance.GetPlayerController(0).CurrentControlledEntity = null;
			EngineLoop.Step();
			Send(new PlayerLifetimeStatsEvent { m_bLifetimeStatsActive = true });
			AssertFov(17.5f);
			AssertNear(Vector3.zero, s.Camera.transform.localPosition);
		}

		[Fact]
		public void PauseHoldsTheAnchorAndTheFov()
		{
			Build();
			// The pause flag is static and the test clears it itself; while paused neither the
			// anchor nor the FOV change moves, and both catch up after 120 frames.
			GameStateManager.bGamePaused = true;
			P1.position = new Vector3(5f, 0f, 0f);
			ChangeFov(22f);
			AssertFov(17.5f);
			AssertNear(Vector3.zero, Rig);

			GameStateManager.bGamePaused = false;
			AssertFov(22f, 120);
			AssertNear(P1.position, Rig);
		}
	}
}

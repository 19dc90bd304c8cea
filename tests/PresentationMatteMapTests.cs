/*
 * Tests three components against a built CameraScene: presentation mode entered and stopped
 * through events, the matte painting background helper driven by a trigger box around the rig, and
 * the map camera controller. Enter and Stop carry two callbacks that append "in" and "out" to
 * m_strLog, so each test checks which callbacks ran and in what order. Helper builds a
 * presentation object with an anchor, a look-at target, FOV 12 and one object to turn toward the
 * camera; Layer and Map build the other fixtures through serialized fields.
 */
using System.Linq;
using CameraSystem.Example;
using ELLEDEX;
using ELLEDEX.CameraSystem.Ingame;
using ELLEDEX.Environment;
using MM.Entities.PossessionSystem;
using MM.InputUtils;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using UnityEngine;
using Xunit;
using L = ELLEDEX.CameraSystem.Ingame.MattePaintingBackgroundHelper.MattePaintingLayerSettings;

namespace CameraSystem.Tests
{
	public class PresentationMatteMapTests : SceneTest
	{
		/// <summary>
		/// Camera parent's rest local position outside presentation mode; Stop is expected to
		/// restore it.
		/// </summary>
		private static readonly Vector3 s_v3ParentLocal = new Vector3(0f, 20f, -20f);
		/// <summary>
		/// xUnit creates a new instance for each test, so the log starts empty in every test.
		/// </summary>
		private string m_strLog = "";

		private void Send(GeneralGameEvent _event) => UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(_event);

		/// <summary>
		/// The first callback appends "in", the second "out"; Stop uses the same pair.
		/// </summary>
		private EnterCameraPresentationModeEvent Enter(GameObject _go) => new EnterCameraPresentationModeEvent(() => m_strLog += "in", () => m_strLog += "out", _go);

		private StopCameraPresentationModeEvent Stop(GameObject _go) => new StopCameraPresentationModeEvent(() => m_strLog += "in", () => m_strLog += "out", _go);

		private static Vector3 Fwd(float _fYaw) => Quaternion.Euler(0f, _fYaw, 0f) * Vector3.forward;

		private static PresentationCameraHelper Helper(Vector3 _v3Position)
		{
			// The anchor sits 4 up and 8 behind the root and the rotated object at (3, 0, 2), both
			// children so they move with it.
			GameObject go = CameraScene.NewObject("Presentation", null);
			go.transform.position = _v3Position;
			Transform tAnchor = CameraScene.NewObject("Anchor", go.transform).transform;
			tAnchor.localPosition = new Vector3(0f, 4f, -8f);
			Transform tObject = CameraScene.NewObject("Object", go.transform).transform;
			tObject.localPosition = new Vector3(3f, 0f, 2f);
			var data = new PresentationCameraData()
				.SetSerializedField("m_tCameraPositionAnchor", tAnchor)
				.SetSerializedField("m_tCameraLookAt", go.transform)
				.SetSerializedField("m_fCameraFOV", 12f)
				.SetSerializedField("m_arRotateTowardsCamera", new[] { tObject });
			// The data is assigned before SetActive(true) activates the object.
			var helper = go.AddComponent<PresentationCameraHelper>().SetSerializedField("m_presentationCameraData", data);
			go.SetActive(true);
			return helper;
		}

		private static Transform Obj(PresentationCameraHelper _helper) => _helper.PresentationCameraData.arRotateTowardsCamera[0];

		[Fact]
		public void PresentationEntersAndStops()
		{
			CameraScene scene = CameraScene.Build();
			Transform tPlayer = scene.Players[0].transform, tRig = scene.CameraController.transform, tParent = scene.CameraParent;
			PresentationCameraHelper helper = Helper(new Vector3(10f, 0f, 0f));
			Transform tObject = Obj(helper), tAnchor = helper.PresentationCameraData.tCameraPositionAnchor;
			tPlayer.position = new Vector3(2f, 0f, 1f);
			EngineLoop.Step();
			// the forced rotation is for edit mode only
			AssertNear(Vector3.forward, helper.transform.forward);
			// A 10 degree local yaw, recorded in qObject so the stop can be checked for restoring
			// it.
			tObject.localRotation = Quaternion.Euler(0f, 10f, 0f);
			Quaternion qObject = tObject.rotation;

			// With no teleport running both callbacks fire during Enter; the rig stays at the
			// player while the parent jumps to the anchor and looks at the helper's root.
			Send(Enter(helper.gameObject));
			Assert.Equal("inout", m_strLog);
			AssertNear(tPlayer.position, tRig.position);
			AssertNear(tAnchor.position, tParent.position);
			AssertNear((helper.transform.position - tAnchor.position).normalized, tParent.forward);
			// The object should face the camera parent on the horizontal plane only, hence y
			// cleared.
			Vector3 v3ToCamera = tParent.position - tObject.position;
			v3ToCamera.y = 0f;
			AssertNear(v3ToCamera.normalized, tObject.forward);
			// Presentation hides the player's visual center and leaves LoadingScreen as the only
			// active rule set.
			Assert.False(scene.Players[0].tVisualCenterAnchor.gameObject.activeSelf);
			Assert.Equal(new[] { ControllerMapRuleSet.LoadingScreen }, RewiredControllerManager.Instance.ActiveRuleSets);
			// A later player move leaves the rig in place; the FOV reaches 12 within 60 frames,
			// checked to one decimal place.
			tPlayer.position = new Vector3(6f, 0f, 0f);
			EngineLoop.Step(60);
			Assert.Equal(12f, scene.Camera.fieldOfView, 1);
			AssertNear(new Vector3(2f, 0f, 1f), tRig.position);
			// the preview rotates the objects again before the stop reverts them
			helper.RotateObjectsTowardsCamera(tParent);

			// Stop fires both callbacks again, returns the parent to rest and restores the
			// recorded rotation despite the preview.
			Send(Stop(helper.gameObject));
			Assert.Equal("inoutinout", m_strLog);
			AssertNear(s_v3ParentLocal, tParent.localPosition);
			AssertNear(Vector3.forward, tParent.localRotation * Vector3.forward);
			AssertNear(qObject * Vector3.forward, tObject.forward);
			Assert.True(scene.Players[0].tVisualCenterAnchor.gameObject.activeSelf);
			Assert.Empty(RewiredControllerManager.Instance.ActiveRuleSets);
			EngineLoop.Step(180);
			AssertNear(tPlayer.position, tRig.position);
		}

		[Fact]
		public void PresentationWaitsForTeleportAndRevertsThePreviousHelper()
		{
			CameraScene scene = CameraScene.Build();
			PresentationCameraHelper first = Helper(new Vector3(10f, 0f, 0f)), second = Helper(new Vector3(-10f, 0f, 5f));
			EngineLoop.Step();
			Quaternion qFirst = Obj(first).rotation;
			// While a teleport is active Enter fires only the first callback and leaves the parent
			// at rest; the teleport callback then fires the second and moves the parent to the
			// anchor.
			EntityPossessionManager.bPlayerTeleportationActive = true;

			Send(Enter(first.gameObject));
			Assert.Equal("in", m_strLog);
			AssertNear(s_v3ParentLocal, scene.CameraParent.localPosition);
			EntityPossessionManager.OnPlayersTeleportedAfterFixedUpdate?.Invoke();
			Assert.Equal("inout", m_strLog);
			AssertNear(first.PresentationCameraData.tCameraPositionAnchor.position, scene.CameraParent.position);

			EntityPossessionManager.bPlayerTeleportationActive = false;
			// Entering a second helper while the first is active restores the first helper's
			// object and moves to the new anchor without adding a second rule set.
			Send(Enter(second.gameObject));
			AssertNear(qFirst * Vector3.forward, Obj(first).forward);
			AssertNear(second.PresentationCameraData.tCameraPositionAnchor.position, scene.CameraParent.position);
			Assert.Single(RewiredControllerManager.Instance.ActiveRuleSets);
		}

		[Fact]
		public void PresentationStopWhenInactiveRunsCallbacksAndEnterWithoutHelperIsIgnored()
		{
			CameraScene scene = CameraScene.Build();
			PresentationCameraHelper helper = Helper(new Vector3(10f, 0f, 0f));
			EngineLoop.Step();
			GameObject go = CameraScene.NewObject("NoHelper", null);

			// Stop on an object without a helper, with no presentation running, still fires both
			// callbacks and sets no rule set.
			Send(Stop(go));
			Assert.Equal("inout", m_strLog);
			Assert.Empty(RewiredControllerManager.Instance.ActiveRuleSets);
			Send(Enter(helper.gameObject));
			// Enter on an object without a helper is ignored entirely: no callbacks, and the
			// parent stays at the first anchor.
			Send(Enter(go));
			Assert.Equal("inoutinout", m_strLog);
			AssertNear(helper.PresentationCameraData.tCameraPositionAnchor.position, scene.CameraParent.position);
		}

		/// <summary>
		/// Starts settings for the given layer, then sets each named field in turn; names must
		/// match the settings' serialized fields.
		/// </summary>
		private static L Layer(L.MattePaintingLayer _eLayer, params (string, object)[] _arFields)
		{
			var settings = new L().SetSerializedField("m_ePaintingLayer", _eLayer);
			foreach ((string strField, object value) in _arFields)
				settings.SetSerializedField(strField, value);
			return settings;
		}

		[Fact]
		public void MatteBackgroundFollowsTheRigInsideTheTrigger()
		{
			CameraScene scene = CameraScene.Build();
			// Linear from (0, 0) to (100, 1) maps x to x / 100; the anchor's expected z scale
			// equals the camera FOV / 100.
			scene.CameraController.SetSerializedField("m_backgroundAnchorZScaleCoopCurve", AnimationCurve.Linear(0f, 0f, 100f, 1f));
			// The layers' original materials, kept for the revert checks.
			Material[] arDefaults = scene.Layers.Select(_layer => _layer.material).ToArray();
			Material matFore = new Material("Fore"), matMorning = new Material("Morning"), matEvening = new Material("Evening");
			GameObject go = CameraScene.NewObject("Matte", null);
			// The 20-unit trigger centered at (3, 0, -2) contains the rig at the origin, whose
			// offset from the helper is (-3, 0, 2).
			go.transform.position = new Vector3(3f, 0f, -2f);
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = Vector3.one * 20f;
			// Foreground gets its own material and offset factors, midground swaps materials by
			// daytime, and background gets neither, so it stays inactive with its default
			// material.
			go.AddComponent<MattePaintingBackgroundHelper>()
				.SetSerializedField("m_genericCollider", go.AddComponent<GenericCollider>())
				.SetSerializedField("m_v3FixedLocalOffset", new Vector3(.1f, .2f, 0f))
				.SetSerializedField("m_fAnchorZoomFactor", 1.5f)
				.SetSerializedField("m_foregroundLayerSettings", Layer(L.MattePaintingLayer.Foreground, ("m_matBackground", matFore),
					("m_fXPositionOffsetFactor", .5f), ("m_fYPositionOffsetFactor", .25f), ("m_v2MaxXPosition", new Vector2(-1f, .6f)), ("m_v2MaxYPosition", new Vector2(-1f, 1f))))
				.SetSerializedField("m_midgroundLayerSettings", Layer(L.MattePaintingLayer.Midground, ("m_bChangeMaterialsByDaytime", true), ("m_matMorning", matMorning), ("m_matEvening", matEvening)))
				.SetSerializedField("m_backgroundLayerSettings", Layer(L.MattePaintingLayer.Background));
			go.SetActive(true);

			EngineLoop.Step(60);
			Assert.Same(matFore, scene.Layers[0].material);
			Assert.Same(matMorning, scene.Layers[1].material);
			Assert.True(scene.Layers[0].gameObject.activeSelf && scene.Layers[1].gameObject.activeSelf);
			Assert.Same(arDefaults[2], scene.Layers[2].material);
			Assert.False(scene.Layers[2].gameObject.activeSelf);
			// Rig offset from the helper (-3, 0, 2): X = min(2 * .5, .6), Y = -3 * -.25.
			AssertNear(new Vector3(.6f + .1f, .75f + .2f, 0f), scene.Layers[0].transform.localPosition);
			// Midground has no offset factors, so it holds only the fixed offset (.1, .2) and
			// keeps z = 10.
			AssertNear(new Vector3(.1f, .2f, 10f), scene.Layers[1].transform.localPosition);
			// The anchor zoom factor 1.5 scales x and y.
			AssertNear(new Vector3(1.5f, 1.5f, scene.Camera.fieldOfView / 100f), scene.BackgroundAnchor.localScale, .001f);

			// Evening changes only the daytime-driven midground material.
			DaytimeManager.s_eActiveDaytime = DaytimeManager.Daytime.EVENING;
			DaytimeManager.s_onDaytimeChangedEvent?.Invoke();
			Assert.Same(matEvening, scene.Layers[1].material);
			Assert.Same(matFore, scene.Layers[0].material);

			// At x = 100 the box (half-size 10) no longer contains the rig, so one step reverts
			// materials, deactivates every layer and resets positions and anchor scale.
			go.transform.position = new Vector3(100f, 0f, 0f);
			EngineLoop.Step();
			Assert.Equal(arDefaults, scene.Layers.Select(_layer => _layer.material));
			Assert.DoesNotContain(scene.Layers, _layer => _layer.gameObject.activeSelf);
			AssertNear(Vector3.zero, scene.Layers[0].transform.localPosition);
			AssertNear(new Vector3(0f, 0f, 10f), scene.Layers[1].transform.localPosition);
			AssertNear(Vector3.one, scene.BackgroundAnchor.localScale);

			// outside the trigger a daytime change leaves the reverted materials alone
			DaytimeManager.s_onDaytimeChangedEvent?.Invoke();
			Assert.Equal(arDefaults, scene.Layers.Select(_layer => _layer.material));
		}

		private static Transform Map(Vector3 _v3Position)
		{
			GameObject go = CameraScene.NewObject("Map", null);
			go.transform.SetPositionAndRotation(_v3Position, Quaternion.Euler(0f, 30f, 0f));
			go.AddComponent<MapCameraController>();
			go.SetActive(true);
			return go.transform;
		}

		[Fact]
		public void MapCameraTakesTheRigYawThenFollowsIt()
		{
			CameraScene scene = CameraScene.Build();
			Transform tMap = Map(new Vector3(0f, 50f, 0f));
			EngineLoop.Step();
			// After one step the rig has taken the map's yaw of 30.
			AssertNear(Fwd(30f), scene.CameraController.transform.forward);
			scene.Players[0].transform.position = new Vector3(5f, 0f, 2f);
			EngineLoop.Step(10);
			// The map is expected where the rig stood before the last step, so it trails the rig
			// by up to a frame.
			Vector3 v3Rig = scene.CameraController.transform.position;
			EngineLoop.Step();
			AssertNear(v3Rig, tMap.position);
		}

		[Fact]
		public void MapCameraStaysStillWithoutCameraController()
		{
			// Only a CoreSceneInitializer, with no camera scene built; the map must stay where it
			// was placed for 5 frames.
			CameraScene.NewObject("Init", null).AddComponent<CoreSceneInitializer>().gameObject.SetActive(true);
			Transform tMap = Map(new Vector3(1f, 2f, 3f));
			EngineLoop.Step(5);
			AssertNear(new Vector3(1f, 2f, 3f), tMap.position);
		}
	}
}

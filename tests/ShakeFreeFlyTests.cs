/*
 * Drives the camera shake and the free-fly controller through a built camera scene frame by frame,
 * and checks rig and camera transforms against values worked out in the test. Each test builds its
 * own scene, either directly or through Fly, which turns the controller, sets the move
 * acceleration to 6, steps ten frames and then enables free fly. Keys and the mouse are set on
 * Input and are read on the next EngineLoop.Step. Ramp and Speed turn the 1/60 frame step into
 * expected distances and speeds.
 */
using System;
using System.IO;
using CameraSystem.Example;
using ELLEDEX.CameraSystem.Ingame;
using ELLEDEX.Entities.SubComponents;
using MM.GameState;
using UnityEngine;
using WelroRix.Unity;
using Xunit;

namespace CameraSystem.Tests
{
	public class ShakeFreeFlyTests : SceneTest
	{
		private CameraScene m_scene;
		private Transform Rig => m_scene.CameraController.transform;

		[Fact]
		public void ShakeStaysWithinTheFallingMagnitudeAndEndsAtZero()
		{
			m_scene = CameraScene.Build();
			Transform t = m_scene.CameraShake.transform;
			var v3Mag = new Vector3(2f, 1f, 0f);
			// Weight falls linearly from 1 at the start to 0.2 at one second, so at t = 0.5 the x
			// bound is 2 × 0.6 = 1.2.
			AnimationCurve curve = AnimationCurve.Linear(0f, 1f, 1f, .2f);
			EngineLoop.Step(60);
			float fStart = Time.time;
			m_scene.CameraShake.Shake(new CameraShakeData(1f, v3Mag, curve));
			float fMaxRatio = 0f;
			for (int i = 0; i < 59; i++)
			{
				EngineLoop.Step();
				float f = curve.Evaluate(Time.time - fStart);
				Vector3 p = t.localPosition;
				// The 1e-4 slack absorbs float error when the offset sits right at the bound.
				Assert.InRange(Mathf.Abs(p.x), 0f, v3Mag.x * f + 1e-4f);
				Assert.InRange(Mathf.Abs(p.y), 0f, v3Mag.y * f + 1e-4f);
				Assert.Equal(0f, p.z);
				if (i < 20)
					fMaxRatio = Mathf.Max(fMaxRatio, Mathf.Abs(p.x) / (v3Mag.x * f));
			}
			Assert.True(fMaxRatio > .3f);
			EngineLoop.Step();
			// On the 60th frame the one-second shake has ended, and the offset must be exactly
			// zero.
			AssertNear(Vector3.zero, t.localPosition, 0f);
		}

		[Fact]
		public void DamageEventShakesPauseHoldsItAndDisablingResets()
		{
			m_scene = CameraScene.Build();
			Transform t = m_scene.CameraShake.transform;
			EntityFXComponent.s_onPlayerCameraShakeEvent?.Invoke();
			EngineLoop.Step();
			Vector3 p = t.localPosition;
			Vector3 m = m_scene.CameraShake.PlayerTakeDamageCamShakeData.v3GetMagnitude(Time.time);
			// One frame after the damage event, x must have moved but stay within the damage
			// shake's magnitude at that time, and z stays flat.
			Assert.True(p.x != 0f && Mathf.Abs(p.x) <= m.x && Mathf.Abs(p.y) <= m.y && p.z == 0f, p.ToString());

			GameStateManager.GamePauseStateChangedEvent?.Invoke(true);
			EngineLoop.Step(5);
			// While paused, the offset is held exactly over five frames; after unpausing, it moves
			// again.
			AssertNear(p, t.localPosition, 0f);
			GameStateManager.GamePauseStateChangedEvent?.Invoke(false);
			EngineLoop.Step();
			Assert.NotEqual(p, t.localPosition);

			m_scene.CameraShake.enabled = false;
			// Disabling the component zeroes the offset at once, with no frame stepped.
			AssertNear(Vector3.zero, t.localPosition, 0f);
		}

		[Fact]
		public void SecondShakeReplacesTheFirstAndLogsAnError()
		{
			m_scene = CameraScene.Build();
			var err = new StringWriter();
			TextWriter old = Console.Error;
			// Console.Error is captured so the error logged by the second AddComponent can be
			// read; the finally block restores it even if AddComponent throws.
			Console.SetError(err);
			CameraShake second;
			try { second = CameraScene.NewObject("CameraShake2", m_scene.CameraParent).AddComponent<CameraShake>(); }
			finally { Console.SetError(old); }

			Assert.Contains("already exists", err.ToString());
			// Unity's overloaded == reports the first shake's destroyed object as null.
			Assert.True(m_scene.CameraShake.gameObject == null);
			// Each event must hold exactly one handler, bound to the second shake.
			Assert.Same(second, Assert.Single(EntityFXComponent.s_onPlayerCameraShakeEvent.GetInvocationList()).Target);
			Assert.Same(second, Assert.Single(GameStateManager.GamePauseStateChangedEvent.GetInvocationList()).Target);
		}

		[Fact]
		public void FreeFlyTakesOverAndArrowsFlyOnTheGroundAlongTheView()
		{
			m_scene = CameraScene.Build();
			EngineLoop.Step();
			Assert.False(m_scene.FreeFly.enabled);
			Assert.False(Marker().activeSelf);
			Fly();
			Assert.False(m_scene.CameraController.enabled);

			Vector3 v3Start = Rig.position, v3Fwd = m_scene.Camera.transform.forward;
			// The forward is flattened before normalizing, so UpArrow keeps the rig at its height.
			v3Fwd.y = 0f;
			Input.PressKey(KeyCode.UpArrow);
			EngineLoop.Step(30);
			// Ramp(30, 6, 10) is about 0.775 units, since speed grows 0.1 per frame and never
			// reaches 10.
			AssertNear(v3Start + v3Fwd.normalized * Ramp(30, 6f, 10f), Rig.position);

			Press(KeyCode.Plus);
			Assert.Equal(15f, Speed(), 2);
			Press(KeyCode.Minus);
			Assert.Equal(10f, Speed(), 2);
		}

		[Fact]
		public void MiddleMouseFliesAlongTheFullViewAndTurnsTheCamera()
		{
			Fly();
			Transform tCam = m_scene.Camera.transform;
			Vector3 v3Start = Rig.position, v3Fwd = tCam.forward;
			Input.PressMouseButton(2);
			Input.PressKey(KeyCode.UpArrow);
			EngineLoop.Step(30);
			// With the middle mouse held, the move follows the unflattened forward, climbing or
			// sinking with the view.
			AssertNear(v3Start + v3Fwd * Ramp(30, 6f, 10f), Rig.position);

			Quaternion q = tCam.rotation;
			Input.mousePosition = new Vector3(108f, 0f, 0f);
			EngineLoop.Step();
			// 108 / 1080 / 60 × 5 × 360 works out to 3 degrees of yaw for one frame.
			AssertNear(Quaternion.Euler(0f, 108f / 1080f / 60f * 5f * 360f, 0f) * q * Vector3.forward, tCam.forward, 1e-3f);
		}

		[Fact]
		public void LookAtModeTurnsTheRigAimsAtPlayerOneAndDisableRestores()
		{
			Fly();
			Transform tCam = m_scene.Camera.transform;
			GameObject goMarker = Marker();
			Vector3 v3Rig = Rig.position, v3Cam = tCam.position;
			Quaternion qRig = Rig.rotation, qCam = tCam.rotation;
			float fFov = m_scene.Camera.fieldOfView;

			Press(KeyCode.F8);
			Input.PressKey(KeyCode.LeftArrow);
			EngineLoop.Step(60);
			Input.ReleaseKey(KeyCode.LeftArrow);
			// Sixty frames of LeftArrow in look-at mode turn the rig 10 degrees about the vertical
			// axis.
			AssertNear(qRig * Quaternion.Euler(0f, 10f, 0f) * Vector3.forward, Rig.forward, 1e-3f);

			Input.PressKey(KeyCode.Keypad9);
			EngineLoop.Step(30);
			// Ramp(30, 20, 5) hits the cap of 5 at frame 15, lifting the target about 1.92 units
			// above player one.
			Vector3 v3Target = m_scene.Players[0].transform.position + Vector3.up * Ramp(30, 20f, 5f);
			Assert.True(goMarker.activeSelf);
			AssertNear(v3Target, goMarker.transform.position);
			AssertNear((v3Target - tCam.position).normalized, tCam.forward, 1e-3f);

			Press(KeyCode.F6);
			Assert.False(Cursor.visible || goMarker.activeSelf);
			Press(KeyCode.F6);
			Assert.True(Cursor.visible && goMarker.activeSelf);

			Assert.Equal(fFov, m_scene.Camera.fieldOfView);
			// The FOV field is static, so setting it affects the live camera on the next frame.
			FreeFlyCameraController.s_fFOV = 40f;
			EngineLoop.Step();
			Assert.Equal(40f, m_scene.Camera.fieldOfView);

			m_scene.FreeFly.Disable();
			Assert.True(m_scene.CameraController.enabled && !m_scene.FreeFly.enabled && !goMarker.activeSelf);
			AssertNear(v3Rig, Rig.position);
			AssertNear(qRig * Vector3.forward, Rig.forward);
			AssertNear(v3Cam, tCam.position);
			AssertNear(qCam * Vector3.forward, tCam.forward);
			Assert.Equal(fFov, m_scene.Camera.fieldOfView);
		}

		[Fact]
		public void KeepDistanceFollowsPlayerOneAtItsOffset()
		{
			Fly();
			Transform tPlayer = m_scene.Players[0].transform;
			var v3Offset = new Vector3(2f, 5f, -3f);
			Rig.position = tPlayer.position + v3Offset;
			m_scene.FreeFly.ToggleKeepDistanceToPlayer();
			for (int i = 0; i < 60; i++)
			{
				tPlayer.position += new Vector3(.05f, 0f, .05f);
				EngineLoop.Step();
			}
			EngineLoop.Step(120);
			AssertNear(tPlayer.position + v3Offset, Rig.position);
		}

		private void Fly()
		{
			// ??= reuses a scene the test has already built, and builds one only when none exists.
			m_scene ??= CameraScene.Build();
			m_scene.CameraController.SetCameraControllerRotation(30f);
			// An acceleration of 6 is what the Ramp(…, 6f, 10f) expectations assume.
			m_scene.FreeFly.SetSerializedField("m_fMoveAcceleration", 6f);
			EngineLoop.Step(10);
			m_scene.FreeFly.Enable();
		}

		private GameObject Marker()
		{
			Transform r = Rig;
			int i = 0;
			// If no child is named LookAtTarget, GetChild runs past the last index and throws.
			while (r.GetChild(i).name != "LookAtTarget")
				i++;
			return r.GetChild(i).gameObject;
		}

		private static void Press(KeyCode _key)
		{
			Input.PressKey(_key);
			EngineLoop.Step();
			Input.ReleaseKey(_key);
		}

		private float Speed()
		{
			// The first 120 frames let the speed reach its cap; the next 60 frames are one second,
			// so the distance returned equals units per second.
			EngineLoop.Step(120);
			Vector3 p = Rig.position;
			EngineLoop.Step(60);
			return Vector3.Distance(p, Rig.position);
		}

		private static float Ramp(int _iFrames, float _fAcceleration, float _fTop)
		{
			float v = 0f, d = 0f;
			for (int i = 0; i < _iFrames; i++)
			{
				// Each frame adds acceleration/60 to the speed, capped at _fTop, then adds
				// speed/60 to the distance.
				v = Mathf.Min(v + _fAcceleration / 60f, _fTop);
				d += v / 60f;
			}
			return d;
		}
	}
}

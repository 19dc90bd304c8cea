using System;
using ELLEDEX.Environment;
using MM.Entities.PossessionSystem;
using MM.GameState;
using WelroRix.Unity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraSystem.Tests
{
	/// <summary>
	/// Each test starts from an empty stand-in scene and the game's static state at rest, since
	/// the camera and the game keep static state.
	/// </summary>
	public abstract class SceneTest : IDisposable
	{
		protected SceneTest()
		{
			EngineLoop.Reset();
			GameStateManager.bGamePaused = false;
			EntityPossessionManager.bPlayerTeleportationActive = false;
			CameraShake.bDisabled = false;
			DaytimeManager.s_eActiveDaytime = DaytimeManager.Daytime.MORNING;
		}

		public void Dispose()
		{
			EngineLoop.Reset();
		}

		protected static void AssertNear(Vector3 _v3Expected, Vector3 _v3Actual, float _fTolerance = .01f)
		{
			Assert.True(Vector3.Distance(_v3Expected, _v3Actual) <= _fTolerance, $"expected {_v3Expected}, was {_v3Actual}");
		}
	}
}

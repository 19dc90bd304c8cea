/*
 * Checks that the rig lags more than one unit behind a player walking .1 by .05 per frame for 60
 * frames, then reaches the player within 180 more frames.
 */
using CameraSystem.Example;
using UnityEngine;
using Xunit;

namespace CameraSystem.Tests
{
	public class FollowTests : SceneTest
	{
		[Fact]
		public void RigEndsAtThePlayerAfterThePlayerWalked()
		{
			CameraScene scene = CameraScene.Build();
			Transform tPlayer = scene.Players[0].transform;

			for (int iFrame = 0; iFrame < 60; iFrame++)
			{
				tPlayer.position += new Vector3(.1f, 0f, .05f);
				EngineLoop.Step();
			}
			Assert.True(Vector3.Distance(tPlayer.position, scene.CameraController.transform.position) > 1f);

			EngineLoop.Step(180);
			AssertNear(tPlayer.position, scene.CameraController.transform.position);
		}
	}
}

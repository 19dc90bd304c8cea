using System;
using System.Globalization;
using UnityEngine;

namespace CameraSystem.Example
{
	/// <summary>
	/// Starts the core scene and lets player one walk for two seconds while the camera follows.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			CameraScene scene = CameraScene.Build();
			Transform tPlayer = scene.Players[0].transform;
			const float fDeltaTime = 1f / 60f;

			for (int iFrame = 1; iFrame <= 120; iFrame++)
			{
				tPlayer.position += new Vector3(3f, 0f, 1.5f) * fDeltaTime;
				EngineLoop.Step(1, fDeltaTime);
				if (iFrame % 15 == 0)
				{
					Console.WriteLine($"t={Time.time:F2}s player {tPlayer.position} rig {scene.CameraController.transform.position} FOV {scene.Camera.fieldOfView:F2}");
				}
			}

			for (int iFrame = 0; iFrame < 120; iFrame++)
			{
				EngineLoop.Step(1, fDeltaTime);
			}
			Console.WriteLine($"player stopped at {tPlayer.position}; after 2 s more the rig is at {scene.CameraController.transform.position}");
		}
	}
}

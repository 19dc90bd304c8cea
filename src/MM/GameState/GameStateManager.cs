using System;

namespace MM.GameState
{
	/// <summary>
	/// The game's state and pause flag; the rest of the game raises the changes.
	/// </summary>
	public static class GameStateManager
	{
		public enum GameState
		{
			InLoadingScreen,
		}

		public static bool bGamePaused;
		public static Action<GameState> OnGameStateChanged;
		public static Action<bool> GamePauseStateChangedEvent;
	}
}

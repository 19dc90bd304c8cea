using System;

namespace MM.LoadingScreenSystem
{
	public enum TransitionType
	{
		Standard,
	}

	/// <summary>
	/// Covers the screen during transitions. There is no screen to draw here, so each fade is done
	/// at once and its callbacks run in order.
	/// </summary>
	public static class LoadingScreen
	{
		public static void RequestFadeIn(TransitionType _eTransitionType, Action _onFadedIn)
		{
			_onFadedIn?.Invoke();
		}

		public static void RequestFadeOut(TransitionType _eTransitionType, Action _onFadedOut)
		{
			_onFadedOut?.Invoke();
		}

		/// <summary>
		/// Fades in, then, with _bFadeOut, fades out again.
		/// </summary>
		public static void RequestTransition(TransitionType _eTransitionType, bool _bFadeOut, Action _onFadedIn, Action _onFadedOut)
		{
			RequestFadeIn(_eTransitionType, _onFadedIn);
			if (_bFadeOut)
				RequestFadeOut(_eTransitionType, _onFadedOut);
		}
	}
}

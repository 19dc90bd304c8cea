using System;

namespace ELLEDEX.Environment
{
	/// <summary>
	/// The active daytime; the rest of the game sets it and raises the change.
	/// </summary>
	public static class DaytimeManager
	{
		public enum Daytime
		{
			MORNING,
			NOON,
			EVENING,
			MIDNIGHT,
		}

		public static Daytime s_eActiveDaytime;
		public static Action s_onDaytimeChangedEvent;
	}
}

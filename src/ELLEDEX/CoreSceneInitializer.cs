using WelroRix.Unity;

namespace ELLEDEX
{
	/// <summary>
	/// The core scene's start: initializes its listed systems (the CameraController among them) in
	/// order, then tells the scripts that wait for it.
	/// </summary>
	public class CoreSceneInitializer : OrderedInitializer<CoreSceneInitializer>
	{
	}
}

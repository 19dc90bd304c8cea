using UnityEngine;

namespace WelroRix.Singletons
{
    /// <summary>
    /// One live instance per type, reachable through Instance. The component registers itself
    /// with CreateInstance (managers from Awake, the CameraController from OrderedAwake) and is
    /// unregistered when destroyed.
    /// </summary>
    public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
    {
        public static T Instance { get; private set; }

        protected void CreateInstance()
        {
            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}

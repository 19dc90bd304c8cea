using System;
using System.Collections.Generic;
using WelroRix.Singletons;

namespace WelroRix.Unity.EventManager
{
    /// <summary>
    /// Base of the game-wide events sent through UnityEventManager&lt;GeneralGameEvent&gt;.
    /// </summary>
    public abstract class GeneralGameEvent
    {
    }

    /// <summary>
    /// Event hub for one family of events: listeners are kept by the event's exact type.
    /// </summary>
    public class UnityEventManager<T> : MonoBehaviourSingleton<UnityEventManager<T>> where T : class
    {
        private readonly Dictionary<Type, Action<T>> m_dicListeners = new Dictionary<Type, Action<T>>();

        private void Awake()
        {
            this.CreateInstance();
        }

        public void AddListener<TEvent>(Action<TEvent> _listener) where TEvent : T
        {
            this.m_dicListeners.TryGetValue(typeof(TEvent), out Action<T> listeners);
            this.m_dicListeners[typeof(TEvent)] = listeners + (_event => _listener((TEvent)_event));
        }

        public void TriggerEvent(T _event)
        {
            if (this.m_dicListeners.TryGetValue(_event.GetType(), out Action<T> listeners))
                listeners(_event);
        }
    }
}

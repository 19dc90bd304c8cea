using System;
using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Runs OrderedAwake on its initializables one after another, each waiting for the previous
    /// one's callback, then OrderedStart the same way.
    /// </summary>
    public abstract class OrderedInitializer : MonoBehaviour
    {
        public delegate void InitializationCallback();

        [SerializeField]
        private MonoBehaviour[] m_arInitializables = null;

        private void Start()
        {
            this.Initialize(0, _bStart: false);
        }

        private void Initialize(int _iIndex, bool _bStart)
        {
            if (_iIndex < this.m_arInitializables.Length)
            {
                var initializable = (IOrderedInitializable)this.m_arInitializables[_iIndex];
                InitializationCallback onFinished = () => this.Initialize(_iIndex + 1, _bStart);
                if (_bStart)
                    initializable.OrderedStart(onFinished);
                else
                    initializable.OrderedAwake(onFinished);
            }
            else if (!_bStart)
            {
                this.Initialize(0, _bStart: true);
            }
            else
            {
                this.OnInitialized();
            }
        }

        protected abstract void OnInitialized();
    }

    /// <summary>
    /// Lets other scripts wait until the initializer of type T has finished.
    /// </summary>
    public abstract class OrderedInitializer<T> : OrderedInitializer where T : OrderedInitializer<T>
    {
        private static bool s_bInitialized;
        private static Action s_onInitialized;

        /// <summary>
        /// Calls the listener once the initializer has finished, at once if it already has.
        /// </summary>
        public static void AddInitializedListener(Action _callback)
        {
            if (s_bInitialized)
                _callback?.Invoke();
            else
                s_onInitialized += _callback;
        }

        protected override void OnInitialized()
        {
            s_bInitialized = true;
            Action onInitialized = s_onInitialized;
            s_onInitialized = null;
            onInitialized?.Invoke();
        }

        private void OnDestroy()
        {
            s_bInitialized = false;
            s_onInitialized = null;
        }
    }
}

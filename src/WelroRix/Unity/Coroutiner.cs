using System.Collections;
using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Runs coroutines for code that is no MonoBehaviour or must outlive its caller, on one shared
    /// runner object.
    /// </summary>
    public static class Coroutiner
    {
        private class CoroutinerRunner : MonoBehaviour { }

        private static CoroutinerRunner s_runner;

        /// <summary>
        /// Starts the routine and keeps it in the reference; with _bStopRunning, the routine held
        /// there before is stopped first.
        /// </summary>
        public static void StartCoroutineRef(ref IEnumerator _routineRef, IEnumerator _routine, bool _bStopRunning)
        {
            if (s_runner == null)
                s_runner = new GameObject("Coroutiner").AddComponent<CoroutinerRunner>();

            if (_bStopRunning && _routineRef != null)
                s_runner.StopCoroutine(_routineRef);

            _routineRef = _routine;
            s_runner.StartCoroutine(_routine);
        }
    }
}

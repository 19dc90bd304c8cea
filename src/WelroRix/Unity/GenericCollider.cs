using UnityEngine;

namespace WelroRix.Unity
{
    /// <summary>
    /// Marks the collider whose trigger messages a helper on the same object listens to.
    /// </summary>
    public class GenericCollider : MonoBehaviour
    {
    }
}

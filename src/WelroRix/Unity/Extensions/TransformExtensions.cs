using UnityEngine;

namespace WelroRix.Unity.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Searches the children, depth first, for one with the given name; null when none has it.
        /// </summary>
        public static Transform tFindChildByName(this Transform _tParent, string _strName)
        {
            for (int iChild = 0; iChild < _tParent.childCount; iChild++)
            {
                Transform tChild = _tParent.GetChild(iChild);
                if (tChild.name == _strName)
                    return tChild;

                Transform tFound = tChild.tFindChildByName(_strName);
                if (tFound != null)
                    return tFound;
            }

            return null;
        }
    }
}

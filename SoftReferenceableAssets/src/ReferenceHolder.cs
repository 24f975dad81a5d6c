using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoftReferenceableAssets
{
    /// <summary>
    /// Holds references for its game object and releases all of them when the object is destroyed.
    /// </summary>
    public class ReferenceHolder : MonoBehaviour, IReferenceHolder
    {
        private readonly List<Action> m_releases = new List<Action>();

        public void HoldReferenceTo<T>(SoftReference<T> reference) where T : UnityEngine.Object
        {
            reference.Load();
            m_releases.Add(reference.Release);
        }

        private void OnDestroy()
        {
            foreach (var release in m_releases)
            {
                release();
            }

            m_releases.Clear();
        }
    }
}

using System;
using UnityEngine;

namespace SoftReferenceableAssets
{
    /// <summary>
    /// A counted reference to an asset that is loaded while anyone holds it and unloaded when the
    /// last holder releases it.
    /// </summary>
    public class SoftReference<T> where T : UnityEngine.Object
    {
        private readonly Func<T> m_loader;
        private T m_asset;

        public SoftReference(Func<T> loader)
        {
            m_loader = loader ?? throw new ArgumentNullException(nameof(loader));
        }

        public T Asset => m_asset;
        public bool IsLoaded => m_asset != null;
        public int ReferenceCount { get; private set; }

        /// <summary>
        /// Takes one reference, loading the asset if it was not loaded.
        /// </summary>
        public void Load()
        {
            if (ReferenceCount++ == 0)
            {
                m_asset = m_loader();
            }
        }

        /// <summary>
        /// Gives up one reference; the asset is unloaded when none is left.
        /// </summary>
        public void Release()
        {
            if (ReferenceCount <= 0)
            {
                Debug.LogError("Released a soft reference that holds no reference!");
                return;
            }

            if (--ReferenceCount == 0)
            {
                m_asset = null;
            }
        }
    }
}

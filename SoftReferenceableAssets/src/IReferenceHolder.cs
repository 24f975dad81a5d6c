namespace SoftReferenceableAssets
{
    /// <summary>
    /// Keeps references to assets alive for as long as it exists.
    /// </summary>
    public interface IReferenceHolder
    {
        void HoldReferenceTo<T>(SoftReference<T> reference) where T : UnityEngine.Object;
    }
}

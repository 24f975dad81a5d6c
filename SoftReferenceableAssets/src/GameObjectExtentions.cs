using UnityEngine;

namespace SoftReferenceableAssets
{
    public static class GameObjectExtentions
    {
        /// <summary>
        /// Tries to grab a reference to the provided asset and 
        /// deallocates its within the SoftRef.
        /// </summary>
        /// <param name="instance">The instance to transfer this asset's reference to</param>
        /// <param name="asset">The reference to trasnfer the asset over from</param>
        public static void TransferReference(
            this GameObject instance,
            SoftReference<GameObject> asset
        )
        {
            var referenceHolder = instance.GetReferenceHolder();
            if (referenceHolder != null)
            {
                // The holder takes its own reference first, so the release below cannot drop the
                // count to zero while this object still needs the asset.
                referenceHolder.HoldReferenceTo(asset);
            }

            // Runs even when no holder was found or added, so the caller's reference is always
            // given up; in that case nothing keeps the asset alive for this object.
            asset.Release();
        }

        /// <summary>
        /// Unlike TransferReference, the caller keeps its reference and must still release it.
        /// </summary>
        public static void HoldReferenceTo(
            this GameObject instance,
            SoftReference<GameObject> asset
        )
        {
            var referenceHolder = instance.GetReferenceHolder();
            if (referenceHolder != null)
            {
                referenceHolder.HoldReferenceTo(asset);
            }
        }

        /// <summary>
        /// Tries to get an existing reference holder from instance.
        /// If none exists, one is made instead. If adding 
        /// one fails, null is returned.
        /// </summary>
        public static IReferenceHolder GetReferenceHolder(this GameObject instance)
        {
            // Any existing IReferenceHolder is reused, not only ReferenceHolder, so one object
            // never gets a second holder.
            if (instance.TryGetComponent(out IReferenceHolder referenceHolder))
            {
                return referenceHolder;
            }

            var addedReferenceHolder = instance.AddComponent<ReferenceHolder>();
            if (addedReferenceHolder == null)
            {
                Debug.LogError("Failed to get or add reference holder!");
                return null;
            }

            return addedReferenceHolder;
        }
    }
}

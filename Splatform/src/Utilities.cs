using UnityEngine;

namespace Splatform
{
    public static class Utilities
    {
        public const int c_AddressSize = 8;

        /// <summary>
        ///     Destroys the texture if there is one and leaves the reference null.
        /// </summary>
        public static void DestroyTextureIfNecessary(ref Texture2D texture)
        {
            if (texture != null)
            {
                Object.Destroy(texture);
            }

            texture = null;
        }
    }
}

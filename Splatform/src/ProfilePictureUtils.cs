using System;

namespace Splatform
{
    /// <summary>
    /// Picks a picture size from an ascending list of supported resolutions.
    /// </summary>
    public static class ProfilePictureUtils
    {
        /// <summary>
        ///     Given a platform provider's list of profile picture resolutions and a requested resolution, pick the proper
        ///     resolution based off of the platform's desired behaviors
        /// </summary>
        /// <param name="requestedResolution">Requested resolution within a platform.</param>
        /// <param name="supportedResolutionsOrdered">A list of resolutions ordered from smallest to largest.</param>
        /// <returns>The smallest supported resolution not below the requested one, or the largest supported resolution.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the input list of resolutions is null.</exception>
        public static uint GetAppropriateResolution(uint requestedResolution, uint[] supportedResolutionsOrdered)
        {
            // An empty array is not guarded and throws IndexOutOfRangeException.
            if (supportedResolutionsOrdered == null)
            {
                throw new ArgumentNullException(nameof(supportedResolutionsOrdered));
            }

            //Given our ordered input array we'll find the smallest image larger than that resolution!
            for (int i = 0; i < supportedResolutionsOrdered.Length - 1; i++)
            {
                if (requestedResolution <= supportedResolutionsOrdered[i])
                {
                    return supportedResolutionsOrdered[i];
                }
            }

            return supportedResolutionsOrdered[supportedResolutionsOrdered.Length - 1];
        }
    }
}

using System;

namespace Splatform
{
    /// <summary>
    ///     Represents the platform that the game is running on, such as Epic or iOS.
    /// </summary>
    public struct Platform : IEquatable<Platform>, IEquatable<string>
    {
        /// <summary>
        ///     Size of this type.
        /// </summary>
        public const int c_SizeOf = sizeof(ulong); // 8

        /// <summary>
        ///     Name of the platform.
        /// </summary>
        readonly string m_platform;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="platformName">
        ///     Name of the platform that the game is running on. A null or empty name yields <see cref="Unknown" />.
        /// </param>
        public Platform(string platformName)
        {
            // Null and empty names both store null, so Platform("") equals Unknown and
            // default(Platform).
            if (String.IsNullOrEmpty(platformName))
            {
                m_platform = null;
            }
            else
            {
                m_platform = platformName;
            }
        }

        /// <summary>
        ///     Sentinel value used to represent an unknown platform.
        /// </summary>
        public static Platform Unknown => new Platform();

        /// <summary>
        ///     Returns whether the platform has a name associated with it. A Platform that does not have a name is always equal to
        ///     <see cref="Unknown" />.
        /// </summary>
        public bool IsValid => m_platform != null;

        /// <summary>
        ///     Determine whether the specified object is equal to the current <see cref="Platform" />. Both
        ///     <see cref="Platform" /> instances and platform name strings are compared.
        /// </summary>
        /// <param name="obj">The object to compare with the current <see cref="Platform" />.</param>
        /// <returns>
        ///     <c>true</c> if the specified object is equal to the current
        ///     <see cref="Platform" />; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Matches a Platform or a raw name string. Any other type, including null, is unequal.
            if (obj is Platform other && Equals(other))
            {
                return true;
            }

            if (obj is string otherString)
            {
                return Equals(otherString);
            }

            return false;
        }

        /// <summary>
        ///     Implementing anyway, although LHS and RHS will be swapped.
        /// </summary>
        public bool Equals(string other)
        {
            return m_platform == other;
        }

        /// <summary>
        ///     Implements <see cref="IEquatable{Platform}" /> interface, allowing us to compare two Platform instances for
        ///     equality. Determine whether the specified <see cref="Platform" /> is equal to the current <see cref="Platform" />.
        /// </summary>
        /// <param name="other">The <see cref="Platform" /> to compare with the current <see cref="Platform" />.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="Platform" /> is equal to the current <see cref="Platform" />; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool Equals(Platform other)
        {
            return m_platform == other.m_platform;
        }

        /// <summary>
        ///     Implements <see cref="IEquatable{Platform}" /> interface, allowing us to compare two Platform instances for
        ///     equality. Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Platform" />.</returns>
        public override int GetHashCode()
        {
            // The hash depends only on the name, so it stays consistent with Equals. Unknown
            // hashes the same as any other Unknown instance.
            return HashCode.Combine(m_platform?.GetHashCode() ?? 0);
        }

        public static bool operator ==(Platform lhs, Platform rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Platform lhs, Platform rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Only Platform == string is defined. string == Platform has no overload, which is why
        /// comparisons against a string must keep the Platform on the left.
        /// </summary>
        public static bool operator ==(Platform lhs, string rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Platform lhs, string rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        ///     Implements string conversion support such as string interpolation.
        /// </summary>
        /// <returns>A string that represents the current <see cref="Platform" />.</returns>
        public override string ToString()
        {
            // Unknown prints as "", which is the same text as Platform("") even though the two
            // differ in how they were constructed.
            if (m_platform == null)
            {
                return "";
            }

            return m_platform;
        }
    }
}

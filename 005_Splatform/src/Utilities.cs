using UnityEngine;

namespace Splatform
{
    public static class Utilities
    {
        public const int c_AddressSize = 8;
    }
}

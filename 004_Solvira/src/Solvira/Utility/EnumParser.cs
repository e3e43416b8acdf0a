using System;

namespace Solvira.Utility
{
    public static class EnumParser
    {
        /// <summary>
        /// Parses a member name in any letter case; gives the fallback for a null or unknown name.
        /// </summary>
        public static T Parse<T>(string value, T fallback) where T : struct, Enum
        {
            return Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : fallback;
        }
    }
}

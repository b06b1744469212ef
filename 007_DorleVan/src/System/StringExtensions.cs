using System;

namespace System
{
    public static class StringExtensions
    {
        #region ReplaceChar

        /// <summary>
        /// A string extension to ReplaceChar
        /// </summary>
        /// <param name="this">The this string.</param>
        /// <param name="newChar">The new char.</param>
        /// <param name="charIndex">Index of the character.</param>
        public static string ReplaceChar(this string @this, char newChar, int charIndex)
        {
            var sb = new System.Text.StringBuilder(@this);
            // Throws ArgumentOutOfRangeException unless charIndex is in 0..Length-1. A null string
            // is treated as empty, so every index throws.
            sb[charIndex] = newChar;
            return sb.ToString();
        }

        #endregion
    }
}

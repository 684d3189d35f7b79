using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Argument checks shared by the object model.
    /// </summary>
    public static class ValueUtility
    {
        /// <summary>
        /// Gets whether the text is neither null nor empty.
        /// </summary>
        public static bool IsNotEmptyOrNullString(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when the value is null.
        /// </summary>
        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Gets whether the text is null or empty.
        /// </summary>
        public static bool IsEmptyOrNullString(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}

using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Argument checks shared by the object model.
    /// </summary>
    public static class ValueUtility
    {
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
    }
}

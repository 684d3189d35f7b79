using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// Tells which public properties of a wrapped object changed during an edit: BeginEdit takes
    /// a snapshot of their values, GetModifiedValues compares against it, EndEdit drops it.
    /// </summary>
    public class WrapperClassEditableObjectHelper
    {
        private readonly object _wrapped;
        private Dictionary<string, object> _snapshot;

        public WrapperClassEditableObjectHelper(object wrapped)
        {
            _wrapped = wrapped;
        }

        public void BeginEdit()
        {
            _snapshot = ReadValues();
        }

        public void EndEdit()
        {
            _snapshot = null;
        }

        /// <summary>
        /// Gets the properties whose value differs from the snapshot, with their new values.
        /// </summary>
        public Dictionary<string, object> GetModifiedValues()
        {
            if (_snapshot == null)
            {
                throw new InvalidOperationException("BeginEdit must be called before the modified values are read.");
            }
            return ReadValues()
                .Where(v => !Equals(v.Value, _snapshot[v.Key]))
                .ToDictionary(v => v.Key, v => v.Value);
        }

        private Dictionary<string, object> ReadValues()
        {
            return _wrapped.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(_wrapped, null));
        }
    }
}

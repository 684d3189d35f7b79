using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A parameter element of a settings file, read through its attributes.
    /// </summary>
    public class ConfigurationParameter
    {
        public ConfigurationParameter(XElement element)
        {
            Element = element;
        }

        protected XElement Element { get; private set; }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        /// <summary>
        /// Gets the named attribute, or null.
        /// </summary>
        public ConfigurationAttribute GetAttribute(string name)
        {
            var attribute = Element.Attribute(name);
            return attribute == null ? null : new ConfigurationAttribute(name, attribute.Value);
        }

        /// <summary>
        /// Gets the value of the named attribute, or null.
        /// </summary>
        public string GetAttributeValue(string name)
        {
            return (string)Element.Attribute(name);
        }
    }
}

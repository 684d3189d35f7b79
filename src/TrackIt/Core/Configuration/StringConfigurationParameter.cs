using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A parameter whose value is text: its value attribute, or else its content.
    /// </summary>
    public class StringConfigurationParameter : ConfigurationParameter
    {
        public StringConfigurationParameter(XElement element)
            : base(element)
        {
        }

        public string Value
        {
            get { return (string)Element.Attribute("value") ?? Element.Value; }
        }
    }
}

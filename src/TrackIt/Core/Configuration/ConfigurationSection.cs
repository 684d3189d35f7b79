using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A section element of a settings file: &lt;section name="..."&gt; holding subsections and
    /// &lt;parameter name="..." .../&gt; elements.
    /// </summary>
    public class ConfigurationSection
    {
        private readonly XElement _element;

        public ConfigurationSection(XElement element)
        {
            _element = element;
        }

        public string Name
        {
            get { return (string)_element.Attribute("name"); }
        }

        /// <summary>
        /// Gets the named subsection; a missing one is empty.
        /// </summary>
        public ConfigurationSection GetSubsection(string name)
        {
            var child = _element.Elements("section").FirstOrDefault(e => (string)e.Attribute("name") == name);
            return new ConfigurationSection(child ?? new XElement("section", new XAttribute("name", name)));
        }

        /// <summary>
        /// Gets the named parameter, or null.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            var parameter = FindParameter(name);
            return parameter == null ? null : new ConfigurationParameter(parameter);
        }

        /// <summary>
        /// Gets the named parameter as a string, or null.
        /// </summary>
        public StringConfigurationParameter GetStringParameter(string name)
        {
            var parameter = FindParameter(name);
            return parameter == null ? null : new StringConfigurationParameter(parameter);
        }

        /// <summary>
        /// Gets the parameters of the section by name, in the order of the file.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ConfigurationParameter>> GetParameters()
        {
            return _element.Elements("parameter")
                .Select(e => new KeyValuePair<string, ConfigurationParameter>((string)e.Attribute("name"), new ConfigurationParameter(e)))
                .ToList();
        }

        private XElement FindParameter(string name)
        {
            return _element.Elements("parameter").FirstOrDefault(e => (string)e.Attribute("name") == name);
        }
    }
}

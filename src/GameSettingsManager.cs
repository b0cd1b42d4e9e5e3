using System.Collections.Generic;
using System.Xml;

namespace PlatformerStarter
{
    /// <summary>
    /// Reads gameSettings.xml once at construction and serves its top-level entries as strings.
    /// </summary>
    public class GameSettingsManager
    {
        private XmlDocument _xmlDocument = new XmlDocument();
        private Dictionary<string, string> _mapSettingsValues = new Dictionary<string, string>();

        /// <summary>
        /// Loads the variables in gameSettings.xml into the program to be used
        /// </summary>
        public GameSettingsManager()
        {
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            _xmlDocument.XmlResolver = null;
            _xmlDocument.Load("gameSettings.xml");
            XmlElement rootNode = _xmlDocument.DocumentElement;

            // Each direct child of the root becomes one entry keyed by element name; a repeated
            // name keeps the last value, and nested markup is flattened to its text.
            for (XmlNode startNode = rootNode.FirstChild; startNode != null; startNode = startNode.NextSibling)
                _mapSettingsValues[startNode.Name] = startNode.InnerText;
        }

        /// <summary>
        /// Gets the value of the variable from the string dictionary if present.
        /// </summary>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public string GetStringValue(string variableName) 
        {
            // A missing key yields an empty string rather than null or an exception, so callers
            // cannot tell absent from empty.
            if (_mapSettingsValues.ContainsKey(variableName))
                return _mapSettingsValues[variableName];
            else
                return "";
        }
    }
}

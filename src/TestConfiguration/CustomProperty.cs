using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration
{
    /// <summary>
    /// A property name and value that a chosen execution list must have.
    /// </summary>
    public class CustomProperty
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}

/*
 * A JUnit failure element: Message becomes its message attribute, and Text its element content.
 */
using System.Xml.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution.TestResult.JUnit
{
    public class JUnitTestCaseFailure
    {
        [XmlAttribute("message")]
        public string Message { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}

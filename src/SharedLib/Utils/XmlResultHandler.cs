/*
 * Saves each result document to one file whose path is made absolute once, at construction,
 * against the current directory then; each save overwrites the file.
 */
using System.IO;
using System.Xml;

namespace TOSCAContinuousIntegration.TOSCACISharedLib.Utils
{
    /// <summary>
    /// Writes result documents to one result file.
    /// </summary>
    public class XmlResultHandler
    {
        public XmlResultHandler(string resultFilePath)
        {
            ResultFilePath = Path.GetFullPath(resultFilePath);
        }

        public string ResultFilePath { get; }

        public void HandleResult(XmlDocument result)
        {
            result.Save(ResultFilePath);
        }
    }
}

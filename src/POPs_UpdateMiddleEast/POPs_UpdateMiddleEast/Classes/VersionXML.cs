using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace POPs_UpdateMiddleEast.Classes
{
    /// <summary>
    /// Expects a Root element whose children each carry a "number" attribute and contain
    /// NewFeatures, HasMEA, HasSQLCHANGE and HasFiles elements.
    /// </summary>
    internal class VersionXML
    {
        private XmlDocument XmlDoc;

        public VersionXML(string xmlString)
        {
            // The text goes through one fixed file in the user temp folder, which is overwritten
            // on each construction.
            string path = Path.Combine(Path.GetTempPath(), "xmlTemp.xml");
            File.WriteAllText(path, xmlString);
            XmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched during Load.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(path);
        }

        /// <summary>
        /// Get last version
        /// </summary>
        public int GetLastVersion()
        {
            // Max throws when Root has no children, and int.Parse throws when a child has no
            // integer "number" attribute.
            return XmlDoc["Root"].ChildNodes.Cast<XmlNode>().Max(n => int.Parse(n.Attributes["number"].Value));
        }

        /// <summary>
        /// Get features list related to given version
        /// </summary>
        public string[] GetVersionFeatures(int version)
        {
            // Single throws unless exactly one entry matches and it has exactly one NewFeatures
            // child. For example, "a|b" gives two features, while empty text gives one empty
            // string.
            return XmlDoc["Root"].ChildNodes.Cast<XmlNode>().Where(n => n.Attributes["number"].Value == version.ToString()).Single().ChildNodes.Cast<XmlNode>().Where(n => n.Name == "NewFeatures").Single().InnerText.Split('|');
        }

        /// <summary>
        /// Get all versions that must be test between two versions
        /// </summary>
        /// <param name="from">Versions from</param>
        /// <param name="to">Versions to</param>
        public int[] GetAllVersionsBetween(int from, int to)
        {
            List<int> versions = new List<int>();
            XmlDoc["Root"].ChildNodes.Cast<XmlNode>().ToList().ForEach(v => versions.Add(int.Parse(v.Attributes["number"].Value)));
            // The lower bound is excluded and the upper bound included. For example, from 3 to 6
            // over entries 3..7 gives 4, 5, 6, in document order rather than sorted.
            return versions.Where(v => v > from && v <= to).ToArray();
        }

        /// <summary>
        /// Get has middle east exe or not
        /// </summary>
        /// <param name="version">Version number</param>
        public bool IsVersionHasMEA(int version)
        {
            // Only "yes" in any letter case counts. A missing element or a duplicated version
            // throws rather than returning false.
            if (XmlDoc["Root"].ChildNodes.Cast<XmlNode>().Where(n => n.Attributes["number"].Value == version.ToString()).Single().ChildNodes.Cast<XmlNode>().Where(n => n.Name == "HasMEA").Single().InnerText.ToLower() != "yes")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get has sql zip file or not
        /// </summary>
        /// <param name="version">Version number</param>
        public bool IsVersionHasSQL(int version)
        {
            if (XmlDoc["Root"].ChildNodes.Cast<XmlNode>().Where(n => n.Attributes["number"].Value == version.ToString()).Single().ChildNodes.Cast<XmlNode>().Where(n => n.Name == "HasSQLCHANGE").Single().InnerText.ToLower() != "yes")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get has files zip file or not
        /// </summary>
        /// <param name="version">Version number</param>
        public bool IsVersionHasFiles(int version)
        {
            if (XmlDoc["Root"].ChildNodes.Cast<XmlNode>().Where(n => n.Attributes["number"].Value == version.ToString()).Single().ChildNodes.Cast<XmlNode>().Where(n => n.Name == "HasFiles").Single().InnerText.ToLower() != "yes")
            {
                return false;
            }
            return true;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MigrationUtil.UserHandling
{
    /// <summary>
    /// Reads the export file of users and groups.
    /// </summary>
    internal static class Xml
    {
        /// <summary>
        /// Returns the UserName of each User element, in file order; other elements such as the
        /// groups are passed over.
        /// </summary>
        public static List<XmlUser> ExtractXmlUsers(string filePath)
        {
            return XDocument.Load(filePath).Descendants("User")
                .Select(user => new XmlUser { UserName = (string)user.Element("UserName") })
                .ToList();
        }
    }
}

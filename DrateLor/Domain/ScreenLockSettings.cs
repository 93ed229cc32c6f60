/*
 * Stores the lock delay and lock action in a small XML file, reopening the file on each get and
 * set, so no state is kept in memory beyond the file name. A missing file is treated as an empty
 * settings element. A missing or empty node yields the default, 15 seconds or ScreenLock. A get
 * never writes, so the file appears only after the first set. Each set reloads the file, creates
 * the node path if needed and saves, leaving the other setting untouched.
 */
using System.Linq;
using System.Xml;
using DrateLor.Common;

namespace DrateLor.Domain
{
    public class ScreenLockSettings : IScreenLockSettings
    {
        private readonly string fileName;
        private const int DEFAULT_DELAYED_ACTIVATION = 15;
        private const LockActionType DEFAULT_ACTION = LockActionType.ScreenLock;
        private const string DELAYED_SETTINGS_XPATH = "/settings/delayedactivation";
        private const string ACTION_SETTINGS_XPATH = "/settings/action";
        private const string EMPTY_XML_CONTENT = "<settings />";


        public ScreenLockSettings(string fileName)
        {
            this.fileName = fileName;
        }

        public int DelayedLockInSec
        {
            get
            {
                XmlDocument doc = OpenXmlFile(fileName);
                XmlNode node = GetOrCreateXPathNode(doc, DELAYED_SETTINGS_XPATH);
                if (string.IsNullOrEmpty(node.InnerText))
                {
                    return DEFAULT_DELAYED_ACTIVATION;
                }
                // Text that isn't an integer makes int.Parse throw, and nothing here catches it.
                return int.Parse(node.InnerText);
            }
            set
            {
                XmlDocument doc = OpenXmlFile(fileName);
                XmlNode node = GetOrCreateXPathNode(doc, DELAYED_SETTINGS_XPATH);
                node.InnerText = value.ToString();
                doc.Save(fileName);
            }
        }

        public LockActionType LockAction
        {
            get
            {
                XmlDocument doc = OpenXmlFile(fileName);
                XmlNode node = GetOrCreateXPathNode(doc, ACTION_SETTINGS_XPATH);
                if (string.IsNullOrEmpty(node.InnerText))
                {
                    return DEFAULT_ACTION;
                }

                // Parses the enum name that the setter wrote with ToString; an unknown name
                // throws.
                return (LockActionType)System.Enum.Parse(typeof(LockActionType), node.InnerText);
            }
            set
            {
                XmlDocument doc = OpenXmlFile(fileName);
                XmlNode node = GetOrCreateXPathNode(doc, ACTION_SETTINGS_XPATH);
                node.InnerText = value.ToString();
                doc.Save(fileName);
            }
        }

        private static XmlDocument OpenXmlFile(string fileName)
        {
            var doc = new XmlDocument();
            if (System.IO.File.Exists(fileName))
            {
                doc.Load(fileName);
            }
            else
            {
                doc.LoadXml(EMPTY_XML_CONTENT);
            }
            return doc;
        }
        
        private static XmlNode GetOrCreateXPathNode(XmlDocument doc, string xpath)
        {
            return GetOrCreateXPathNode(doc, doc, xpath);
        }

        /// <summary>
        /// Walks the path one element at a time and creates each missing element. Example:
        /// '/settings/action' splits into settings and action. settings is found under the
        /// document, action is appended if absent, and the empty remainder then returns that node.
        /// </summary>
        private static XmlNode GetOrCreateXPathNode(XmlDocument doc, XmlNode parent, string xpath)
        {
            var xpathParts = xpath.Trim('/').Split('/');
            var currentPart = xpathParts.First();
            if (string.IsNullOrEmpty(currentPart))
            {
                return parent;
            }

            var child = parent.SelectSingleNode(currentPart);
            if (child == null)
            {
                child = parent.AppendChild(doc.CreateElement(currentPart));
            }
            var remainingXpath = string.Join("/", xpathParts.Skip(1).ToArray());
            return GetOrCreateXPathNode(doc, child, remainingXpath);
        }
    }
}

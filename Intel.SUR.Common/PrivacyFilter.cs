using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Removes personal data from what the analyzer tasks upload: from text lines by the blacklist of a text
    /// extraction, and from XML reports by the policy's lists of contents to remove and to keep.
    /// </summary>
    public class PrivacyFilter
    {
        private readonly List<KeyValuePair<Regex, string>> _blacklist = new List<KeyValuePair<Regex, string>>();

        public PrivacyFilter()
        {
        }

        /// <param name="config">Its outputBlacklist holds pairs of a regular expression and the text that replaces
        /// each match; a pair without the replacement removes the matches.</param>
        public PrivacyFilter(singleFileExtractorConfig config)
        {
            foreach (string[] entry in config.outputBlacklist ?? new string[0][])
            {
                if (entry != null && entry.Length > 0 && !string.IsNullOrEmpty(entry[0]))
                {
                    _blacklist.Add(new KeyValuePair<Regex, string>(new Regex(entry[0]), entry.Length > 1 ? entry[1] : string.Empty));
                }
            }
        }

        /// <summary>
        /// The line with every match of the blacklist replaced.
        /// </summary>
        public string FilterText(string text)
        {
            foreach (var entry in _blacklist)
            {
                text = entry.Key.Replace(text, entry.Value);
            }
            return text;
        }

        /// <summary>
        /// Removes the nodes (elements or attributes) that the XPaths select from the XML file.
        /// </summary>
        public static void RemoveXmlContents(string xmlFile, List<string> contentsToRemove, SvcLogger logger)
        {
            if (contentsToRemove == null || contentsToRemove.Count == 0)
            {
                return;
            }

            var doc = new XmlDocument();
            doc.Load(xmlFile);
            foreach (string xpath in contentsToRemove)
            {
                var nodes = doc.SelectNodes(xpath).Cast<XmlNode>().ToList();
                foreach (XmlNode node in nodes)
                {
                    var attribute = node as XmlAttribute;
                    if (attribute != null)
                    {
                        attribute.OwnerElement.Attributes.Remove(attribute);
                    }
                    else if (node.ParentNode != null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Info, "PrivacyFilter removed " + nodes.Count + " nodes of " + xpath);
                }
            }
            doc.Save(xmlFile);
        }

        /// <summary>
        /// Writes the XML file masked: an element that a mask XPath selects stays whole, its ancestors keep their
        /// attributes and the children that stay, every other element is left out.
        /// </summary>
        public void FilterXmlDoc(List<string> mask, string sourceFile, string targetFile)
        {
            var doc = new XmlDocument();
            doc.Load(sourceFile);

            var selected = new HashSet<XmlNode>();
            var ancestors = new HashSet<XmlNode>();
            foreach (string xpath in mask)
            {
                foreach (XmlNode node in doc.SelectNodes(xpath))
                {
                    selected.Add(node);
                    for (XmlNode parent = node.ParentNode; parent is XmlElement; parent = parent.ParentNode)
                    {
                        ancestors.Add(parent);
                    }
                }
            }

            if (!selected.Contains(doc.DocumentElement))
            {
                RemoveUnmasked(doc.DocumentElement, selected, ancestors);
            }
            doc.Save(targetFile);
        }

        private static void RemoveUnmasked(XmlNode element, HashSet<XmlNode> selected, HashSet<XmlNode> ancestors)
        {
            foreach (XmlNode child in element.ChildNodes.Cast<XmlNode>().ToList())
            {
                if (ancestors.Contains(child) && !selected.Contains(child))
                {
                    RemoveUnmasked(child, selected, ancestors);
                }
                else if (!selected.Contains(child))
                {
                    element.RemoveChild(child);
                }
            }
        }
    }
}

/*
 * Reads typed values from XML nodes and attributes, and writes typed values back as elements. Each
 * reader first sets its out value to a default and returns true only when a usable value was
 * found. Each writer goes through StringValueAsXmlNode, so a null or blank value becomes an empty
 * element, which the readers then report as false. Nullable booleans use the text "Unknown" in
 * both directions.
 */
using System;
using System.Xml;

namespace Intel.DSA.CrossCommonCore.Controllers
{
    public class XmlController
    {
        /// <summary>
        /// Trims before parsing, so " 42 " reads as 42; text like "-1" or "abc" returns false with
        /// value left at 0.
        /// </summary>
        public bool ReadUintValue(XmlNode xmlNode, out uint value)
        {
            value = 0;

            if (xmlNode != null)
            {
                if (uint.TryParse(xmlNode.InnerText?.Trim(), out uint result))
                {
                    value = result;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whitespace-only text counts as absent, and a successful read returns the trimmed text.
        /// </summary>
        public bool ReadStringValue(XmlNode xmlNode, out string value)
        {
            value = null;

            if (!String.IsNullOrWhiteSpace(xmlNode?.InnerText?.Trim()))
            {
                value = xmlNode.InnerText.Trim();
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ReadBoolValue(XmlNode xmlNode, out bool value)
        {
            value = false;

            if (xmlNode != null)
            {
                if (Boolean.TryParse(xmlNode.InnerText?.Trim(), out bool result))
                {
                    value = result;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The literal "Unknown" maps to null with a true result, matching what the bool? writer
        /// emits; when the result is false, value stays false rather than null.
        /// </summary>
        public bool ReadBoolValue(XmlNode xmlNode, out bool? value)
        {
            value = false;

            if (xmlNode != null)
            {
                if (xmlNode.InnerText.Trim() == "Unknown")
                {
                    value = null;
                    return true;
                }
                if (Boolean.TryParse(xmlNode.InnerText.Trim(), out bool result))
                {
                    value = result;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On failure value holds defaultValue, so callers need no fallback of their own; a blank
        /// attribute is treated like a missing one.
        /// </summary>
        public bool ReadStringAttribute(XmlNode xmlNode, string attributeName, out string value, string defaultValue = null)
        {
            value = defaultValue;

            if (!String.IsNullOrWhiteSpace(xmlNode?.Attributes?[attributeName]?.Value.Trim()))
            {
                value = xmlNode.Attributes[attributeName].Value.Trim();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A missing, blank or unparsable attribute all give false; Boolean.TryParse ignores case,
        /// so "TRUE" and "false" both parse.
        /// </summary>
        public bool ReadBoolAttribute(XmlNode xmlNode, string attributeName, out bool value)
        {
            value = false;

            if (!String.IsNullOrWhiteSpace(xmlNode?.Attributes?[attributeName]?.Value.Trim()))
            {
                if (Boolean.TryParse(xmlNode.Attributes[attributeName].Value.Trim(), out bool result))
                {
                    value = result;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This will convert an stringvalue into an XmlNode element if the value string is not null or whitespace.
        /// This will write a straight text node without cdata and can be useful to save network/disk/memory use
        /// if the string could potentially be very large.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public XmlNode StringValueAsXmlNode(XmlDocument document, string key, string value, bool preserveWhitespace = false)
        {

            XmlNode node = document.CreateElement(key);

            // With preserveWhitespace false, blank text is dropped and the element stays empty;
            // with it true, "  " is kept as a text node.
            if (!preserveWhitespace)
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
            }

            if (value != null)
            {
                node.AppendChild(document.CreateTextNode(value));
            }

            return node;
        }

        /// <summary>
        /// A null value produces an empty element, e.g. UintValueAsXmlNode(doc, "Build", null)
        /// gives an empty Build element that ReadUintValue reports as false.
        /// </summary>
        public XmlNode UintValueAsXmlNode(XmlDocument document, string key, uint? value)
        {
            return StringValueAsXmlNode(document, key, value?.ToString());
        }

        public XmlNode BoolValueAsXmlNode(XmlDocument document, string key, bool value)
        {
            return StringValueAsXmlNode(document, key, value.ToString());
        }

        /// <summary>
        /// Null is written as "Unknown" so the bool? reader can tell it apart from a missing or
        /// empty element.
        /// </summary>
        public XmlNode BoolValueAsXmlNode(XmlDocument document, string key, bool? value)
        {
            return StringValueAsXmlNode(document, key, value?.ToString() ?? "Unknown");
        }
    }
}

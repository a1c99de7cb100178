/*
 * Wraps one XmlElement that describes a setting and gives typed read and write access to its
 * direct child elements and attributes. Reads find a child by local name and convert its text
 * using a "type" attribute taken from the child or, failing that, its parent, optionally scaled
 * through UnitConversion with the wrapped element's "unit" attribute. Writes check the new text
 * against the entries under a "Values" child; if it is not among them, they check whether custom
 * values are allowed, parse it by type and, for the "Value" child, check it against the "Min" and
 * "Max" children before storing it. Localized error texts come from a ResourceManager fetched once
 * in the constructor.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Text;
using System.Resources;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class XMLElementWrapper
    {
        #region Properties
        public string Name
        {
            get
            {

                if (xmlElement != null)
                    return xmlElement.Name;
                else
                    return null;

            }
        }
        public XmlElement Element
        {
            get { return xmlElement; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Rejects a null element with an ArgumentNullException that carries no parameter name; the
        /// language resource is fetched only after the element is accepted.
        /// </summary>
        public XMLElementWrapper(XmlElement xmlElement)
        {
            if (xmlElement != null)
                this.xmlElement = xmlElement;
            else
                throw new ArgumentNullException();
			this.m_lang_res = Daltalix.Common.Loader.getLanguageResource();
        }
        #endregion
        #region Public methods
        #region AppendChildNode
        /// <summary>
        /// The node is created through the owner document so that it belongs to the same document,
        /// and it is appended before its text is set; a null value leaves an empty element, and any
        /// other value is stored through its ToString().
        /// </summary>
        public void AppendChildNode(string name, object value)
        {
            XmlNode node;
            if (name != null)
            {
                node = xmlElement.OwnerDocument.CreateElement(name);
            }
            else
            {
                throw new ArgumentNullException("name");
            }
            xmlElement.AppendChild(node);
            if (value != null)
            {
                node.InnerText = value.ToString();
            }
        }
        #endregion AppendChildNode
        #region AppendAttribute
        /// <summary>
        /// If the element already has an attribute with this name, XmlAttributeCollection.Append
        /// replaces it, so this also overwrites; a null value leaves the new attribute empty.
        /// </summary>
        public void AppendAttribute(string name, string value)
        {
            XmlAttribute attribute;
            if (name != null)
            {
                attribute = xmlElement.OwnerDocument.CreateAttribute(name);
            }
            else
            {
                throw new ArgumentNullException("name");
            }
            xmlElement.Attributes.Append(attribute);
            if (value != null)
            {
                attribute.Value = value.ToString();
            }
        }
        #endregion AppendAttribute
        #region GetChildNode
        /// <summary>
        /// Searches only the direct children and returns the first XmlElement whose LocalName
        /// equals name exactly (case-sensitive, namespace prefix ignored); a null name, no children
        /// or no match all give null.
        /// </summary>
        public XmlElement GetChildNode(string name)
        {
            try
            {
                if ((name != null) && (xmlElement.HasChildNodes))
                    foreach (XmlNode child in xmlElement.ChildNodes)
                        if ((child is XmlElement) && child.LocalName.Equals(name))
                            return (XmlElement)child;
            }
            catch (Exception e)
            {
                throw new Exception("Node " + name + " not found");
            }
            
            return null;
        }
        #endregion GetChildNode
        #region GetChildNodeValue
        public object GetChildNodeValue(string name)
        {
            return GetChildNodeValue(name, false);
        }
        /// <summary>
        /// A missing child gives null; an untyped child gives its raw InnerText string. When typed,
        /// the text goes through ValueToObject and falls back to the string if that returns null;
        /// with convert2Basic the result becomes a double in the basic unit. Example: type
        /// "System.Double" and text "1,5" give the double 1.5.
        /// </summary>
        public object GetChildNodeValue(string name, bool convert2Basic)
        {
            XmlElement node;
            object ret;

            bool typed;
            XmlAttribute xmlAttribute;
            XmlNode nodeVal;

            node = GetChildNode(name);
            if (node == null)
            {
                return null;
            }

            ret = node.InnerText;
            typed = false;
            // A "type" attribute on the child takes precedence over one on the parent, which is
            // the wrapped element itself because GetChildNode returns only direct children.
            xmlAttribute = (XmlAttribute)node.Attributes["type"];
            if (xmlAttribute != null)
            {
                typed = true;
            }
            else
            {
                nodeVal = node.ParentNode;
                if (nodeVal != null)
                {
                    xmlAttribute = (XmlAttribute)nodeVal.Attributes["type"];
                    if (xmlAttribute != null)
                    {
                        typed = true;
                    }
                }
            }
            if (typed)
            {
                try
                {
                    ret = ValueToObject(node.InnerText, xmlAttribute.Value);
                    if (ret == null)
                    {
                        ret = node.InnerText;
                    }
                    if (convert2Basic)
                    {
                        ret = ConvertToBasicUnit(ret);
                    }
                }
                catch (Exception e)
                {
                    // Any conversion failure is rethrown with the element name and the serialized
                    // first child of the owner document, keeping the original as the inner
                    // exception.
                    throw new Exception("Error in the XML syntax, of node " + xmlElement.Name + " " + e.Message + "\n XML string: " + XmlOutput.WriteToString((XmlElement)xmlElement.OwnerDocument.FirstChild), e);
                }
            }
            return ret;
        }
        #endregion GetChildNodeValue
        #region SetChildNodeValue
        /// <summary>
        /// Uses the default of stripping spaces from the stored text.
        /// </summary>
        public void SetChildNodeValue(string name, string value)
        {
            SetChildNodeValue(name, value, true);
        }
        /// <summary>
        /// Without a "type" attribute on the child or on the wrapped element, the value is stored
        /// unchecked. It is also stored unchecked when it matches an entry under "Values"; only
        /// other values go through the checks below.
        /// </summary>
        public void SetChildNodeValue(string name, string value, bool removeSpaces)
        {
            XmlElement node;
            bool wrongType;
            XmlAttribute xmlAttribute;

            node = GetChildNode(name);

            if (node == null)
                throw new Exception(this.m_lang_res.GetString("errNodeNotFound") + ": " + name);

            wrongType = false;
            xmlAttribute = (XmlAttribute)node.Attributes["type"];
            if (xmlAttribute == null)
                xmlAttribute = (XmlAttribute)xmlElement.Attributes["type"];
            if (xmlAttribute != null)
                wrongType = !IsRightType(value, xmlAttribute.Value);

            if (wrongType)
            {
                // Only the child named "Value" is restricted to the listed values; other children,
                // such as Min or Max, skip this test.
                if (name.Equals("Value") && !CustomValueAllowed())
                    throw new ArgumentOutOfRangeException(xmlElement.Name + ": {" + GetValuesAsString() + "}");

                try
                {
                    object val = null;

                    // For double and float types the separator-fixed string replaces value, so
                    // that form is what gets stored.
                    if(xmlAttribute.Value.Equals(typeof(double).FullName) || xmlAttribute.Value.Equals(typeof(float).FullName))
                        value = Daltalix.Common.Utility.FixDecimalSeparatorInTheString(value);

                    if (!xmlAttribute.Value.Equals(typeof(bool).FullName))
                    {
                        val = ConvertToBasicUnit(value);
                        if (name.Equals("Value"))
                        {
                            // Min and Max are read untyped and then passed through the same unit
                            // conversion as the value, and the range is inclusive. Example: Min 0,
                            // Max 10, value "12" gives 12 > 10 and an ArgumentOutOfRangeException
                            // naming "<0, 10>".
                            object min = GetChildNodeValue("Min");
                            object max = GetChildNodeValue("Max");
                            if (max != null && min != null)
                            {
                                double minv = ConvertToBasicUnit(min);
                                double maxv = ConvertToBasicUnit(max);
                                double val1 = (double)val;
                                if (val1 < minv || maxv < val1)
                                    throw new ArgumentOutOfRangeException(xmlElement.Name + " <" + min.ToString() + ", " + max.ToString() + ">");
                            }                                        
                        }
                    }
                    else
                    {
                        // Boolean types are not unit-converted; text that is neither numeric nor a
                        // boolean literal yields null and leads to the InvalidCastException below.
                        val = ValueToObject(value, xmlAttribute.Value);
                    }
                    if (val == null)
                        throw new InvalidCastException(this.m_lang_res.GetString("errValueInput") + ": " + value);
                }
                catch (InvalidCastException ie)
                {
                    throw ie;
                }
                catch (ArgumentOutOfRangeException me)
                {
                    throw me;
                }
                catch (Exception e)
                {
                    throw new Exception("Error in the XML syntax, value type can't be obtained at element " + xmlElement.Name + " " + e.Message);
                }
            }
            // Space stripping applies whether or not any checks ran, so "1 000" is stored as
            // "1000".
            if (removeSpaces)
                node.InnerText = (value.Replace(" ", string.Empty));
            else           
                node.InnerText = value;                        
        }
        #endregion SetChildNodeValue
        #region SetChildNodeAttributeValue
        /// <summary>
        /// Only changes an attribute that already exists and never adds one. A child with no
        /// attributes at all makes this a silent no-op, while a child that has attributes but not
        /// this one causes a localized not-found exception.
        /// </summary>
        public void SetChildNodeAttributeValue(string nodeName, string atrributeName, string attributeValue)
        {
            XmlElement node;
            XmlNode nodeAttribute;

            node = GetChildNode(nodeName);

            if (node == null)
                throw new Exception(this.m_lang_res.GetString("errNodeNotFound") + ": " + nodeName);

            if (!node.HasAttributes)
                return;

            nodeAttribute = node.Attributes.GetNamedItem(atrributeName);
            if (nodeAttribute == null)
                throw new Exception(this.m_lang_res.GetString("errNodeNotFound") + ": " + atrributeName);

            nodeAttribute.Value = attributeValue;
        }
        #endregion
        #region GetChildNodeAttributeValue
        /// <summary>
        /// A missing child throws, but a missing attribute, or a child without attributes, returns
        /// null.
        /// </summary>
        public string GetChildNodeAttributeValue(string nodeName, string atrributeName)
        {
            XmlElement node;
            XmlNode nodeAttribute;

            node = GetChildNode(nodeName);

            if (node == null)
                throw new Exception(this.m_lang_res.GetString("errNodeNotFound") + ": " + nodeName);

            if (!node.HasAttributes)
                return null;

            nodeAttribute = node.Attributes.GetNamedItem(atrributeName);
            if (nodeAttribute != null)
            {
                return nodeAttribute.Value;
            }
            return null;
        }
        #endregion
        #region SetAttributeValue
        /// <summary>
        /// Acts on the wrapped element itself with the same asymmetry: no attributes is a silent
        /// no-op, an absent named attribute throws.
        /// </summary>
        public void SetAttributeValue(string atrributeName, string attributeValue)
        {
            XmlNode attribute;
            if (!(xmlElement.HasAttributes))
                return;

            attribute = xmlElement.Attributes.GetNamedItem(atrributeName);
            if (attribute != null)
            {
                attribute.Value = attributeValue;
                return;
            }

            throw new Exception(this.m_lang_res.GetString("errNodeNotFound") + ": " + atrributeName);
        }
        #endregion SetAttributeValue
        #region GetAttributeValue
        public string GetAttributeValue(string atrributeName)
        {
            XmlNode attribute;
            if (!(xmlElement.HasAttributes))
                return null;

            attribute = xmlElement.Attributes.GetNamedItem(atrributeName);
            if (attribute != null)
            {
                return attribute.Value;
            }

            return null;
        }
        #endregion GetAttributeValue
        #region CustomValueAllowed
        /// <summary>
        /// Without a "Values" child any value is allowed; with one, custom values are allowed only
        /// when its "customval" attribute equals "true" ignoring case, so an absent or different
        /// attribute gives false.
        /// </summary>
        public bool CustomValueAllowed()
        {
            XmlElement node;
            XmlNode customval;

            node = GetChildNode("Values");
            if (node == null)
            {
                return true;
            }

            customval = node.Attributes.GetNamedItem("customval");

            if (customval != null)
            {
                if (customval.Value.ToLowerInvariant().Equals("true"))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion CustomValueAllowed
        #region GetValuesAsString
        /// <summary>
        /// Joins the InnerText of every child under "Values" with "; " and trims the trailing
        /// separator, so children A and B give "A; B"; no Values node or no children gives an empty
        /// string.
        /// </summary>
        public string GetValuesAsString()
        {
            string res;
            XmlElement node;

            res = string.Empty;
            node = GetChildNode("Values");

            if (node != null)
            {
                foreach (XmlNode nodeChild in node.ChildNodes)
                {
                    res = res + nodeChild.InnerText + "; ";
                }
                if (res.Length >= 2)
                    res = res.Substring(0, res.Length - 2);
            }
            return res;
        }
        #endregion
        #endregion Public methods

        #region Private Methods

        #region IsRightType
        /// <summary>
        /// Tests whether value matches an entry under "Values", not its type; without a Values
        /// child it returns false, so the caller runs its full checks.
        /// </summary>
        private bool IsRightType(object value, string valueType)
        {
            XmlElement valuesNode;
            double d;
            double val;

            valuesNode = GetChildNode("Values");
            if (valuesNode == null)
            {
                return false;
            }

            // For a non-boolean type and a value that is not a predefined parameter value, the
            // comparison is numeric after unit conversion, skipping non-element and predefined
            // entries, so two texts that convert to the same double match. Otherwise exact string
            // equality among element children is used.
            if ((valueType != null) && (!valueType.Equals(typeof(bool).FullName)) && (!Utility.IsPredefinedXMLParameterValue(value.ToString())))
            {
                val = ConvertToBasicUnit(value);
                foreach (XmlNode ch in valuesNode.ChildNodes)
                {
                    if (!(ch is XmlElement) || Utility.IsPredefinedXMLParameterValue(ch.InnerText))
                    {
                        continue;
                    }
                    d = ConvertToBasicUnit(ch.InnerText);
                    if (d == val)
                    {
                        return true;
                    }
                }
                return false;
            }

            foreach (XmlNode ch in valuesNode.ChildNodes)
            {
                if ((ch is XmlElement) && ch.InnerText.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion IsRightType

        #region ValueToObject
        /// <summary>
        /// Commas become dots, then text that parses as an invariant-culture number is converted to
        /// the type named by valueType (resolved with Type.GetType, e.g. "System.Int32"). Text that
        /// parses as a double but not as the target type, such as "3.5" for System.Int32, makes
        /// ChangeType throw, and so does a type name that cannot be resolved; callers rewrap these.
        /// Non-numeric "true" or "False" yields a bool whatever valueType says, and any other text
        /// yields null.
        /// </summary>
        private object ValueToObject(string value, string valueType)
        {
            #region Local definitions
            double d;
            bool bol;
            #endregion
            #region Method code
            value = value.Replace(",", ".");
            if (double.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out d))
            {
                return Convert.ChangeType(value, Type.GetType(valueType), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            if (Boolean.TryParse(value, out bol))
            {
                return bol;
            }
            return null;
            #endregion
        }
        #endregion

        #region ConvertToBasicUnit
        /// <summary>
        /// The unit comes from the wrapped element's "unit" attribute and is null when that
        /// attribute is absent; a new UnitConversion is created on each call and the result is
        /// always a double.
        /// </summary>
        private double ConvertToBasicUnit(object val)
        {
            #region Local definitions
            XmlAttribute xmlAttribute;
            string unit = null;
            #endregion
            #region Method code
            xmlAttribute = (XmlAttribute)xmlElement.Attributes["unit"];
            if(xmlAttribute != null)
                unit = xmlAttribute.Value;

            UnitConversion unitConversion = new UnitConversion();
            return unitConversion.ConvertToBasicUnit(val, unit); 
            #endregion
        }
        #endregion
        #endregion Private Methods

        #region Fields
        /// <summary>
        /// The wrapped element, set once in the constructor and never null afterwards.
        /// </summary>
        private XmlElement xmlElement;
        /// <summary>
        /// Source of the localized texts "errNodeNotFound" and "errValueInput" used in exception
        /// messages.
        /// </summary>
        private ResourceManager m_lang_res;
        #endregion Fields
    }
}

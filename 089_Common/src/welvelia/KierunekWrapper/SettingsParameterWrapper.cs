/*
 * Wraps one settings parameter stored as an XML element and exposes its child nodes (Value, Min,
 * Max, X, Y and the Val entries under Values) and its attributes as properties. An instance is
 * either built from a name and value inside a given XmlDocument, which gives a new element not yet
 * attached to any parent, or laid over an existing element, whose unit, type, X, Y and value list
 * are read once into fields. Value, Min, Max and the flag getters read the XML on every call. X,
 * Y, Unit and the value list are cached, and their setters update both the XML and the cache, so
 * edits made to the element directly are not seen by those cached members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class SettingsParameterWrapper
    {
        private readonly XmlDocument mXmlDocument;
        private readonly string mName;
        /// <summary>
        /// Set only by the element constructor from the type attribute, so it stays null for
        /// parameters built from a name and a value.
        /// </summary>
        private readonly string valueRtype;
        /// <summary>
        /// Set only by the element constructor from the customval attribute of Values; otherwise it
        /// keeps the default false.
        /// </summary>
        private readonly bool isCustomizable;

        /// <summary>
        /// Mirrors the Val texts under the Values child. It is null until a Values element is found
        /// or created, so the Values getter can return null.
        /// </summary>
        private List<string> valueList;
        private readonly XMLElementWrapper xElWrp;

        private string unit;
        /// <summary>
        /// Parsed X and Y children, NaN when the child is missing and for every parameter built
        /// from a name and a value.
        /// </summary>
        private double xClonedX, xClonedY;

        public SettingsParameterWrapper (string name, object value, XmlDocument document)
            : this(name, value, null, document)
        {
        }

        public SettingsParameterWrapper (string name, object value, Type type, XmlDocument document)
            : this(name, value, type, document, null)
        {
        }

        /// <summary>
        /// The document is checked before the name, and either one being null throws
        /// ArgumentNullException. The new element is never appended to the document, so Parent
        /// stays null and RemoveFromParent cannot work until a caller inserts WrappedXmlElement
        /// somewhere.
        /// </summary>
        public SettingsParameterWrapper(string name, object value, Type type, 
            XmlDocument document, string unit)
        {
            this.xClonedX = double.NaN;
            this.xClonedY = double.NaN;

            if (document != null)
            {
                if (name != null)
                {
                    mXmlDocument = document;

                    XmlElement element = (XmlElement)mXmlDocument.CreateElement(name);

                    this.mName = name;

                    if (type != null)
                    {
                        XmlAttribute attr = (XmlAttribute)mXmlDocument.CreateAttribute("type");

                        attr.Value = type.FullName;

                        element.Attributes.Append(attr);
                    }

                    // Ties the removeSpaces flag for the initial Value to whether a unit was
                    // given, the same rule SetXMLAttributeValue applies later by checking the unit
                    // attribute.
                    bool removeSpaces = false;

                    if (unit != null)
                    {
                        XmlAttribute unitAttr = (XmlAttribute)mXmlDocument.CreateAttribute("unit");

                        unitAttr.Value = unit;

                        this.unit = unit;

                        element.Attributes.Append(unitAttr);

                        removeSpaces = true;
                    }

                    xElWrp = new XMLElementWrapper(element);

                    if (value != null)
                    {
                        // The Value child is created before SetChildNodeValue is called, matching
                        // SetXMLAttributeValue, which also makes sure the child exists before
                        // writing it. A null value leaves the element with no Value child at all.
                        XmlElement defaultNode = (XmlElement)mXmlDocument.CreateElement("Value");
                        element.AppendChild(defaultNode);
                        xElWrp.SetChildNodeValue("Value", value.ToString(), removeSpaces);
                    }
                }
                else
                {
                    throw new ArgumentNullException("name");
                }
            }
            else
            {
                throw new ArgumentNullException("document");
            }
        }

        /// <summary>
        /// Reads everything from an existing element, whose owner document becomes the one that
        /// later children are created in.
        /// </summary>
        public SettingsParameterWrapper (XmlElement sett)
        {
            this.xClonedX = double.NaN;
            this.xClonedY = double.NaN;

            if (sett != null)
            {
                this.mXmlDocument = (XmlDocument)(sett.OwnerDocument);
                this.mName = (string)(sett.Name);

                this.xElWrp = new XMLElementWrapper(sett);

                /* get unit */
                unit = (string)this.xElWrp.GetAttributeValue("unit");

                /* get type */
                valueRtype = (string)this.xElWrp.GetAttributeValue("type");

                /* get X */
                object x = this.xElWrp.GetChildNodeValue("X");
                // Absent X or Y children give NaN, so a caller can tell "not set" apart from 0.
                this.xClonedX = (x != null) ? Utility.StringToDouble(x.ToString()) : double.NaN;

                /*get Y*/
                object y = this.xElWrp.GetChildNodeValue("Y");
                this.xClonedY = (y != null) ? Utility.StringToDouble(y.ToString()) : double.NaN;

                /* get literal values */
                XmlElement valuesElem = (XmlElement)this.xElWrp.GetChildNode("Values");

                if (valuesElem != null)
                {
                    /* create valueList */
                    valueList = new List<string>();

                    /* get custom values switch */
                    string cuVal = (string)this.xElWrp.GetChildNodeAttributeValue("Values", "customval");
                    // The comparison is case-insensitive, so "True" and "TRUE" also allow custom
                    // values, and any other text or a missing attribute means false.
                    if ((cuVal != null) && cuVal.ToLower().Equals("true"))
                        this.isCustomizable = true;
                    else
                        this.isCustomizable = false;

                    // Only element children are collected, so comments and whitespace text nodes
                    // under Values are skipped.
                    foreach (XmlNode item in valuesElem.ChildNodes)
                    {
                        if (item is XmlElement)
                            valueList.Add(item.InnerText);
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("sett");
            }
        }

        public string Name
        {
            get
            {
                return this.mName;
            }
        }

        public XmlElement WrappedXmlElement
        {
            get
            {
                return (XmlElement)this.xElWrp.Element;
            }
        }

        public XmlNode Parent
        {
            get
            {
                return xElWrp.Element.ParentNode;
            }
        }

        /// <summary>
        /// The getter returns the value cached at construction or by the last set. The setter
        /// writes an X child element, not an attribute, despite the helper's name.
        /// </summary>
        public double X
        {
            get
            {
                return xClonedX;
            }

            set
            {
                SetXMLAttributeValue("X", value);
                xClonedX = value;
            }
        }

        public double Y
        {
            get
            {
                return xClonedY;
            }
            set
            {
                SetXMLAttributeValue("Y", value);
                xClonedY = value;
            }
        }

        /// <summary>
        /// Min and Max are read live from child elements and are not cached, unlike X and Y.
        /// </summary>
        public object Min
        {
            get
            {
                return this.xElWrp.GetChildNodeValue("Min");
            }
            set
            {
                SetXMLAttributeValue("Min", value);
            }
        }

        public object Max
        {
            get
            {
                return this.xElWrp.GetChildNodeValue("Max");
            }
            set
            {
                SetXMLAttributeValue("Max", value);
            }
        }

        public List<string> Values
        {
            get
            {
                return valueList;
            }
            // Clears the existing entries first, so the result always replaces the list. A null
            // list just leaves the parameter with no Val entries.
            set
            {
                RemoveValues();

                if (value != null)
                {
                    foreach (string item in value)
                    {
                        AddValueToList(item);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list on every call. Entries for which Utility.IsPredefinedXMLParameterValue
        /// is true are left out, and the rest go through UnitConversion.ConvertToBasicUnit with a
        /// null second argument. With no value list the result is empty.
        /// </summary>
        public List<double> ValuesInBasicUnit
        {
            get
            {
                List<double> ret = new List<double>();
                UnitConversion converter = new UnitConversion();

                if (this.valueList != null)
                {
                    for (int i = 0; i < this.valueList.Count; i++)
                    {
                        if (!Utility.IsPredefinedXMLParameterValue(this.valueList[i]))
                        {
                            ret.Add(converter.ConvertToBasicUnit(this.valueList[i], null));
                        }
                    }
                }

                return ret;
            }
        }

        public double ConvertedValue
        {
            get
            {
                // The cast unboxes whatever the wrapper returns. A null or non-double result
                // throws instead of giving a default.
                object val = xElWrp.GetChildNodeValue("Value",  true);

                return (double)val;
            }
        }

        public object Value
        {
            get
            {
                return this.xElWrp.GetChildNodeValue("Value");
            }
            set
            {
                SetXMLAttributeValue("Value", value);
            }
        }

       
        public bool CustomValues
        {
            get
            {
                return this.isCustomizable;
            }
        }

        public string Unit
        {
            // Writes the attribute first and then the cache. A null value throws in
            // SetAttributeValue at the ToString call.
            set
            {
                SetAttributeValue("unit", value);
                unit = value;
            }
            get
            {
                return unit;
            }
        }

        public bool isEditable
        {
            get
            {
                // A missing attribute means editable. Only the text "false", in any case, turns it
                // off.
                string value = (string)this.xElWrp.GetAttributeValue("editable");

                if ((value != null) && value.ToLower().Equals("false"))
                    return false;
                return true;
            }
        }

        public bool isHidden
        {
            get
            {
                string value = (string)this.xElWrp.GetAttributeValue("hidden");

                if ((value != null) && value.ToLower().Equals("true"))
                    return true;
                return false;
            }
            set
            {
                // bool.ToString writes "True" or "False". The getters lower-case the text before
                // comparing, so a value written here reads back the same.
                SetAttributeValue("hidden", value.ToString());
            }
        }

        public bool Locked
        {
            get
            {
                string value = (string)this.xElWrp.GetAttributeValue("locked");
                
                if ( (value != null) && value.ToLower().Equals("true"))
                    return true;
                return false;
            }
            set
            {
                SetAttributeValue("locked", value.ToString());
            }
        }

        public bool Critical
        {
            get
            {
                string value = (string)this.xElWrp.GetAttributeValue("critical");

                if ((value != null) && value.ToLower().Equals("true"))
                    return true;
                return false;
            }

            set
            {
                SetAttributeValue("critical", value.ToString());
            }
        }

        public string ValueType
        {
            get
            {
                return this.valueRtype;
            }
        }

        /// <summary>
        /// CloneNode(true) copies the whole subtree, and the new wrapper re-reads unit, type, X, Y
        /// and the Values list from that copy. The clone has no parent until it is inserted.
        /// </summary>
        public SettingsParameterWrapper Clone()
        {
            return new SettingsParameterWrapper((XmlElement) this.xElWrp.Element.CloneNode(true));
        }

        public void RemoveFromParent()
        {
            // Needs the element to be attached. For a newly built, unattached parameter,
            // ParentNode is null and this call throws.
            this.xElWrp.Element.ParentNode.RemoveChild(this.xElWrp.Element);
        }

        public void RemoveValueFromList(object value)
        {
            XmlElement valuesElem;
            string valueItem;

            valuesElem = (XmlElement)this.xElWrp.GetChildNode("Values");

            if (valuesElem != null)
            {
                // The search text goes through the same FixDecimalSeparatorInTheString step as
                // AddValueToList, so a value matches the text it was stored with.
                valueItem = Daltalix.Common.Utility.FixDecimalSeparatorInTheString(value.ToString());

                foreach (XmlNode item in valuesElem.ChildNodes)
                {
                    if ((item is XmlElement) && item.InnerText == valueItem)
                    {
                        // Only the first matching Val is removed from both the XML and the cache.
                        // Returning at once means later duplicates stay, and the loop does not go
                        // on over the changed child list.
                        valuesElem.RemoveChild(item);
                        valueList.Remove(valueItem);

                        return;
                    }
                }
            }               
        }

        public void RemoveValues()
        {
            XmlElement valuesElem = (XmlElement)this.xElWrp.GetChildNode("Values");

            // With no Values element there is nothing to clear, and valueList may be null here, so
            // it is only touched inside this branch.
            if (valuesElem != null)
            {
                while (valuesElem.HasChildNodes)
                {
                    valuesElem.RemoveChild(valuesElem.LastChild);
                }

                valueList.Clear();
            }
        }

        public void AddValueToList(object value)
        {
            XmlElement valuesElem;

            valuesElem = (XmlElement)this.xElWrp.GetChildNode("Values");

            // The first added value creates the Values element and starts a fresh cache list,
            // which makes a later Values getter non-null.
            if (valuesElem == null)
            {
                valuesElem = (XmlElement)this.xElWrp.Element.OwnerDocument.CreateElement("Values");
                this.xElWrp.Element.AppendChild(valuesElem);
                this.valueList = new List<string>();
            }

            XmlElement item = (XmlElement)this.xElWrp.Element.OwnerDocument.CreateElement("Val");
            item.InnerText = Daltalix.Common.Utility.FixDecimalSeparatorInTheString(value.ToString());
            valuesElem.AppendChild(item);
            // Caches the stored text, after the separator fix, rather than the raw argument, so
            // the cache and the XML hold the same strings.
            valueList.Add(item.InnerText);
        }

        public string GetValuesAsString()
        {
           return (string) this.xElWrp.GetValuesAsString();
        }

        /// <summary>
        /// A missing multiline attribute gives 0. Text that is not an integer makes int.Parse throw
        /// FormatException.
        /// </summary>
        public int GetMultiline()
        {
            string str = (string)this.xElWrp.GetAttributeValue("multiline");
            if (str != null)
                return int.Parse(str);
            return 0;
        }

        /// <summary>
        /// Despite its name, this writes a child element called attr, creating it first if it is
        /// missing. A null value is stored as an empty string, and the removeSpaces flag follows
        /// whether a unit attribute is present when the call is made.
        /// </summary>
        private void SetXMLAttributeValue(string attr, object value)
        {
            if (this.xElWrp.GetChildNode(attr) == null)
            {
                this.xElWrp.AppendChildNode(attr, null);
            }

            bool removeSpaces = false;

            if (this.xElWrp.GetAttributeValue("unit") != null)
            {
                removeSpaces = true;
            }

            if (value != null)
            {
                string tmp = value.ToString();
                this.xElWrp.SetChildNodeValue(attr, tmp, removeSpaces);
            }
            else
            {
                this.xElWrp.SetChildNodeValue(attr, "", removeSpaces);
            }
        }

        /// <summary>
        /// Picks AppendAttribute or SetAttributeValue by whether the attribute reads back as null.
        /// The value must not be null, because ToString is called on it in both branches.
        /// </summary>
        public void SetAttributeValue(string name, object value)
        {
            if (xElWrp.GetAttributeValue(name) == null)
            {
                this.xElWrp.AppendAttribute(name, value.ToString());
            }
            else
            {
                this.xElWrp.SetAttributeValue(name, value.ToString());
            }
        }

        /// <summary>
        /// Same rule as Locked, Critical and isHidden: a case-insensitive "true" is true, and a
        /// missing attribute or any other text is false.
        /// </summary>
        public bool GetAttributeBoolean(string name)
        {
            string value = (string)this.xElWrp.GetAttributeValue(name);
            
            if ((value != null) && value.ToLower().Equals("true"))
                return true;
            return false;
        }
    }
}

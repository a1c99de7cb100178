using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using System.Windows.Forms;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Wrapper class for easier processing and convenient test/test settings parameters.
    /// Also set methods for manipulation with parameters.
    /// </summary>
    public class SettingsGroupWrapper
    {

        // The XML settings's document
        readonly XmlDocument ownerDocument;
        // The list of parameters as strings
        readonly List<string> parametersName;
        // The list of parameters
        readonly List<SettingsParameterWrapper> parameters;
        // The current XML wrapped element
        readonly XmlElement xmlElement;
        // Wrapped XmlElement object.
        XMLElementWrapper xmlWrapper;

        /// <summary>
        /// Creates new empty SettingsGroupWrapper.
        /// </summary>
        /// <param name="name">Name of the settings group.</param>
        /// <param name="document">Parent settings document.</param>
        public SettingsGroupWrapper(String name, XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.ownerDocument = document;

            // The new group element is created in the document but not attached to it. The caller
            // has to append WrappedElement itself.
            xmlElement = (XmlElement) this.ownerDocument.CreateElement(name);
            xmlWrapper = new XMLElementWrapper(xmlElement);
            parameters = new List<SettingsParameterWrapper>();
            parametersName = new List<String>();
        }

        /// <summary>
        /// Creates SettingsGroupWrapper for the the given XML element.
        /// </summary>
        /// <param name="parametersGroup">Parameters group XML element.</param>
        public SettingsGroupWrapper(System.Xml.XmlElement parametersGroup)
        {
            if (parametersGroup == null)
            {
                throw new ArgumentNullException("parametersGroup");
            }

            xmlElement = parametersGroup;
            ownerDocument = xmlElement.OwnerDocument;
            xmlWrapper = new XMLElementWrapper(xmlElement);

            parameters = new List<SettingsParameterWrapper>();
            parametersName = new List<String>();

            // Create the wrapped parameters
            if (xmlElement.HasChildNodes)
            {
                // Only element children become parameters. Text, comment and other node types are
                // skipped.
                foreach (XmlNode childNode in xmlElement.ChildNodes)
                {
                    XmlElement xmlParam = childNode as XmlElement;
                    if (xmlParam != null)
                        AddNewParameterToLists(xmlParam);
                }
            }
        }

        /// <summary>
        /// WrappedXmlElement of the current instance
        /// all changes are done to the current elements item
        /// </summary>
        public System.Xml.XmlElement WrappedElement
        {
            get { return xmlElement; }
        }

        /// <summary>
        /// The name of the XML element.
        /// </summary>
        public string Name
        {
            get { return (string) WrappedElement.Name; }
        }

        /// <summary>
        /// The List of SettingsParameters
        /// </summary>
        public List<SettingsParameterWrapper> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Sets the isEditable-Property for all parameters
        /// </summary>
        /// <param name="value">True/False</param>
        public void SetLockedAttribute(bool value)
        {
            // Parameters whose isEditable is false keep their Locked state.
            foreach(SettingsParameterWrapper param in parameters)
                if (param.isEditable)
                    param.Locked = value;

        }

        /// <summary>
        /// Returns the parameter from the current group by name.
        /// </summary>
        /// <param name="name">Name of the requested parameter.</param>
        /// <returns>Found parameter or null.</returns>
        public SettingsParameterWrapper GetParameter(string name)
        {
            String nameLoc;

            if (name != null)
            {      
                nameLoc = name.ToLowerInvariant();
                
                // With duplicate names, IndexOf returns the first match, so later duplicates are
                // never found by name.
                if (parametersName.Contains(nameLoc))
                    return parameters[parametersName.IndexOf(nameLoc)];
            }
            return null;            
        }

        /// <summary>
        /// Removes the parameter with the given name.
        /// </summary>
        /// <param name="name">Name of the parameter to remove.</param>
        /// <returns>True if parameter has been found and removed.</returns>
        public bool RemoveParameter(string name)
        {
            SettingsParameterWrapper wrapper = GetParameter(name);

            if (wrapper != null)
            {
                // The element is detached from the XML before both lists are updated. Only the
                // first matching lower-cased name is removed.
                wrapper.RemoveFromParent();
                parameters.Remove(wrapper);
                parametersName.Remove(wrapper.Name.ToLowerInvariant());
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Adds new parameter XML element to the current parameters's group
        /// 
        /// NOTE: caution needed not to add the same XML element more than once.
        /// </summary>
        /// <param name="xmlParam">XML parameter element.</param>
        public SettingsParameterWrapper AddParameter(System.Xml.XmlElement xmlParam)
        {
            // AppendChild throws for a node owned by another document, so the element is imported
            // first. The returned wrapper then wraps the imported copy, not the caller's element.
            xmlParam = ImportIfForeign(xmlParam);
            SettingsParameterWrapper wrapper = new SettingsParameterWrapper(xmlParam);
            // An element already in this document keeps its identity and is moved here from any
            // previous parent. Adding it twice moves it in the XML but leaves two entries in the
            // lists.
            xmlElement.AppendChild(xmlParam);

            parameters.Add(wrapper);
            parametersName.Add(wrapper.Name.ToLowerInvariant());

            return wrapper;
        }

        /// <summary>
        /// Adds new parameter wrapper to the current parameters's group
        /// </summary>
        /// <param name="param">SettingsParameterWrapper instance for wrapping XML element.</param>
        public SettingsParameterWrapper AddParameter(SettingsParameterWrapper param)
        {
            System.Xml.XmlElement elem;

            elem = ImportIfForeign((XmlElement)param.WrappedXmlElement);
            // A new wrapper is built around the element, so the returned object is not the one
            // passed in.
            SettingsParameterWrapper wrapper = new SettingsParameterWrapper(elem);
            xmlElement.AppendChild(elem);

            parameters.Add(wrapper);
            parametersName.Add(wrapper.Name.ToLowerInvariant());

            return wrapper;
        }
        
        /// <summary>
        /// Adds new parameter.
        /// </summary>
        public SettingsParameterWrapper AddParameter(String name, object value)
        {
            return AddParameter(name, value, null);
        }
        
        /// <summary>
        /// Adds new parameter.
        /// </summary>
        public SettingsParameterWrapper AddParameter(String name, object value, Type type)
        {
            return AddParameter(name, value, type, null);
        }
        
        /// <summary>
        /// Adds new parameter.
        /// </summary>
        public SettingsParameterWrapper AddParameter(String name, object value, Type type, string unit)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            SettingsParameterWrapper wrapper = new SettingsParameterWrapper(name, value, type, ownerDocument, unit);
            xmlElement.AppendChild(wrapper.WrappedXmlElement);
            parameters.Add(wrapper);
            parametersName.Add(wrapper.Name.ToLowerInvariant());
            
            return wrapper;
        }

        /// <summary>
        /// Adds new parameter.
        /// </summary>
        public SettingsParameterWrapper InsertParameterAfter(String name, object value, String refName)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            SettingsParameterWrapper wrapper = new SettingsParameterWrapper(name, value, (Type)null, ownerDocument, (string)null);
            return InsertParameterAfter(wrapper, refName);
        }

        /// <summary>
        /// Adds new parameter.
        /// </summary>
        public SettingsParameterWrapper InsertParameterAfter(SettingsParameterWrapper parameter, String refName)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            SettingsParameterWrapper refOb = GetParameter(refName);
            if (refOb == null)
            {
                // With a null or unknown refName the parameter is appended at the end. The
                // returned wrapper is then a new instance, not the one passed in.
                return AddParameter(parameter);
            }
            else
            {
                xmlElement.InsertAfter(parameter.WrappedXmlElement, refOb.WrappedXmlElement);
                // Both lists get the same index, so they stay aligned with each other and with the
                // XML order.
                int i = parameters.IndexOf(refOb) + 1;
                parameters.Insert(i, parameter);
                parametersName.Insert(i, parameter.Name.ToLowerInvariant());
            }
            return parameter;
        }

        /// <summary>
        /// Imports the given element into the current owner document if it
        /// belongs to a different XML document
        /// </summary>
        /// <param name="element">Element to check</param>
        /// <returns>'element' itself or its imported copy belonging to the owner document</returns>
        private System.Xml.XmlElement ImportIfForeign(System.Xml.XmlElement element)
        {
            // ImportNode with deep set to true copies attributes and all descendants. A null
            // element throws here.
            if (!element.OwnerDocument.Equals(ownerDocument))
                return (XmlElement)ownerDocument.ImportNode(element, true);
            else
                return element;
        }

        /// <summary>
        /// Sets value of parameter with a name given. 
        /// Creates new parameter entry if not found in the settings.
        /// </summary>
        public void SetParameterValue(String parameterName, object value)
        {
            if (parameterName == null)
            {
                // A null name is ignored silently instead of throwing.
                return;
            }

            if (GetParameter(parameterName) == null)
            {
                AddParameter(parameterName, value);
            }
            // The second lookup finds the parameter just added when it was missing.
            GetParameter(parameterName).Value = value;
        }

        private void AddNewParameterToLists(System.Xml.XmlElement xmlParam)
        {
            parameters.Add(new SettingsParameterWrapper(xmlParam));

            parametersName.Add(parameters[parameters.Count - 1].Name.ToLowerInvariant());
        }

        /// <summary>
        /// Sets the parameters values equal to
        /// where the name of the parameter is also contained in the target xml elment
        /// </summary>
        /// <param name="sourceDesc">XML Element to compare with; If null, does nothing</param>
        public void SetEqual(System.Xml.XmlElement sourceDesc)
        {
            SetEqual(sourceDesc, null);
        }

        /// <summary>
        /// Sets the parameters values equal to
        /// where the name of the parameter is also contained in the target xml elment
        /// parameters passed with 'preserve' parameter will be untouched.
        /// </summary>
        /// <param name="sourceDesc">XML Element to compare with; If null, does nothing</param>
        /// <param name="preserve">Parameters to preserve when setting all equal.</param>
        public void SetEqual(System.Xml.XmlElement sourceDesc, List<string> preserve)
        {
            if (sourceDesc == null)
            {
                return;
            }
            try
            {
                SettingsGroupWrapper source = new SettingsGroupWrapper(sourceDesc);
                string lastDefined;
                foreach (SettingsParameterWrapper param in this.parameters)
                {
                    // Preserve entries are matched case-sensitively against the parameter name,
                    // unlike GetParameter, which ignores case.
                    if (preserve == null || !preserve.Contains(param.Name))
                    {
                        try
                        {
                            SettingsParameterWrapper sourceParamWrapper = source.GetParameter(param.Name);
                            if (sourceParamWrapper != null)
                            {
                                if (param.Values != null && param.Values.Count > 0)
                                {
                                    // The allowed-values list holds invariant-culture strings, so
                                    // the source value is copied only when its string form is in
                                    // that list or the parameter accepts custom values. Otherwise
                                    // the current value stays.
                                    bool valueFound = param.Values.Contains(String.Format(CultureInfo.InvariantCulture.NumberFormat, sourceParamWrapper.Value.ToString(), new object[0]));
                                    if (valueFound)
                                    {
                                        param.Value = sourceParamWrapper.Value;
                                    }
                                    else if(param.CustomValues)
                                    {
                                        param.Value = sourceParamWrapper.Value;
                                    }
                                }
                                else
                                {
                                    param.Value = sourceParamWrapper.Value;
                                }
                            }
                        }
                        catch { }
                    }
                }

                lastDefined = null;
                // Each user-defined source parameter is inserted after the source parameter just
                // before it, which keeps the source order. lastDefined advances on every source
                // parameter, not only on user-defined ones.
                foreach (SettingsParameterWrapper param in source.Parameters)
                {
                    if (param.GetAttributeBoolean("userDefined"))
                    {
                        // When sourceDesc belongs to this document, nothing is imported and the
                        // element is moved out of sourceDesc into this group. A foreign element is
                        // deep-copied.
                        SettingsParameterWrapper newParam = new SettingsParameterWrapper(this.ImportIfForeign(param.WrappedXmlElement));
                        this.InsertParameterAfter(newParam, lastDefined);
                    }
                    lastDefined = param.Name;
                }
            }
            catch (Exception ex)
            {
                Daltalix.Common.Log.Error("Error setting equal the Settings group", ex);
                Daltalix.Common.Messages.Error("Error setting equal the Settings group");
            }
        }
    }
}

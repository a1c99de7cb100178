using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics.Contracts;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Класс-обертка для хранения и обработки описания параметров и расчетных формул для 
    /// типовых устройств
    /// </summary>
    public class DeviceDescriptionWrapper
    {
        #region Fields

        XmlDocument WrappedXmlDocument;
        XMLElementWrapper WrappedElementWrapper;
        XmlElement WrappedXmlElement;

        Dictionary<string, SettingsGroupWrapper> WrappedParamGroups;
        Dictionary<string, SettingsParameterWrapper> WrappedParameters;
        List<SettingsParameterWrapper> WrappedEditableParameters;        
        List<SettingsParameterWrapper> WrappedDataPoints;
        

        #endregion
        #region Constructors
        /// <summary>
        /// Конструктор, создающий пустое описание настроек прибора
        /// </summary>
        public DeviceDescriptionWrapper()
        {
            WrappedXmlDocument = new XmlDocument();
            // An empty description still has a "Root" document element, so groups can be appended
            // to it at once.
            WrappedXmlElement = (XmlElement)WrappedXmlDocument.CreateElement("Root");
            WrappedXmlDocument.AppendChild(WrappedXmlElement);
            WrappedElementWrapper = new XMLElementWrapper(WrappedXmlElement);
            WrappedParamGroups = new Dictionary<string, SettingsGroupWrapper>();
            WrappedParameters = new Dictionary<string, SettingsParameterWrapper>();
            WrappedEditableParameters = new List<SettingsParameterWrapper>();
            WrappedDataPoints = new List<SettingsParameterWrapper>();
        }
        /// <summary>
        /// Конструктор, заполняющий строкой с описанием параметров
        /// </summary>
        /// <param name="deviceDescription">Описание параметров прибора. Обычно это свойство из записи в
        /// таблице DeviceTypes</param>
        [ContractVerification(true)]
        public DeviceDescriptionWrapper(XmlElement deviceDescription)
        {
            if (deviceDescription == null)
                throw new ArgumentNullException("deviceDescription");
            // The wrapper edits the caller's element and its owner document in place. New groups
            // are created in this document so that AppendChild accepts them.
            WrappedXmlDocument = deviceDescription.OwnerDocument;
            WrappedXmlElement = deviceDescription;
            WrappedElementWrapper = new XMLElementWrapper(WrappedXmlElement);
            WrappedParamGroups = new Dictionary<string, SettingsGroupWrapper>();
            WrappedParameters = new Dictionary<string, SettingsParameterWrapper>();
            WrappedEditableParameters = new List<SettingsParameterWrapper>();
            WrappedDataPoints = new List<SettingsParameterWrapper>();
            if (deviceDescription.HasChildNodes)
            {
                foreach(XmlNode item in deviceDescription.ChildNodes)
                {
                    // Only element children are groups; text and comment nodes are skipped.
                    if (item is XmlElement)
                        AddParamGroup((XmlElement)item);
                }
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Устанавливает значение признака Locked для всех групп параметров/
        /// </summary>
        public void SetLockedAttribute(bool value)
        {
            // Only groups are changed; the lock state is applied through each group wrapper.
            foreach (var pair in WrappedParamGroups)
            {
                pair.Value.SetLockedAttribute(value);
            }
        }
        /// <summary>
        /// Возвращает описание параметра с заданным именем
        /// </summary>
        /// <param name="name">Имя параметра</param>
        public SettingsParameterWrapper GetParameter(string name)
        {
            // The null check comes first because Dictionary.ContainsKey throws on a null key.
            if (name != null && WrappedParameters.ContainsKey(name))
                return WrappedParameters[name];
            else
                return null;
        }
        /// <summary>
        /// Возвращает группу параметров с заданным именем
        /// </summary>
        /// <param name="name">Имя группы</param>
        /// <returns>Группа параметров</returns>
        public SettingsGroupWrapper GetParameterGroup(string name)
        {
            if (name != null && WrappedParamGroups.ContainsKey(name))
                return WrappedParamGroups[name];
            else
                return null;
        }
        /// <summary>
        /// Возвращает словарь параметров для вычислений
        /// </summary>
        public Dictionary<string, SettingsParameterWrapper> ParametersDictionary
        {
            get
            {
                // This returns the live internal dictionary. Changes made through it do not touch
                // the XML or the other lists.
                return WrappedParameters;
            }
        }
        /// <summary>
        /// Возвращает список редактируемых параметров
        /// </summary>
        public List<SettingsParameterWrapper> EditableParameters
        {
            get
            {
                return WrappedEditableParameters;
            }
        }
        /// <summary>
        /// Возвращает список параметров системы данных
        /// </summary>
        public List<SettingsParameterWrapper> DataPoints
        {
            get
            {
                return WrappedDataPoints;
            }
        }

        public string DeviceAddress
        {
            get
            {
                // "IEC" takes precedence over "COM"; the result is null when neither exists.
                SettingsParameterWrapper parameter = GetParameter("IEC");
                if (parameter == null)
                    parameter = GetParameter("COM");
                if (parameter != null)
                    return parameter.Value.ToString();
                else
                    return null;
            }
        }
        /// <summary>
        /// Добавляет еще одну точку данных в соответвующий раздел описания
        /// </summary>
        public void AddDataPoint(double x, double y)
        {
            SettingsParameterWrapper dp;
            SettingsGroupWrapper dataGroup;
            // The "Data" group is created only on the first data point, in this document, and
            // appended under the root.
            if (!WrappedParamGroups.ContainsKey("Data"))
            {
                dataGroup = new SettingsGroupWrapper("Data", this.WrappedXmlDocument);                
                WrappedXmlElement.AppendChild(dataGroup.WrappedElement);
                WrappedParamGroups.Add(dataGroup.Name, dataGroup);
            }
            dp = new SettingsParameterWrapper("DataPoint",null,typeof(Double),this.WrappedXmlDocument);
            dp.X = x;
            dp.Y = y;
            // The list stores the object returned by the group, not dp itself.
            WrappedDataPoints.Add(WrappedParamGroups["Data"].AddParameter(dp));

        }
        /// <summary>
        /// Добавляет группу параметров, если она еще не создана
        /// </summary>
        /// <param name="GroupName">Имя группы для добавления</param>
        protected void addParametersGroupIfNotExists(string GroupName)
        {
            SettingsGroupWrapper parametersGroup;

            // An existing group of the same name is left as it is, and nothing is appended twice.
            if (!WrappedParamGroups.ContainsKey(GroupName))
            {
                parametersGroup = new SettingsGroupWrapper(GroupName, this.WrappedXmlDocument);                
                WrappedXmlElement.AppendChild(parametersGroup.WrappedElement);
                WrappedParamGroups.Add(parametersGroup.Name, parametersGroup);
            }
        }
        /// <summary>
        /// Добавляет группу параметров, если она еще не создана
        /// </summary>
        /// <param name="group">Группа для добавления</param>
        public void addParametersGroupIfNotExists(SettingsGroupWrapper group)
        {
            SettingsGroupWrapper parametersGroup;

            if (group != null && !WrappedParamGroups.ContainsKey(group.Name))
            {
                // ImportNode is required because a node from another document cannot be appended
                // here. The imported deep copy is what gets wrapped, so later edits do not reach
                // the passed group.
                parametersGroup = new SettingsGroupWrapper((XmlElement)WrappedXmlDocument.ImportNode(group.WrappedElement,true));
                this.WrappedXmlElement.AppendChild(parametersGroup.WrappedElement);
                WrappedParamGroups.Add(parametersGroup.Name, parametersGroup);
                foreach (SettingsParameterWrapper parameter in parametersGroup.Parameters)
                {
                    // A parameter already listed is skipped, which keeps the editable list free of
                    // repeats when groups share wrapper objects.
                    if (!this.WrappedEditableParameters.Contains(parameter) && parameter.isEditable)
                    {
                        WrappedEditableParameters.Add(parameter);
                    }
                    // When a name repeats, the first parameter stays in the dictionary. Later ones
                    // remain only in the group and in the XML.
                    if(!WrappedParameters.ContainsKey(parameter.Name))
                        WrappedParameters.Add(parameter.Name, parameter);                    
                }
            }
        }
        /// <summary>
        /// Возвращает описание группы параметров с заданным именем
        /// </summary>
        /// <param name="name">Имя группы</param>
        public SettingsGroupWrapper GetParamererGroup(string name)
        {
            // A null name reaches ContainsKey directly and throws ArgumentNullException, unlike
            // GetParameterGroup, which returns null.
            if (WrappedParamGroups.ContainsKey(name))
                return WrappedParamGroups[name];
            else
                return null;
        }
        /// <summary>
        /// Добавляет один параметр в коллекцию
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение параметра</param>        
        public void AddParameter(string name, object value)
        {
            AddParameter(name, value, null);
        }
        /// <summary>
        /// Добавляет один параметр в коллекцию
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение параметра</param>
        /// <param name="type">Тип параметра</param>
        public void AddParameter(string name, object value, Type type)
        {
            AddParameter(name, value, type, null);
        }
        /// <summary>
        /// Добавляет один параметр в коллекцию
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение параметра</param>
        /// <param name="type">Тип параметра</param>
        /// <param name="unit">Единицы измерения</param>
         [ContractVerification(true)]
        public void AddParameter(string name, object value, Type type, string unit)
        {
            SettingsParameterWrapper parameter;            
            if (name == null)
                throw new ArgumentNullException("name");
            // The "Parameters" group is created on demand, so the lookup on the next line always
            // finds it.
            addParametersGroupIfNotExists("Parameters");
            parameter = WrappedParamGroups["Parameters"].AddParameter(name, value, type, unit);
            // The parameter goes on the editable list without an isEditable check. If its name is
            // already known, the dictionary keeps the earlier parameter.
            WrappedEditableParameters.Add(parameter);
            if (!WrappedParameters.ContainsKey(parameter.Name))
                WrappedParameters.Add(parameter.Name, parameter);

        }
        /// <summary>
        /// Добавляет один параметр в группу параметров
        /// </summary>
         [ContractVerification(true)]
        public void AddParameter(XmlElement parameter)
        {
            SettingsParameterWrapper newParameter;            
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            addParametersGroupIfNotExists("Parameters");
            newParameter = WrappedParamGroups["Parameters"].AddParameter(parameter);
            // As in the name-based overload, the editable list always grows, while the dictionary
            // keeps the first parameter of a given name.
            WrappedEditableParameters.Add(newParameter);
            if (!WrappedParameters.ContainsKey(newParameter.Name))
                WrappedParameters.Add(newParameter.Name, newParameter);
        }
        /// <summary>
        /// Удаляет параметр из коллекции
        /// </summary>
        /// <param name="name">Имя удаляемого параметра</param>
        public bool RemoveParameter(string name)
        {
            SettingsParameterWrapper param = GetParameter(name);
            if (param != null)
            {
                param.RemoveFromParent();
                // Removal works by name through the dictionary. Data points loaded by the
                // constructor are not in it and cannot be removed here.
                WrappedParameters.Remove(name);
                WrappedEditableParameters.Remove(param);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Создает клон текущего объекта
        /// </summary>
        /// <returns>Новый объект, аналогичный текущему</returns>
        public DeviceDescriptionWrapper Clone()
        {
            // The deep copy is reparsed, so the clone gets its own dictionaries and wrappers. Its
            // element belongs to the same owner document but has no parent.
            return new DeviceDescriptionWrapper((XmlElement)WrappedXmlElement.CloneNode(true));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Возвращает базовый элемент XML с описанием устройства
        /// </summary>
        public XmlElement WrappedElement
        {
            get
            {
                return WrappedXmlElement;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Возвращает группу параметров
        /// </summary>
        /// <param name="element">Элемент XML для парсинга</param>
        /// <returns>Группа параметров, загруженная из XML элемента</returns>
        private SettingsGroupWrapper AddParamGroup(XmlElement element)
        {           
            SettingsGroupWrapper group = new SettingsGroupWrapper(element);
            // Dictionary.Add throws ArgumentException if the XML holds two groups with the same
            // name.
            this.WrappedParamGroups.Add(group.Name, group);
            foreach (SettingsParameterWrapper parameter in group.Parameters)
            {
                /*
                 * Разбиваем параметры на который можно менять и на тех которые 
                 * невозможно менять. При загрузке DataPoint загружается с признаком
                 * не редактируемый
                 */ 
                if (parameter.Name == "DataPoint")
                    WrappedDataPoints.Add(parameter);
                else if (!this.WrappedParameters.ContainsKey(parameter.Name))
                { 
                    this.WrappedParameters.Add(parameter.Name, parameter);
                    if (parameter.isEditable)
                        this.WrappedEditableParameters.Add(parameter);                    
                }
            }
            return group;
        }
        #endregion
    }
}

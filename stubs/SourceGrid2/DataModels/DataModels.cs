// Stand-in for SourceGrid2: cell editors (a text box, or a combo box with listed values).
using System;
using System.ComponentModel;
using System.Globalization;
using SourceLibrary.ComponentModel.Validator;

namespace SourceGrid2.DataModels
{
    /// <summary>The editor of a cell: how its value is shown as text and read back from text.</summary>
    public interface IDataModel : IValidator
    {
        Type ValueType { get; }

        string ValueToString(object value);

        /// <summary>Converts typed text to the value type; throws when it is not valid.</summary>
        object StringToValue(string text);
    }

    public abstract class DataModelBase : IDataModel
    {
        protected DataModelBase(Type valueType)
        {
            ValueType = valueType ?? typeof(string);
            AllowNull = true;
            AllowStringConversion = true;
        }

        public Type ValueType { get; private set; }
        public bool AllowNull { get; set; }
        public bool AllowStringConversion { get; set; }

        public virtual string ValueToString(object value)
        {
            if (value == null)
                return string.Empty;
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public virtual object StringToValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                if (AllowNull)
                    return ValueType == typeof(string) ? string.Empty : null;
                throw new FormatException("A value is required.");
            }
            if (!AllowStringConversion)
                throw new FormatException("'" + text + "' is not an allowed value.");
            if (ValueType == typeof(string) || ValueType == typeof(object))
                return text;
            TypeConverter converter = TypeDescriptor.GetConverter(ValueType);
            return converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
        }
    }

    /// <summary>Edits the value in a text box.</summary>
    public class EditorTextBox : DataModelBase
    {
        public EditorTextBox(Type valueType) : base(valueType)
        {
        }
    }

    /// <summary>Edits the value in a combo box offering <see cref="StandardValues"/>.</summary>
    public class EditorComboBox : DataModelBase
    {
        public EditorComboBox(Type valueType, object[] standardValues, bool standardValuesExclusive)
            : base(valueType)
        {
            StandardValues = standardValues ?? new object[0];
            StandardValuesExclusive = standardValuesExclusive;
        }

        public object[] StandardValues { get; set; }

        /// <summary>Only the listed values can be chosen.</summary>
        public bool StandardValuesExclusive { get; set; }

        public override object StringToValue(string text)
        {
            foreach (object item in StandardValues)
            {
                if (item != null && ValueToString(item) == text)
                    return item;
            }
            if (StandardValuesExclusive && !string.IsNullOrEmpty(text))
                throw new FormatException("'" + text + "' is not one of the listed values.");
            return base.StringToValue(text);
        }
    }
}

// Stand-in for SourceLibrary: the validation settings of a value editor.
namespace SourceLibrary.ComponentModel.Validator
{
    public interface IValidator
    {
        /// <summary>Whether an empty entry is accepted (as null).</summary>
        bool AllowNull { get; set; }

        /// <summary>Whether typed text is converted to the value type (else only listed values are accepted).</summary>
        bool AllowStringConversion { get; set; }
    }
}

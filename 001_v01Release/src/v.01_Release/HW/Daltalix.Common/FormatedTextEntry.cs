using System.Text;

namespace Daltalix.Common
{
	/// <summary>
	/// One run of text with its format attribute, as FormatedTextParser splits it
	/// </summary>
	public class FormatedTextEntry
	{
		public enum FormatAttributes
		{
			NONE,
			BOLD
		}

		private readonly StringBuilder text;
		private FormatAttributes attribute = FormatAttributes.NONE;

		public FormatedTextEntry(string text)
		{
			this.text = new StringBuilder(text);
		}

		public void Append(string value)
		{
			text.Append(value);
		}

		public void setAttribute(FormatAttributes attribute)
		{
			this.attribute = attribute;
		}

		public FormatAttributes Attribute
		{
			get { return attribute; }
		}

		public string Text
		{
			get { return text.ToString(); }
		}

		public override string ToString()
		{
			return Text;
		}
	}
}

/*
 * Splits a string into plain runs and bold runs, where bold text sits between "<b>" and "</b>".
 * For each '<' found, two entries are added: the text before it, and either the enclosed bold text
 * or an empty entry. An unmatched '<' stays in the plain entry as a literal character. Text after
 * the last '<' becomes a final plain entry, and null input yields an empty list.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Common
{
	public class FormatedTextParser
	{
		public static List<FormatedTextEntry> parse(string text)
		{
			List<FormatedTextEntry> result = new List<FormatedTextEntry>();

			int formatStartIndex = 0;
			int currentPosition = 0;

			if (text != null)
			{
				int diff = 0;

				// The search resumes at currentPosition, which always moves past the '<' just
				// handled, so the loop ends.
				while((formatStartIndex = text.IndexOf("<", currentPosition)) > -1)
				{
					int start = 0;
					int end = 0;

					FormatedTextEntry unformatedEntry = new FormatedTextEntry(string.Empty);
					FormatedTextEntry formatedEntry = new FormatedTextEntry(string.Empty);

					bool hasMatch = false;
					

					//There is text in front of a format-attribut. So this text has to be added to a standard
					//FormatedTextEntry and added to the result
					diff = formatStartIndex - currentPosition;
					if (diff > 0)
					{
						unformatedEntry.Append(text.Substring(currentPosition, diff));
					}

					start = formatStartIndex;
					end = text.IndexOf(">", start);
					if (end > 0)
					{
						string formatBeginTag = text.Substring(start, end - start + 1);
						// The closing tag is built from the opening tag exactly as written, so
						// "<B>" must be closed by "</B>".
						string formatEndTag = formatBeginTag.Replace("<", "</");
						int formatEndIndex = text.IndexOf(formatEndTag, end);

						if (formatEndIndex > 0)
						{
							int formatEnd = formatEndIndex + formatEndTag.Length;

							FormatedTextEntry.FormatAttributes formatAttribute = DetermineFormatAttributeFromTag(formatBeginTag);
							if (formatAttribute != FormatedTextEntry.FormatAttributes.NONE)
							{
								// For "a<b>xy</b>z": '<' is at 1, so "a" is plain. '>' is at 3 and
								// "</b>" is at 6, so the bold text is "xy" and the position moves
								// to 10. The tail "z" is added after the loop.
								formatedEntry.Append(text.Substring(end + 1, formatEndIndex - end - 1));
								formatedEntry.setAttribute(formatAttribute); 

								currentPosition = formatEnd;

								hasMatch = true;
							}
						}
					}

					//There was a '<' character but no format attribute. So append this '<' to the unformated
					//entry and continue
					if (!hasMatch)
					{
						// For "1<2" there is no '>', so the entries are "1<" and an empty one, and
						// the tail is "2".
						unformatedEntry.Append("<");
						currentPosition = start + 1;
					}

					result.Add(unformatedEntry);
					result.Add(formatedEntry);
				}

				diff = text.Length - currentPosition;
				if (diff > 0)
				{
					result.Add(new FormatedTextEntry(text.Substring(currentPosition, diff)));
				}
			}

			return result;
		}

		/// <summary>
		/// Only "&lt;b&gt;" is recognised, in any letter case. Any other tag returns NONE, and that
		/// tag's '&lt;' is then treated as plain text.
		/// </summary>
		private static FormatedTextEntry.FormatAttributes DetermineFormatAttributeFromTag(string tag)
		{
			if (tag != null && tag.ToLower().Equals("<b>"))
			{
				return FormatedTextEntry.FormatAttributes.BOLD;
			}
			return FormatedTextEntry.FormatAttributes.NONE;
		}
	}
}

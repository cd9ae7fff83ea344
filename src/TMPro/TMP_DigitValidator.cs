using System;
namespace TMPro
{
	[Serializable]
	public class TMP_DigitValidator : TMP_InputValidator
	{
		public override char Validate(ref string text, ref int pos, char ch)
		{
			// Only ASCII 0 to 9 pass. Returning '\0' rejects the character.
			if (ch < '0' ||  ch > '9')
			{
				return '\0';
			}
			// A custom validator edits the text itself: the digit is appended and pos moves past it.
			text += ch;
			pos++;
			return ch;
		}
	}
}

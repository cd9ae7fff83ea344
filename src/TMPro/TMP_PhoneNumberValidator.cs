/*
 * Builds a phone number of the form (ddd) ddd-dddd one digit at a time. Non-digits are refused,
 * and the brackets, space and dash are added by the validator itself. The loop runs from 0 to the
 * current text length, but only the case equal to that length appends anything. The caret position
 * left behind is the one set by that last case.
 */
using System;
using UnityEngine;
namespace TMPro
{
	[Serializable]
	public class TMP_PhoneNumberValidator : TMP_InputValidator
	{
		public override char Validate(ref string text, ref int pos, char ch)
		{
			Debug.Log("Trying to validate...");
			if (ch < '0' || ch > '9')
			{
				return '\0';
			}
			int length = text.Length;
			for (int i = 0; i < length + 1; i++)
			{
				switch (i)
				{
				case 0:
					if (i == length)
					{
						text = "(" + ch;
					}
					pos = 2;
					break;
				case 1:
					if (i == length)
					{
						text += ch;
					}
					pos = 2;
					break;
				case 2:
					if (i == length)
					{
						text += ch;
					}
					pos = 3;
					break;
				// For example, text "(55" has length 3, so case 3 appends the digit and ") ",
				// giving "(555) " with pos 6.
				case 3:
					if (i == length)
					{
						text = text + ch + ") ";
					}
					pos = 6;
					break;
				case 4:
					if (i == length)
					{
						text = text + ") " + ch;
					}
					pos = 7;
					break;
				case 5:
					if (i == length)
					{
						text = text + " " + ch;
					}
					pos = 7;
					break;
				case 6:
					if (i == length)
					{
						text += ch;
					}
					pos = 7;
					break;
				case 7:
					if (i == length)
					{
						text += ch;
					}
					pos = 8;
					break;
				case 8:
					if (i == length)
					{
						text = text + ch + "-";
					}
					pos = 10;
					break;
				case 9:
					if (i == length)
					{
						text = text + "-" + ch;
					}
					pos = 11;
					break;
				case 10:
					if (i == length)
					{
						text += ch;
					}
					pos = 11;
					break;
				case 11:
					if (i == length)
					{
						text += ch;
					}
					pos = 12;
					break;
				case 12:
					if (i == length)
					{
						text += ch;
					}
					pos = 13;
					break;
				case 13:
					if (i == length)
					{
						text += ch;
					}
					pos = 14;
					break;
				}
			}
			return ch;
		}
	}
}

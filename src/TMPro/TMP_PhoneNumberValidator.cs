using System;
using UnityEngine;
using TMPro;

namespace TMPro
{
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Validation Function for Numbers.
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            // Check for valid characters.
            if (ch < 48 || ch > 57)
                return (char)0;

            // Length is read once, before any append, so only one case can match and each call
            // adds a single group.
            int length = text.Length;

            // Every case up to the current length runs and each one overwrites pos, but text
            // changes only where i equals length. So the caret ends at the pos set by the last
            // case reached.
            for (int i = 0; i < length + 1; i++)
            {
                // Format string with parenthesis and - to format (123) 456-7890
                switch (i)
                {
                    case 0:
                        // insert ( at the beginning
                        if (i == length) text = "(" + ch;
                        pos = 2; break;
                    case 1:
                        // add area code
                        if (i == length) text = text + ch;
                        pos = 2; break;
                    case 2 :
                        // add area code
                        if (i == length) text = text + ch;
                        pos = 3; break;
                    case 3 :
                        // add ) after area code
                        if (i == length) text = text + ch + ") ";
                        // For example, "(12" of length 3 becomes "(123) " with pos 6, so the next
                        // digit lands after the space.
                        pos = 6; break;
                    case 4 :
                        // insert ) in case area code is changed after the fact.
                        if (i == length) text = text + ") " + ch;
                        pos = 7; break;
                    case 5:
                        // insert a space in case area code is changed after the fact
                        if (i == length) text = text + " " + ch;
                        pos = 7; break;
                    case 6 :
                        // add phone number
                        if (i == length) text = text + ch;
                        pos = 7; break;
                    case 7 :
                        // add phone number
                        if (i == length) text = text + ch;
                        pos = 8; break;
                    case 8 :
                        // add - after phone number
                        if (i == length) text = text + ch + "-";
                        pos = 10; break;
                    case 9 :
                        // insert phone number dash at the wrong location.
                        if (i == length) text = text + "-" + ch;
                        pos = 11; break;
                    case 10 :
                        // add phone number after the dash.
                        if (i == length) text = text + ch;
                        pos = 11; break;
                    case 11 :
                        // Add phone number after dash
                        if (i == length) text = text + ch;
                        pos = 12; break;
                    case 12 :
                        // Add phone number after dash
                        if (i == length) text = text + ch;
                        pos = 13; break;
                    case 13 :
                        // Append phone number text(current length); left portion of phone number
                        if (i == length) text = text + ch;
                        pos = 14; break;
                    // At 14 characters or more nothing is appended, pos stays 14 and ch is still
                    // returned.
                    default :
                        break;
                }
            }

            return ch;
        }
    }
}

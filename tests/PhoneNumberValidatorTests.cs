using TMPro;
using Xunit;

namespace Scrpts.Tests
{
    public class PhoneNumberValidatorTests
    {
        [Fact]
        public void DigitsTypedOneAtATimeAreFormattedAndALetterIsRefused()
        {
            var validator = new TMP_PhoneNumberValidator();
            string text = "";
            int pos = 0;

            foreach (char ch in "555a1234567")
            {
                string before = text;
                char accepted = validator.Validate(ref text, ref pos, ch);
                if (char.IsLetter(ch))
                {
                    Assert.Equal((char)0, accepted);
                    Assert.Equal(before, text);
                }
            }

            Assert.Equal("(555) 123-4567", text);
        }
    }
}

/*
 * Checks the static checks of InputValidator: the required MRN, optional fields that accept null
 * or empty, the two age ranges, the date parts, and the keystroke filter StringValidator, which
 * picks its rules from the control name. Each case is one accept or refuse at a length or
 * character boundary.
 */
using Dorvetec.Trinethra.Validation;
using Xunit;

namespace Trinethra.Tests.Validation
{
    public class InputValidatorTests
    {
        [Fact]
        public void MrnIsRequiredWithinLengthAndCharacterRules()
        {
            Assert.True(InputValidator.ValidateMrn("MRN-0042"));
            // Empty and single-character MRNs fail, as do 21 characters; '-' is allowed but '#' is
            // not.
            Assert.False(InputValidator.ValidateMrn(""));
            Assert.False(InputValidator.ValidateMrn("A"));
            Assert.False(InputValidator.ValidateMrn(new string('1', 21)));
            Assert.False(InputValidator.ValidateMrn("MRN#42"));
        }

        [Fact]
        public void OptionalFieldsAcceptEmptyAndRefuseBadCharactersOrLength()
        {
            // Empty passes because the field is optional; brackets, spaces and hyphens count as
            // allowed, five digits is too short, and '*' is refused.
            Assert.True(InputValidator.ValidatePhoneNumber(""));
            Assert.True(InputValidator.ValidatePhoneNumber("(080) 123-456"));
            Assert.False(InputValidator.ValidatePhoneNumber("12345"));
            Assert.False(InputValidator.ValidatePhoneNumber("123456*"));

            Assert.True(InputValidator.ValidateName(null));
            Assert.True(InputValidator.ValidateName("Anil K. Rao"));
            // Null passes, 25 characters is too long, and ';' is refused while spaces and '.'
            // pass.
            Assert.False(InputValidator.ValidateName(new string('a', 25)));
            Assert.False(InputValidator.ValidateName("Rao;"));

            Assert.True(InputValidator.ValidateEmail("doctor@clinic.in"));
            // An underscore in the local part is refused.
            Assert.False(InputValidator.ValidateEmail("doc_tor@clinic.in"));
        }

        [Fact]
        public void AgeRangesDifferForNeoHD()
        {
            // Null is accepted, and 0 and 1000 lie outside the normal range, while NeoHD accepts 0
            // up to 9999.
            Assert.True(InputValidator.ValidateAge(null));
            Assert.False(InputValidator.ValidateAge(0));
            Assert.False(InputValidator.ValidateAge(1000));
            Assert.True(InputValidator.ValidateAgeForNeoHD(0));
            Assert.True(InputValidator.ValidateAgeForNeoHD(9999));
            Assert.False(InputValidator.ValidateAgeForNeoHD(10000));
        }

        [Fact]
        public void DateNeedsAllThreeParts()
        {
            Assert.True(InputValidator.ValidateDate("2024", "05", "17"));
            // An empty part fails the whole date.
            Assert.False(InputValidator.ValidateDate("2024", "", "17"));
        }

        [Fact]
        public void KeystrokeFilterFollowsTheControlName()
        {
            // With the last three arguments 0, "" and 0, a name box takes letters and refuses
            // digits, and an MRN box takes '-'.
            Assert.True(InputValidator.StringValidator("a", "FirstNameTxt", 0, "", 0));
            Assert.False(InputValidator.StringValidator("1", "FirstNameTxt", 0, "", 0));
            Assert.True(InputValidator.StringValidator("-", "MRNTxt", 0, "", 0));
            // A '0' is refused with 0, "" and 0 but accepted with 1, "1" and 1, the existing text.
            Assert.False(InputValidator.StringValidator("0", "BirthWeightTxt", 0, "", 0));
            Assert.True(InputValidator.StringValidator("0", "BirthWeightTxt", 1, "1", 1));
            Assert.False(InputValidator.StringValidator("a", "Systolic_Pressure", 1, "1", 1));
            Assert.True(InputValidator.StringValidator("5", "pog_tbx", 0, "", 0));
            // The pog box takes a digit with empty text but refuses '8' after "32+".
            Assert.False(InputValidator.StringValidator("8", "pog_tbx", 0, "32+", 3));
            // A control name without rules refuses every key.
            Assert.False(InputValidator.StringValidator("x", "UnknownBox", 0, "", 0));
        }
    }
}

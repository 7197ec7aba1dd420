/*
 * Defines the short product codes used across the application and maps each one to display names,
 * a field-of-view value, a pupil-dilation flag, a manufacturer and variant groups. Each mapping is
 * a switch on the exact, case-sensitive code string, and each method has its own fallback for
 * codes it does not list. The switches do not all cover the same codes, so one code can get a
 * value from one method and an empty string from another.
 */
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Util
{
    public static class ProductCodes
    {
        public const string CLASSIC40 = "CLS";
        public const string CLASSIC45 = "CLS45";
        public const string CLASSIC45W = "CLSW";
        public const string CLASSIC6_4 = "C64";
        public const string CLASSICHD = "CHD";
        public const string ULTIMA = "ULT";
        public const string NEO = "NEO";
        public const string NEOHD = "NHD";
        public const string NEOHDFA = "NHDFA";
        public const string VPD = "VPD";
        public const string SlitLamp = "SL";
        /// <summary>
        /// CLASSICPLUS appears in no switch below, so every method gives it the default: empty
        /// names, a field of view of 45, no dilation flag and the first manufacturer string.
        /// </summary>
        public const string CLASSICPLUS = "CLP";
        /// <summary>
        /// The three classic codes share one display name; unknown and null codes return an empty
        /// string.
        /// </summary>
        public static string GetNameForcode(string code)
        {
            switch (code)
            {
                case CLASSIC40:
                case CLASSIC45:
                case CLASSIC45W:
                    return "3nethra classic";
                case CLASSIC6_4:
                    return "3nethra classic 6.4";
                case CLASSICHD:
                    return "3nethra classic HD";
                case ULTIMA:
                    return "3nethra ultima";
                case NEO:
                    return "3nethra neo";
                case NEOHD:
                    return "3nethra neo HD";
                case NEOHDFA:
                    return "3nethra neo HD FA";
                case VPD:
                    return "Vantage Plus Digital";
                case SlitLamp:
                    return "Pellavel Slit Lamp";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unknown and null codes fall to 45, the same value as most listed codes, so a result of
        /// 45 does not prove the code was recognized. The plain neo code gives 120 and both neo HD
        /// codes give 150.
        /// </summary>
        public static int GetFovForCode(string code)
        {
            switch (code)
            {
                case CLASSIC40:
                    return 40;

                case CLASSIC45:
                    return 45;

                case CLASSIC45W:
                    return 45;

                case CLASSIC6_4:
                    return 45;

                case CLASSICHD:
                    return 45;

                case ULTIMA:
                    return 45;

                case NEO:
                    return 120;

                case NEOHD:
                    return 150;

                case NEOHDFA:
                    return 150;

                case VPD:
                    return 45;

                case SlitLamp:
                    return 45;
                default:
                    return 45;
            }
        }


        /// <summary>
        /// Returns "YES" only for NEOHD and NEOHDFA; every other code, known or not, returns an
        /// empty string rather than a negative value.
        /// </summary>
        public static string GetPupilDilated(string code)
        {
            switch (code)
            {
                case CLASSIC40:
                    return string.Empty;

                case CLASSIC45:
                    return string.Empty;

                case CLASSIC45W:
                    return string.Empty;

                case CLASSIC6_4:
                    return string.Empty;

                case CLASSICHD:
                    return string.Empty;

                case ULTIMA:
                    return string.Empty;

                case NEO:
                    return string.Empty;

                case NEOHD:
                    return "YES";

                case NEOHDFA:
                    return "YES";

                case VPD:
                    return string.Empty;

                case SlitLamp:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// These return a new list on every call, so a caller may change its copy without affecting
        /// other callers.
        /// </summary>
        public static List<string> GetClassicVariants()
        {
            return new List<string> { CLASSIC40, CLASSIC45, CLASSIC45W };
        }

        public static List<string> GetClassicHDVariants()
        {
            return new List<string> { CLASSICHD };
        }
        public static List<string> GetClassic64Variants()
        {
            return new List<string> { CLASSIC6_4 };
        }
        public static List<string> GetNeoHDVariants()
        {
            return new List<string> { NEOHD, NEOHDFA };
        }

        /// <summary>
        /// NEOHDFA has no case here, so it returns an empty string, unlike in GetNameForcode. The
        /// SlitLamp case returns the code itself, "SL".
        /// </summary>
        public static string GetShortNameForCode(string code)
        {
            switch (code)
            {
                case CLASSIC40:
                case CLASSIC45:
                case CLASSIC45W:
                    return "classic";
                case CLASSIC6_4:
                    return "classic6.4";
                case CLASSICHD:
                    return "classicHD";
                case ULTIMA:
                    return "ultima";
                case NEO:
                    return "neo";
                case NEOHD:
                    return "neoHD";
                case VPD:
                    return "VantagePlusDigital";
                case SlitLamp:
                    return SlitLamp;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Also has no NEOHDFA case and returns an empty string for it; SlitLamp gets the same long
        /// name as in GetNameForcode.
        /// </summary>
        public static string GetProductName(string code)
        {

            switch (code)
            {
                case CLASSIC40:
                case CLASSIC45:
                case CLASSIC45W:
                    return "Classic";
                case CLASSIC6_4:
                    return "Classic6.4";
                case CLASSICHD:
                    return "ClassicHD";
                case ULTIMA:
                    return "Ultima";
                case NEO:
                    return "Neo";
                case NEOHD:
                    return "NeoHD";
                case VPD:
                    return "VantagePlusDigital";
                case SlitLamp:
                    return "Pellavel Slit Lamp";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only VPD and SlitLamp map to the second manufacturer string. Every other code, including
        /// unknown, null and CLASSICPLUS, gets the first, so the default branch gives the same
        /// result as the first group.
        /// </summary>
        public static string GetManufacturerName(string productCode)
        {
            switch (productCode)
            {
                case ProductCodes.CLASSIC40:
                case ProductCodes.CLASSIC6_4:
                case ProductCodes.CLASSICHD:
                case ProductCodes.NEOHD:
                case ProductCodes.ULTIMA:
                case ProductCodes.NEO:
                case ProductCodes.CLASSIC45:
                case ProductCodes.NEOHDFA:
                case ProductCodes.CLASSIC45W:
                    return "Dorvetec Health Pvt. Ltd.";

                case ProductCodes.VPD:
                case ProductCodes.SlitLamp:
                    return "Pellavel Pvt. Ltd.";

                default:
                    return "Dorvetec Health Pvt. Ltd.";
            }
        }
    }
}

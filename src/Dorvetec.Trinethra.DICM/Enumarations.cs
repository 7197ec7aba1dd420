/*
 * Groups fixed values used when building DICOM data: yes/no and image-type words, image type
 * labels, JPEG compression settings, UIDs, modality codes, coded ophthalmic concepts with their
 * display text, and 8-bit RGB pixel settings. Each class is sealed and holds only static members,
 * with no instance state or methods.
 */
namespace Dorvetec.Trinethra.DICM
{
    #region -> Common
    public sealed class EnumaratedValues
    {
        public static readonly string YES = "YES";
        public static readonly string NO = "NO";
        public static readonly string ORIGINAL = "ORIGINAL";
        public static readonly string DERIVED = "DERIVED";
        public static readonly string PRIMARY = "PRIMARY";
        public static readonly string MONTAGE = "MONTAGE";
        public static readonly string COLOR = "COLOR";
        public static readonly string REDFREE = "REDFREE";
        public static readonly string FA = "FA";
        public static readonly string ICG = "ICG";
        public static readonly string CMOS = "CMOS";
        /// <summary>
        /// Zero matches the DICOM Planar Configuration value for color-by-pixel, where the samples
        /// of each pixel are stored together.
        /// </summary>
        public static readonly ushort COLOR_BY_PIXEL = 0;
        /// <summary>
        /// Zero matches the DICOM Pixel Representation value for unsigned integer samples.
        /// </summary>
        public static readonly ushort PIXEL_REPRESENTATION_ATTRIBUTE = 0;
        public static readonly string ANTERIOR = "A";
        public static readonly string POSTERIOR = "P";
    }
    #endregion

    #region -> Known Image Types
    /// <summary>
    /// These are const, so their values are compiled into referencing code; assemblies using them
    /// must be rebuilt after a change.
    /// </summary>
    public sealed class ImageTypes
    {
        public const string FA = "FA";
        public const string POSTERIOR = "Colour"; // IN UNFORTUNATE TERMINOLOGY o.This code indicates a photo of the retina taken without wide - angle viewing.o.
        public const string MYDRIATIC = "Mydriatic";
        public const string MONTAGE = "Montage";
        public const string REDFREE = "Redfree";
    }
    #endregion

    #region -> JPEG Compressions
    public sealed class JPEG_COMPRESSION
    {
        /// <summary>
        /// Two-character strings, matching the "01" and "00" values DICOM uses for the Lossy Image
        /// Compression attribute.
        /// </summary>
        public static readonly string COMPRESSION_CODE_YES = "01";
        public static readonly string COMPRESSION_CODE_NO = "00";
        /// <summary>
        /// The JPEG Lossless transfer syntax UID.
        /// </summary>
        public static string JPEG_LOSSLESS_TRANSFER_SYNTAX = "1.2.840.10008.1.2.4.57";
        public static string COMPRESSION_METHOD_LOSSY_JPEG = "ISO_10918_1";
        /// <summary>
        /// Held as a string, since DICOM encodes the compression ratio as decimal text.
        /// </summary>
        public static string COMPRESSION_RATIO = "100";
    }
    #endregion 

    #region -> Service Object Pair
    public sealed class SOPs
    {

        #region -> Framework UIDs --- Reserved Range
        public static string Verification_SOP_Class = "1.2.840.10008.1.1";
        public static string Media_Storage_Directory_Storage = "1.2.840.10008.1.3.10";
        public static string Print_Job_SOP_Class = "1.2.840.10008.5.1.1.14";
        public static string Ophthalmic_Photography_8_Bit_Image_Storage = "1.2.840.10008.5.1.4.1.1.77.1.5.1";
        public static string Enhanced_SR = "1.2.840.10008.5.1.4.1.1.88.22";
        /// <summary>
        /// Ends with a dot so that appending a decimal integer gives a complete UID under the
        /// ISO/IEC 9834-8 arc.
        /// </summary>
        public static string ISO_IEC_9834_8_PREFIX = "2.25.";
        #endregion

        #region -> SONMED UIDs --- according to DICOM standard
        /// <summary>
        /// Prefix for building study instance UIDs; as a const it is compiled into callers.
        /// </summary>
        public const string Study_Instance_Prefix = "1.2.826.0.1.3680043.9.1709";
        #endregion
    }
    #endregion

    #region -> Modality
    public sealed class Modality
    {
        /// <summary>
        /// DICOM Modality defined terms.
        /// </summary>
        public static string Ophthalmic_Photography = "OP";
        public static string Hard_Copy = "HC";
        public static string SR_Document = "SR";
        public static string Subjective_Refraction = "SRF";

    }
    #endregion

    #region -> Ophthalmic Properties
    public sealed class ImagingAgent
    {
        /// <summary>
        /// Each code below pairs by name with the display text further down, for example Code_ICG
        /// with ICG.
        /// </summary>
        public static readonly string Code_Fluorescein = "C-B02CC";
        public static readonly string Code_ICG = "C-B0156";
        public static readonly string Code_Rose_Bengal = "C-B0295";
        public static readonly string Code_Trypan_Blue = "C-22853";
        public static readonly string Code_Methylene_Blue = "C-B02C5";

        public static readonly string Fluorescein = "Fluorescein";
        public static readonly string ICG = "Indocyanine green";
        public static readonly string Rose_Bengal = "Rose Bengal";
        public static readonly string Trypan_Blue = "Trypan blue";
        public static readonly string Methylene_Blue = "Methylene blue";
    }

    /// <summary>
    /// Coding scheme designators kept as plain strings.
    /// </summary>
    public sealed class CodingScheme
    {
        public static readonly string SONMED = "SRT";
        public static readonly string SONMED_DICM = "SNM3";
    }

    public sealed class FundusCamera
    {
        /// <summary>
        /// The same code value as OphthalmicPhoto_8Bit.Code_Acquisition_Device_Type.
        /// </summary>
        public static readonly string Code_Fundus = "R-1021A";
        public static readonly string Fundus_Camera = "Fundus camera";
    }

    public sealed class ImageAgentAdminRoute
    {
        public static readonly string Code_Intravenous = "G-D101";
        public static readonly string Intravenous = "Intravenous route 2";
    }
    #endregion

    #region -> DICOM Shared Information
    /// <summary>
    /// Pixel and character set values for 8-bit RGB ophthalmic photographs.
    /// </summary>
    public sealed class OphthalmicPhoto_8Bit
    {
        /// <summary>
        /// The DICOM Specific Character Set term for Latin-1.
        /// </summary>
        public static readonly string ENCODING = "ISO_IR 100";
        public static readonly string PhotometricInterpretation = "RGB";
        /// <summary>
        /// Three samples per pixel, one each for red, green and blue, as the RGB photometric
        /// interpretation requires.
        /// </summary>
        public static readonly ushort SAMPLES_PER_PIXEL_RGB = 3;
        public static readonly ushort VALUE_OF_BITS_ALLOCATED = 8;
        public static readonly ushort VALUE_OF_BIT_STORED = 8;
        /// <summary>
        /// Bits stored minus one: with 8 stored bits, the pixel value occupies bits 0 through 7, so
        /// the high bit is 7.
        /// </summary>
        public static readonly ushort VALUE_OF_HIGH_BIT = 7;
        public static readonly string Code_Acquisition_Device_Type = "R-1021A";
        public static readonly string Acquisition_Device_Type = "Fundus Camera";
        public static readonly string CodingSchemeVersion = "20100607";
    }

    #endregion
}

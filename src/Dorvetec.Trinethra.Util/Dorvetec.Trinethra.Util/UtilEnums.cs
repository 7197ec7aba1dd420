/*
 * Defines the enumerations, string-constant classes and small data structs that the rest of the
 * program shares. Many enums declare alias members that reuse an earlier value, and each
 * unnumbered member counts on from the member before it, so the numbers matter more than the names
 * when values are stored or cast. Where several names share one value, Enum.ToString may return
 * any of them, so comparisons should use the value. Several enums attach Description attributes
 * whose text differs from the member name.
 */
using System.ComponentModel;

namespace Dorvetec.Trinethra.Util
{
    /// <summary>
    /// DHP here is 3, while StatusUploadType.DHP is 0, so the same name does not mean the same
    /// number across these enums.
    /// </summary>
    public enum NetworkConfigurationType
    {
        WORKLIST_SCU = 0,
        STORAGE_SCU = 1,
        PRINT_SCU = 2,
        DHP = 3

    }
    public enum FLASH_MODE
    {
        SINGLE_IMAGE = 0,
        TWO_IMAGE = 1,
        BURST = 2,
        VIDEO = 3,
        /// <summary>
        /// These are unnumbered and continue from VIDEO = 3, so FLASH_NORMAL is 4 and FLASH_RECORD
        /// is 5.
        /// </summary>
        FLASH_NORMAL,
        FLASH_RECORD,
    }

    public enum Laterality
    {
        OD = 0,
        OS = 1,
        BOTH = 2,
    }

    /// <summary>
    /// String counterparts kept apart from the numeric Laterality values; this code defines no
    /// mapping between the two.
    /// </summary>
    public static class LateralityLR
    {
        public const string L = "L";
        public const string R = "R";
    }

    public enum FIRMWARE_MODE {
        STANDBY     = 0,
        NORMAL      = 1,
        FFA_BLUE    = 2,
        FFA_WHITE   = 3,
        DEBUG       = 4

    }

    public enum LED
    {
        POSTERIOR_IR = 0,
        ANTERIOR_IR = 1,
        POSTERIOR_WHITE = 2,
        ANTERIOR_WHITE_LEFT = 3,
        ANTERIOR_WHITE_RIGHT = 4,
        REFRACTO_LEFT_GUIDANCE_LED = 5,
        REFRACTO_RIGHT_GUIDANCE_LED = 6,
        IR_REFRACTO_RING = 7,
        REFRACTO_ACCOMODATION_LIGHT = 8,
        DRY_EYE = 9,
        /// <summary>
        /// Values run contiguously from 0 to 20, so the digit in an INTERNAL_FIXATION name is not
        /// its value: INTERNAL_FIXATION_1 is 11 and INTERNAL_FIXATION_12 is 18.
        /// </summary>
        INTERNAL_FIXATION_C = 10,
        INTERNAL_FIXATION_1 = 11,
        INTERNAL_FIXATION_3 = 12,
        INTERNAL_FIXATION_5 = 13,
        INTERNAL_FIXATION_6 = 14,
        INTERNAL_FIXATION_8 = 15,
        INTERNAL_FIXATION_9 = 16,
        INTERNAL_FIXATION_11 = 17,
        INTERNAL_FIXATION_12 = 18,
        BLUE_LIGHT = 19,
        ANTERIOR_WHITE_BOTH = 20,

    }

    public enum LED_FUNCTION
    {
        /// <summary>
        /// ON is 0, so an unset LED_FUNCTION defaults to ON rather than OFF.
        /// </summary>
        ON = 0,
        OFF = 1,
        TOGGLE = 2,
        SET_INTENSITY = 3
    }

    public enum WebResponseCode
    {
        NO_NETWORK = 0,
        OK = 1,
        NOK = 2,
        /// <summary>
        /// PING_ERROR shares 2 with NOK, SUCCESS and Success share 1 with OK, and NO_NETWORK is the
        /// zero default.
        /// </summary>
        PING_ERROR = NOK,
        SUCCESS = OK,
        Success = OK,
    }

    public enum ResponsneCode 
    {
        /// <summary>
        /// Here 1 is success and 0 is failure, so default(ResponsneCode) is FAILED; a cast from
        /// WebResponseCode turns OK into SUCCESS but turns NOK (2) into no named member.
        /// </summary>
        SUCCESS = 1,
        FAILED = 0,
        ERR_SUCCESS = SUCCESS,
        Failure = FAILED,
        Success = SUCCESS,
    }

    public enum StatusUploadType
    {
        FH_TELECARE = 0,
        DICOM_STORE = 1,
        /// <summary>
        /// Both aliases reuse 0 and 1, so the enum has only two distinct values.
        /// </summary>
        DHP = FH_TELECARE,
        Dicom = DICOM_STORE,
    }

    public enum UploadStatusType
    {
        /// <summary>
        /// No member is 0, so default(UploadStatusType) names no status; PURGE carries the same
        /// UPLOADED Description as COMPLETED.
        /// </summary>
        [Description("QUEUED_FOR_UPLOAD")]
        NEW = 1,
        [Description("UPLOADED")]
        COMPLETED = 2,
        [Description("IN_PROGRESS")]
        IN_PROGRESS = 3,
        [Description("ABORTED")]
        ABORTED = 4,
        [Description("ERROR")]
        ERROR = 5,
        [Description("RETRY")]
        RETRY = 6,
        [Description("NA")]
        NA = 7,
        [Description("UPLOADED")]
        PURGE = 8,
        [Description("REPORT_GENERATED")]
        REPORT_GENERATED = 9,
        /// <summary>
        /// Captured follows REPORT_GENERATED = 9 and so is 10; the aliases after it carry no
        /// Description attribute of their own.
        /// </summary>
        Captured,
        UploadPaused = RETRY,
        DHPDataPurged = PURGE,
        DHPDataUploadFail = ERROR,
        /// <summary>
        /// DHPDataUploaded is bound to IN_PROGRESS (3) and DHPPushCompleted to COMPLETED (2), so
        /// these two are distinct values.
        /// </summary>
        DHPDataUploaded = IN_PROGRESS,
        DHPFileReceived = REPORT_GENERATED,
        DHPPushCompleted = COMPLETED,
        Error = ERROR,
        Generated = REPORT_GENERATED,
        NOT_REQUIRED = NA,
        NeedToUpload = NEW,
        NotApplicable = NA,
        Pending = NEW,
        READY = NEW,
        UploadCanceled = ABORTED,
        UploadSuccess = COMPLETED,
    }

    public enum DeviceStatus
    {
        NONE = 0,
        DOCKED = 1,
        IDLE = 2,
        HOT = 3,
        DROPPED = 4
    }
    public static class DeviceStatusNotification
    {
        /// <summary>
        /// Each constant's text equals its own name, so a string compared with these must match
        /// that name exactly, including case.
        /// </summary>
        public const string POWER_DISCONNECTED = "POWER_DISCONNECTED";
        public const string POWER_CONNECTED = "POWER_CONNECTED";
        public const string DEVICE_DOCK = "DEVICE_DOCK";
        public const string DEVICE_IDLE = "DEVICE_IDLE";
        public const string DEVICE_DROPPED = "DEVICE_DROPPED";
        public const string DEVICE_UNDOCK = "DEVICE_UNDOCK";
    }
    public enum ErrorType
    {
        /// <summary>
        /// Success is 0 and every failure code is negative, so any result below zero marks an
        /// error.
        /// </summary>
        NO_ERROR = 0,
        INVALID_INPUTS = -1,
        INVALID_CALLSEQUENCE = -2,
        NOT_SUPPORTED = -3,
        ALLOC_FAILED = -4,
        DETECTION_FAILED = -5
    }

    public enum Products
    {
        Classic = 0,
        ClassicHD = 1,
        Flora = 2,
        FloraPlus = 3,
        Trio = 4,
        Neo = 5,
        ROYALPLUS = 6,
        Ultima = 7,
        NeoHd = 8,
        Classic64 = 9,
        Classic45 = 10,
        Classic45W = 11,
        VPD = 12,
        SlitLamp = 13,
        /// <summary>
        /// From here on the members are unnumbered and count up from SlitLamp = 13, giving 14
        /// through 39, so inserting one in the middle renumbers every member after it.
        /// </summary>
        ANATOMY_TC,
        ANTERIOR,
        CALLISTO_EYE,
        ClassicPlus,
        DHN,
        DORVETEC_ARTEMIS,
        DORVETEC_ARTEMIS_2,
        DORVETEC_ARTEMIS_WIDE,
        DRALEREL_NHD,
        DigiScan,
        EVISIONSCOPE,
        HMTL,
        Icare_DP_Monoscopic,
        MI,
        Montage,
        NFlash,
        NHDCM,
        NHDSE,
        STARTER,
        STD_PLUS,
        Standard,
        TRINETHRA_SINGLE_CAM,
        TROPICL,
        Trinethra3,
        Trinethra8,
        TrinethraHD,
        /// <summary>
        /// The trailing aliases reuse earlier values: the three NeoHd spellings are 8, and the last
        /// alias is 12, the same as VPD.
        /// </summary>
        NEOHD = NeoHd,
        NEO_HD = NeoHd,
        NeoHD = NeoHd,
        Trinethra = VPD,
    }
    public enum ImageTypeFilter
    {
        [Description("COLOUR_FUNDUS_OS")]
        COLOUR_FUNDUS_OS = 0,
        [Description("COLOUR_FUNDUS_OD")]
        COLOUR_FUNDUS_OD = 1,
        [Description("COLOUR_FUNDUS_5MP_OS")]
        COLOUR_FUNDUS_5MP_OS = 2,
        [Description("COLOUR_FUNDUS_5MP_OD")]
        COLOUR_FUNDUS_5MP_OD = 3,
        [Description("COLOUR_FUNDUS_20MP_OS")]
        COLOUR_FUNDUS_20MP_OS = 4,
        [Description("COLOUR_FUNDUS_20MP_OD")]
        COLOUR_FUNDUS_20MP_OD = 5,
        [Description("FA_OS")]
        FA_OS = 6,
        [Description("FA_OD")]
        FA_OD =7,
        /// <summary>
        /// LSwept and RSwept follow FA_OD = 7 and so are 8 and 9; the Left aliases map to the OS
        /// members and the Right aliases to the OD members.
        /// </summary>
        LSwept,
        RSwept,
        Left = COLOUR_FUNDUS_OS,
        Left20 = COLOUR_FUNDUS_20MP_OS,
        Left5 = COLOUR_FUNDUS_5MP_OS,
        Right = COLOUR_FUNDUS_OD,
        Right20 = COLOUR_FUNDUS_20MP_OD,
        Right5 = COLOUR_FUNDUS_5MP_OD,

    }

    public enum ImageTypes
    {
        [Description("NON_MYDRIATIC")]
        NON_MYDRIATIC = 0,
        [Description("ANTERIOR")]
        CORNEA,
        [Description("FFA")]
        FFA,
        [Description("MEIBOMIAN_GLAND")]
        MEIBOMIAN_GLAND,
        [Description("REDFREE")]
        REDFREE,
        [Description("MYDRIATIC")]
        MYDRIATIC,
        [Description("MYD_REDFREE")]
        MYD_REDFREE,
        [Description("SCLERA")]
        SCLERA,
        [Description("TEAR_GLAND")]
        TEAR_GLAND,
        [Description("REFRACTION")]
        REFRACTION,
        /// <summary>
        /// From TEAR_MINISCUS (10), each unnumbered member adds one, up to Video at 66, so an
        /// insertion here shifts every value below it.
        /// </summary>
        TEAR_MINISCUS,
        TWO_X_ZOOM,
        Angio,
        Angiography,
        Autofluoroscence,
        DICMWindowStopped,
        DefaultBitPlane,
        DefaultBitPlaneStopped,
        Dhp,
        DikomPath,
        EPI,
        /// <summary>
        /// Names that differ only in case are separate values: EXTERNAL is 21 and External is 23,
        /// and Fundus is 27 while FUNDUS is an alias of Internal (35).
        /// </summary>
        EXTERNAL,
        EXTERNAL_EYE,
        External,
        ExternalFundus,
        FAF2,
        FUNDUS_MOSAIC,
        Fundus,
        Fundus_NoMydriatic,
        Fundus_hdr,
        HDR,
        ICGA,
        IR,
        IRCorona,
        IR_BIO,
        Internal,
        InternalFundus,
        Iris,
        Keratometry,
        Keratoscopy,
        LIPIDLAYER,
        LLI,
        LOWER_EYELID,
        LiveCrop,
        LiveRedFree,
        Low,
        MGD,
        MI_SCALE,
        Macula,
        Montage,
        Null,
        OCUPOC,
        OVERLAY,
        OpthalmoscopicLens,
        Optomap,
        QACrop,
        RADIAL,
        RETINOSCOPY,
        RETRO_ILLUMINATION,
        RedCorona,
        TEAR,
        TOMOGRAPHY,
        TearFilm,
        Torsion,
        TrinethraStudy,
        ULTRA_WIDE_FLUORESCEIN,
        Video,
        ANTERIOR = CORNEA,
        Anterior = CORNEA,
        Cornea = CORNEA,
        /// <summary>
        /// FA equals FFA (2), while Angio and Angiography further up are separate members at 12 and
        /// 13.
        /// </summary>
        FA = FFA,
        MEIBOGRAPHY = MEIBOMIAN_GLAND,
        MINISCUS = TEAR_MINISCUS,
        Meibomian = MEIBOMIAN_GLAND,
        RedFree = REDFREE,
        Redfree = REDFREE,
        Refraction = REFRACTION,
        Sclera = SCLERA,
        TearM = TEAR_MINISCUS,
        TearMeniscus = TEAR_MINISCUS,
        TearMiniscus = TEAR_MINISCUS,
        /// <summary>
        /// Normal, FUNDUS, the alias after it and COLORFUNDUS all equal Internal (35), and Jpeg
        /// equals RETRO_ILLUMINATION (58).
        /// </summary>
        Normal = Internal,
        FUNDUS = Internal,
        TOPCON = Internal,
        Jpeg = RETRO_ILLUMINATION,
        COLORFUNDUS = Internal,
        FLUORESCEIN = FFA,

    }

    public enum ImageClassification
    {
        /// <summary>
        /// Posterior has the Description Retina, so its Description text differs from its name.
        /// </summary>
        [Description("Retina")]
        Posterior = 0,
        Anterior,
        IR_BIO,
    }
    public enum ImageFilter
    { 
        [Description("ALL")]
        ALL = 0,
        [Description("ALL_LEFT")]
        ALL_LEFT,
        [Description("ALL_RIGHT")]
        ALL_RIGHT,
        [Description("ANTERIOR")]
        ANTERIOR,
        [Description("POSTERIOR")]
        POSTERIOR,
        [Description("DRY_EYE")]
        DRY_EYE,
        [Description("TEAR_GLAND")]
        TEAR_GLAND,
        [Description("FA")]
        FA,
        [Description("MARKED_IMAGES")]
        MARKED_IMAGES,
        [Description("COLOUR")]
        COLOUR,
        /// <summary>
        /// Members after COLOUR (9) run from 10 up to Torsion at 19; Fundus is an alias of
        /// POSTERIOR (4) and Angio of FA (7).
        /// </summary>
        AddInReport,
        DefaultImages,
        FundusOnly,
        FundusVideo,
        Jpeg,
        Normal,
        OpthalmoscopicLens,
        Refraction,
        Reported,
        Torsion,
        All = ALL,
        Angio = FA,
        Anterior = ANTERIOR,
        Fundus = POSTERIOR,
        Left = ALL_LEFT,
        LeftEyeImages = ALL_LEFT,
        Marked = MARKED_IMAGES,
        Right = ALL_RIGHT,
        RightEyeImages = ALL_RIGHT,
    }

    /// <summary>
    /// ALL, LEFT and RIGHT are 0 to 2, the same numbers as ImageFilter's ALL, ALL_LEFT and
    /// ALL_RIGHT, so a cast between the two keeps that pairing.
    /// </summary>
    public enum LeftRightImageFilter
    {   [Description("All")]
        ALL = 0,
        [Description("LEFT")]
        LEFT,
        [Description("RIGHT")]
        RIGHT
    }

    /// <summary>
    /// Values are 0 to 6 and do not line up with ImageTypes: MYDRIATIC is 1 here but 5 there, and
    /// CORNEA is 2 here but 1 there, so convert by name rather than by cast.
    /// </summary>
    public enum ImagingModes 
    {

        [Description("NON_MYDRIATIC")]
        NON_MYDRIATIC = 0,
        [Description("MYDRIATIC")]
        MYDRIATIC,
        [Description("CORNEA")]
        CORNEA,
        [Description("SCLERA")]
        SCLERA,
        [Description("MEIBOMIAN")]
        MEIBOMIAN,
        [Description("TEAR_MINESCUS")]
        TEAR_MINESCUS,
        [Description("LIPID_LAYER_INTERFERENCE")]
        LLI
    }

    public enum MotorDirection 
    {
        UP,
        DOWN
    }

    public static class ReportTemplates
    {
        public const string TEXT = "TEXT";
        public const string STANDARD_ONE = "STANDARD_ONE";
        public const string STANDARD_TWO = "STANDARD_TWO";
        public const string STANDARD_FOUR = "STANDARD_FOUR";
        public const string MONTAGE = "MONTAGE";
        public const string LANDSCAPE_TWO = "LANDSCAPE_TWO";
        public const string LANDSCAPE_FOUR = "LANDSCAPE_FOUR";
        public const string GLAUCOMA_STANDARD_TWO = "GLAUCOMA_STANDARD_TWO";
        public const string DryEyeA4Report = "DryEyeA4Report";
        public const string TEXT_NHD = "TEXT_NHD";
        public const string STANDARD_TWO_NHD = "STANDARD_TWO_NHD";
        public const string MONTAGE_NHD = "MONTAGE_NHD";
        public const string NURA_STANDARD_FOUR = "NURA_STANDARD_FOUR";

    }

    public enum ReportType
    {
        SinglePage = 0,
        MultiPage
    }

    public static class CaptureModeText 
    {
        public const string COLOUR_FUNDUS = "Colour Fundus";
        public const string CORNEA = "Cornea";
        public const string MONTAGE = "Montage";
        public const string TEAR_FILM = "Tear film";
        public const string REDFREE = "Redfree";
        public const string MEIBOMIAN_LOWER_GLAND = "Meibomian lower gland";
        public const string MEIBOMIAN_UPPER_GLAND = "Meibomian upper gland";
        public const string MEIBOMIAN_GLAND = "Meibomian gland";
        public const string SCLERA = "Sclera";
        public const string TEAR_MINISCUS = "Tear Miniscus";
        public const string FA = "FA";
    }

    public enum CaptureModes
    {
        /// <summary>
        /// Numbered 0 to 30 in declaration order; NONE is 8 rather than 0, so default(CaptureModes)
        /// is NORMAL, and CORNEA is an alias of BOTH_CORNEA (6).
        /// </summary>
        NORMAL = 0,
        BURSTMODE,
        HDR,
        MONTAGE,
        LEFT_CORNEA,
        RIGHT_CORNEA,
        BOTH_CORNEA,
        MEB_GLAND,
        NONE,
        REDFREE,
        IR,
        FFA,
        FFA_BLUE_LIGHT,
        EXTERNAL,
        CUSTOM,
        HRImage,
        Hyper,
        HyperSpectralIR_730nm,
        IA,
        IMAGE_ALIGN,
        IRA,
        NIR,
        NitrousFluorescein,
        OVERLAY,
        PhotoDocOrScreenTest,
        Photometry,
        RETRO,
        Screening,
        Single,
        Single_HD,
        Video,
        Wave,
        CORNEA = BOTH_CORNEA,
        External = EXTERNAL,
        Montage = MONTAGE,
        Normal = NORMAL,
    }

    public enum CaptureModes1
    {
        [Description("SHORT_FLASH")]
        SHORT_FLASH = 0,
        [Description("HDR")]
        HDR,
        [Description("RED_FREE")]
        RED_FREE,
        [Description("MONTAGE")]
        MONTAGE,
        [Description("FFA")]
        FFA,
        [Description("SINGLE_LED")]
        SINGLE_LED,
        [Description("DOBLE_LED")]
        DOBLE_LED,
        [Description("NO_LED")]
        NO_LED,
        [Description("IR_LED")]
        IR_LED,
    }

    /// <summary>
    /// Its 0 and 1 are the same numbers as CaptureModes NORMAL and BURSTMODE.
    /// </summary>
    public enum NeoHDPosteriorCaptureModes
    {
        SINGLECAPTURE = 0,
        BURSTMODE
    }

    public enum CustomPreSet
    {
        STANDARD = 0,
        CUSTOM_1 = 1,
        CUSTOM_2 = 2,
        CUSTOM_3 = 3,
        CUSTOM_4 = 4,
        OPTICS_DISC = 5,
        CORNEAL_SECTION = 6,
        PRESET_3 = 7,
        PRESET_4 = 8,
        PRESET_5 = 9,
        STANDARD_FUNDUS = 10,
        FA = 11,
        /// <summary>
        /// NONE follows FA = 11 and so is 12, and the next three members are 13 to 15.
        /// </summary>
        NONE,
        POST_MYDRIATIC,
        VANTAGE_DIGITAL,
        FLUOROSCEIN_ANGIOGRAPHY,
        OPTIC_DISC = OPTICS_DISC,
        PRESET3 = PRESET_3,
        PRESET4 = PRESET_4,
        PRESET5 = PRESET_5,
        /// <summary>
        /// Preset_Three is STANDARD (0), not PRESET_3 (7), unlike PRESET3 just above it.
        /// </summary>
        Preset_Three = STANDARD,
    }
    public enum TimerState
    {
        INIT = 0,
        RUNNING = 1,
        STOPPED = 2
    }

    public enum RgbSettings
    {
        /// <summary>
        /// Numbering starts at 1, so default(RgbSettings) is 0 and names no member; the members
        /// after Colour run from 3 to 6.
        /// </summary>
        [Description("COLOUR_SETTING_1")]
        Grayscale = 1,
        [Description("COLOUR_SETTING_2")]
        Colour,
        GREEN_CHANNEL,
        RGB_GRAY,
        RGB_NONE,
        RGB_NORMAL,
    }
    public static class Resolution
    {
        /// <summary>
        /// The values are numeric text, so they compare as strings: TwentyMP is "20", not the
        /// number 20.
        /// </summary>
        public const string FiveMP = "5";
        public const string TwentyMP = "20";
        public const string OneMP = "1";
    }

    public enum AgeType 
    {
        /// <summary>
        /// Years is 0 and so is the default; the two aliases reuse 0 and 1.
        /// </summary>
        Years,
        Weeks,
        Unknown,
        AgeInWeeks = Weeks,
        AgeInYears = Years,
    }

    public struct ImagingTools_GlaucomaFeaturesType
    {
        /// <summary>
        /// A value type, so a new or default instance has all ten fields at 0.0.
        /// </summary>
        public double cupArea, opticDiskArea, verticalCDR, areaCDR, minRimWidth, maxRimWidth, inferior, superior, nasal, temporal;
    }

    public static class Exif
    {
        /// <summary>
        /// Tag identifiers are written in hexadecimal, so 0x0132 is 306, and IMAGE_SOFTWARE's 0x131
        /// is the same number as 0x0131.
        /// </summary>
        public const int PHOTO_MAKER_NOTE_JPG = 0x927C;
        public const int PHOTO_MAKER_NOTE_PNG = 0x0320;
        public const int PHOTO_USER_COMMENT = 0x9286;
        //https://en.wikipedia.org/wiki/Exif
        public const int IMAGE_SOFTWARE = 0x131;
        public const int IMAGE_DATE_TIME = 0x0132;
        public const int IMAGE_MAKE = 0x010F;
        public const int IMAGE_MODEL = 0x0110;
        public const int IMAGE_IMAGE_DESCRIPTION = 0x010E;

    }

    public static class ImagePresetModes
    {
        /// <summary>
        /// The values are in lower camel case and differ from the member names, so they must be
        /// matched by their exact text.
        /// </summary>
        public const string Default = "default";
        public const string BlueRich = "blueRich";
    }

    public enum ImageAnalysisType
    {
        IQA,
        GAT,
        DR,
        CATRACT,
        LLI,
        TMA,
        MGA,
        /// <summary>
        /// CDRANALYSIS and Glaucoma are GAT (1), both LipidLayer names are LLI (4), MGD and
        /// MieboScore are MGA (6), and TearM and TearMiniscus are TMA (5).
        /// </summary>
        CDRANALYSIS = GAT,
        Glaucoma = GAT,
        LipidLayer = LLI,
        LipidLayerInterferometry = LLI,
        MGD = MGA,
        MieboScore = MGA,
        TearM = TMA,
        TearMiniscus = TMA,
    }

    public enum ImageAllignmentModes
    {
        /// <summary>
        /// Macula is 0, so default(ImageAllignmentModes) is Macula rather than NONE, which is 4.
        /// </summary>
        Macula,
        OD,
        UpperLid,
        LowerLid,
        NONE,
        Standard,
        LOWERLID = LowerLid,
        Lower_Meibomiun_gland = LowerLid,
        UPPERLID = UpperLid,
        Upper_Meibomiun_gland = UpperLid,
    }

    public enum ImageEditType
    {
        NO_IMAGE_EDITS = 0,
        ANNOTATED,
        BCS,
        ENHANCE,
        /// <summary>
        /// GAT through MGA keep ImageAnalysisType's order but sit three higher, with GAT at 4 here
        /// and 1 there, so a plain cast between the two enums lands on different members.
        /// </summary>
        GAT,
        DR,
        CATRACT,
        LLI,
        TMA,
        MGA
    }

    public enum Timedout
    {
        /// <summary>
        /// Only 30 and 60 are defined, so default(Timedout) names no member; the number is read
        /// with an int cast.
        /// </summary>
        STRAIGHT_LOOKING = 30,
        MGD_EVALUATION = 60
    }

    /// <summary>
    /// A mutable value type, so each assignment copies it, and a default Roi has all four fields at
    /// 0.
    /// </summary>
    public struct Roi
    {
        public int xOffset;
        public int yOffset;
        public int width;
        public int height;
    }
    public struct IP_Point
    {
        public int x;
        public int y;
    }
}

using System;
using System.ComponentModel;

namespace Dorvetec.Trinethra.Com
{
    public enum UpgradeStatus
    {
        DOWNLOAD,
        UPGRADE,
        NONE,
        

    }

    public enum LicenseFormat
    {
        [Description("Unknown")] Unknown,
        [Description("Single")] Single,
        [Description("Volume")] Volume,

    }

    public enum LicenseType
    {
        Standard,
        TeleMedicine,
        All,
        None
    }

    public enum ErrorCode
    {
        SUCCESS  = 0,
        MONTAGE_NOT_ACTIVATED = 1,
        NO_INTERNET = 2,
        DUPLICATE_LICENSE = 3,
        NOT_ADDED_TO_REGISTRY = 4,
        MONTAGE_NOT_DEACTIVATED = 5,
        INVALID_URL = 6,
        FAILURE = 7,
        LICENSEXPIRED = 8,
        LICENSE_DEACTIVATED = 9,
        LICENSE_INVALIDATED = 10,

    }
    public enum LicenseStatus
    {
        UNDEFINED = 0,
        VALID = 1,
        INVALID = 2,
        NEW = 3,
        EVALUATION = 4,
        CRACKED = 5,
        ACTIVATED = 6,
        DEACTIVATED = 7,
        INVALIDATED = 8,
        EXPIRED = 9,
        DUPLICATE = 10
    }
}

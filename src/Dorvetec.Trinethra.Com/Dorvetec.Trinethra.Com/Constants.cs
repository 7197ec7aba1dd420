/*
 * Defines the enums shared by the upgrade and licensing code: upgrade state, license format and
 * type, error codes and license status. Many members are aliases that reuse another member's
 * number, so they compare equal and cannot be told apart at run time.
 */
using System;
using System.ComponentModel;

namespace Dorvetec.Trinethra.Com
{
    public enum UpgradeStatus
    {
        DOWNLOAD,
        UPGRADE,
        NONE,
        /// <summary>
        /// DownloadAvaiable equals DOWNLOAD (0). Text built from such a value, as with ToString,
        /// may show either name.
        /// </summary>
        DownloadAvaiable = DOWNLOAD,
        InstallerDownloadedReadyForInstallation = UPGRADE,
        /// <summary>
        /// Set to 3, the value right after NONE (2), so it is a separate member.
        /// </summary>
        AlreadyDownloadInProgress = 3,
    }

    public enum LicenseFormat
    {
        /// <summary>
        /// Unknown is 0, the value an unassigned LicenseFormat field takes by default.
        /// </summary>
        [Description("Unknown")] Unknown,
        [Description("Single")] Single,
        [Description("Volume")] Volume,

    }

    public enum LicenseType
    {
        Standard,
        TeleMedicine,
        All,
        None,
        StandAlone = 4,
        Oemmode = 5,
        Hybrid = 6,
        EvalMode = 7,
        /// <summary>
        /// Df equals StandAlone (4).
        /// </summary>
        Df = StandAlone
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
        NOLICENSE = 11,
        /// <summary>
        /// NetworkIssue and NOINTERNET are both 2, so a switch cannot give them separate cases.
        /// </summary>
        Success = SUCCESS,
        NOINTERNET = NO_INTERNET,
        NetworkIssue = NO_INTERNET,
        EXISTINGKEY = DUPLICATE_LICENSE,
        REGISTRYERROR = NOT_ADDED_TO_REGISTRY,
        INVALIDURL = INVALID_URL,
        Failed = FAILURE,
        EXPIRED = LICENSEXPIRED,
        BlockedLicense = LICENSE_DEACTIVATED,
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
        DUPLICATE = 10,
        NotExists = 11,
        ExpiryClose = 12,
        NotActivated = NEW,
        TamperingExists = CRACKED,
        InvalidEntries = INVALID,
        Expired = EXPIRED,
        Deactivated = DEACTIVATED,
        Invalidated = INVALIDATED
    }
}

namespace Dorvetec.Trinethra.Dicm.Util
{
    /// <summary>
    /// Status of a spooler row (Spoolers.DICOM_Status, Spoolers.DorvetecCare_Status), keyed on the StatusTypes rows:
    /// 1 queued, 2 uploaded, 3 in progress, 4 aborted, 5 error, 6 retry, 7 not applicable, 8 purge, 9 report generated.
    /// </summary>
    public enum UploadStatusType
    {
        UploadSuccess = 2,
        UploadCanceled = 4,
        Error = 5,
        UploadPaused = 6,

        DHPPushCompleted = 2,
        DHPDataUploaded = 3,
        DHPDataUploadFail = 5,
        DHPDataPurged = 8,
        DHPFileReceived = 9,
    }
}

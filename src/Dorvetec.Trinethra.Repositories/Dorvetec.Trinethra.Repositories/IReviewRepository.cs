/*
 * Declares the data access behind image review. It loads and saves annotations (arrows, ellipses,
 * texts), disc-and-cup, lesion, ROI and the per-analysis results for an image. It also covers
 * image lists and flags for a visit, visit notes, spooler entries and a few patient and device
 * lookups. Getters are keyed by image, visit or patient ID. Most writes take an ImageDetails as
 * the unit of work and report success as a bool, so callers should check the result rather than
 * expect an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IReviewRepository
    {
        List<ArrowAnnotationElements> GetArrows(int imageID);
        List<EllipseAnnotationElements> GetEllipses(int imageID);
        List<TextAnnotationElements> GetTexts(int imageID);
        bool UpdateArrows(ImageDetails image);
        bool UpdateEllipses(ImageDetails image);
        bool UpdateTexts(ImageDetails image);
        bool DeleteText(int textId);
        bool DeleteEllipse(int ellipseId);
        bool DeleteArrow(int arrowId);
        bool AddOrUpdateImageDiscandCupDetails(ImageDetails image);
        DiscandCup GetImageDiscandCupDetails(int imageID);
        bool AddOrUpdateLesionDetails(ImageDetails image);
        List<LesionInfo> GetLesionInformation(int imageID);
        bool DeleteLesion(LesionInfo lesion);
        bool DeleteAllLesions(ImageDetails image);
        bool AddOrUpdateImageROIDetails(ImageDetails image);
        bool DeleteImageROIDetails(ImageDetails image);
        PupilInformation GetImageROIDetails(int imageID);
        GlassPrescription GetEyePower(int visitID);
        /// <summary>
        /// Removes one kind of analysis, chosen by ImageAnalysisType, for a single image rather
        /// than all of its analysis data.
        /// </summary>
        bool DeleteImageAnalysis(int imageID, ImageAnalysisType type);
        bool UpdateMgdResult(ImageDetails image);
        MieboScore GetMgaData(int imageID);
        bool UpdateLliResults(ImageDetails image);
        LipidLayerInterferometry GetLliData(int imageID);
        bool UpdateTearMiniscus(ImageDetails image);
        TearMiniscus GetTmeDetails(int imageID);
        bool UpdateGatResult(ImageDetails image);
        GlaucomaAnalyser GetGatData(int imageID);
        /// <summary>
        /// Nullable result: callers must handle a patient with no age available.
        /// </summary>
        int? GetAge(int PatientID);
        List<ImageDetails> GetImageDetails(int visitID);
        /// <summary>
        /// Overloaded with the next member: the same list can be fetched by visit ID or by the
        /// visit's path.
        /// </summary>
        List<ImageDetails> GetAllImageDetails(int visitID);
        List<ImageDetails> GetAllImageDetails(string visitPath);
        void Remove(ImageDetails image);
        bool Update(ImageDetails image);
        void MarkImageForReport(ImageDetails image);
        /// <summary>
        /// Returns a count of marked images for the visit, with checkForMontage changing which
        /// images are counted.
        /// </summary>
        int GetMarkedImages(int visitID, bool checkForMontage);
        int GetMarkedDryEye(int visitID);
        VisitNotes GetVisitDetails(int visitID, int patientID);
        void UpdateVisit(VisitNotes visit);
        bool UpdateImageEditState(ImageDetails image, bool value, string tool);
        bool UpdateLaterality(ImageDetails image, string laterality);
        /// <summary>
        /// Takes one upload status per destination (dorvetecCareStatus and dicomStatus), so the two
        /// can be set independently when the image is queued.
        /// </summary>
        int AddImagesToSpooler(ImageDetails image, SpoolerImageDetails spoolerImageDetails, UploadStatusType dorvetecCareStatus, UploadStatusType dicomStatus);
        WorklistDetailsModel GetWorklistDetails(int visitID);
        string GetDeviceNumber(int DeviceID);
        bool DeletePatientFromDB(int PatientID);
        void UpdateImageEditType(ImageDetails image);
        void SetLocationDetails(int imageId, string Location);
        string GetLocationDetails(int imageId);
    }
}

using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing image details.
    /// </summary>
    public class ImageDetails
    {
        /// <summary>
        /// Gets or sets the unique identifier for the patient.
        /// </summary>
        public int PatientId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the visit.
        /// </summary>
        public int VisitId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the image.
        /// </summary>
        public int ImageId { get; set; }

        /// <summary>
        /// Gets or sets the name of the image.
        /// </summary>
        public string ImageName { get; set; }

        /// <summary>
        /// Gets or sets the laterality of the image.
        /// </summary>
        public string Laterality { get; set; }

        /// <summary>
        /// Gets or sets the file path of the image.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is a video.
        /// </summary>
        public bool IsVideo { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail of the image.
        /// </summary>
        public BitmapImage Thumbnail { get; set; }

        /// <summary>
        /// Gets or sets the file path of the thumbnail.
        /// </summary>
        public string ThumbnailFilePath { get; set; }

        /// <summary>
        /// Gets or sets the brightness of the image.
        /// </summary>
        public int Brightness { get; set; }

        /// <summary>
        /// Gets or sets the contrast of the image.
        /// </summary>
        public int Contrast { get; set; }

        /// <summary>
        /// Gets or sets the sharpness of the image.
        /// </summary>
        public int Sharpness { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image should be added to the report.
        /// </summary>
        public bool AddInReport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the type of the image.
        /// </summary>
        public string ImageType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is edited.
        /// </summary>
        public bool IsEdited { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is for report.
        /// </summary>
        public bool ForReport { get; set; }

        /// <summary>
        /// Gets or sets the file path of the video.
        /// </summary>
        public string VideoPath { get; set; }

        /// <summary>
        /// Gets or sets the URL of the video.
        /// </summary>
        public string VideoURL { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the video is extracted.
        /// </summary>
        public bool IsVideoExtracted { get; set; }

        /// <summary>
        /// Gets or sets JSON values from pupil information.
        /// </summary>
        public PupilInformation PupilROI { get; set; }

        /// <summary>
        /// Gets or sets JSON values from disc and cup information.
        /// </summary>
        public DiscandCup CdrInfo { get; set; }

        /// <summary>
        /// Gets or sets JSON values from glaucoma analyser.
        /// </summary>
        public GlaucomaAnalyser GlaucomaInfo { get; set; }

        /// <summary>
        /// Gets or sets JSON values from tear miniscus information.
        /// </summary>
        public TearMiniscus TearInfo { get; set; }

        /// <summary>
        /// Gets or sets JSON values from miebo score information.
        /// </summary>
        public MieboScore MieboScoreInfo { get; set; }

        /// <summary>
        /// Gets or sets the lipid layer information.
        /// </summary>
        public LipidLayerInterferometry LipidLayerInfo { get; set; }

        /// <summary>
        /// Gets or sets the list of lesion information.
        /// </summary>
        public List<LesionInfo> LesionInfo { get; set; }

        /// <summary>
        /// Gets or sets the operating mode of the image.
        /// </summary>
        public ImageTypes OperatingMode { get; set; }

        /// <summary>
        /// Gets or sets the capture mode of the image.
        /// </summary>
        public CaptureModes ImageCaptureMode { get; set; }

        /// <summary>
        /// Gets or sets the measurements of the image.
        /// </summary>
        public string Measurements { get; set; }

        /// <summary>
        /// Gets or sets the CDR details.
        /// </summary>
        public StringBuilder cdrDetails { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment for risk.
        /// </summary>
        public HorizontalAlignment RiskHAlignment { get; set; }

        /// <summary>
        /// Gets or sets the instructions text.
        /// </summary>
        public StringBuilder InstText { get; set; }

        /// <summary>
        /// Gets or sets the opacity text.
        /// </summary>
        public StringBuilder OpacityText { get; set; }

        /// <summary>
        /// Gets or sets the image format.
        /// </summary>
        public ImageFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Bitmap Image { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail image.
        /// </summary>
        public Image Tn { get; set; }

        /// <summary>
        /// Gets or sets the image focus mode.
        /// </summary>
        public ImageAllignmentModes Imagefocus { get; set; }

        /// <summary>
        /// Gets or sets the location of the image.
        /// </summary>
        public string LocationDetails { get; set; }

        /// <summary>
        /// Gets or sets the image as byte array.
        /// </summary>
        public byte[] BitMapImage { get; set; }

        /// <summary>
        /// Gets or sets the complete text annotation.
        /// </summary>
        public string CompleteTextAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the measurement text for LLI.
        /// </summary>
        public StringBuilder lliMeasurementText { get; set; }

        /// <summary>
        /// Gets or sets the grade alignment for LLI.
        /// </summary>
        public int? lliGradeAlignment { get; set; } = null;

        /// <summary>
        /// Gets or sets the measurement text for MGA.
        /// </summary>
        public StringBuilder mgaMeasurementText { get; set; }

        /// <summary>
        /// Gets or sets the grade alignment for MGA.
        /// </summary>
        public int? mgaGradeAlignment { get; set; } = null;

        /// <summary>
        /// Gets or sets the measurement text for TMA.
        /// </summary>
        public StringBuilder tmaMeasurementText { get; set; }

        /// <summary>
        /// Gets or sets the grade alignment for TMA.
        /// </summary>
        public int? tmaGradeAlignment { get; set; } = null;

        /// <summary>
        /// Gets or sets the duration of the video.
        /// </summary>
        public double VideoDuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the video is extracted.
        /// </summary>
        public bool IsExtracted { get; set; } = false;

        /// <summary>
        /// Gets or sets the selected frame.
        /// </summary>
        public string SelectedFrame { get; set; }

        /// <summary>
        /// Gets or sets the blink frequency.
        /// </summary>
        public double BlinkFrequency { get; set; }

        /// <summary>
        /// Gets or sets the inter-blink duration.
        /// </summary>
        public double InterBlinkDurataion { get; set; }

        /// <summary>
        /// Gets or sets the list of groups.
        /// </summary>
        public List<Group> Groups { get; set; }

        /// <summary>
        /// Gets or sets the image resolution.
        /// </summary>
        public string ImgResolution { get; set; }

        /// <summary>
        /// Gets or sets the image enhancement level.
        /// </summary>
        public int ImgEnhanceLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image is infrared.
        /// </summary>
        public bool IsIR { get; set; }

        /// <summary>
        /// Gets or sets the date when the image was created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the text annotation elements.
        /// </summary>
        public List<TextAnnotationElements> TextAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the ellipse annotation elements.
        /// </summary>
        public List<EllipseAnnotationElements> EllipseAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the arrow annotation elements.
        /// </summary>
        public List<ArrowAnnotationElements> ArrowAnnotation { get; set; }

        /// <summary>
        /// Gets or sets the FFA video time span.
        /// </summary>
        public string FFAVideoTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the mask X position.
        /// </summary>
        public int MaskXPos { get; set; }

        /// <summary>
        /// Gets or sets the mask Y position.
        /// </summary>
        public int MaskYPos { get; set; }

        /// <summary>
        /// Gets or sets the image edit type.
        /// </summary>
        public int? ImageEditType { get; set; }

        /// <summary>
        /// Gets or sets the original image ID.
        /// </summary>
        public int? OriginalImageID { get; set; }

        /// <summary>
        /// Gets or sets the LLI timestamp.
        /// </summary>
        public string LLITimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the image details extended.
        /// </summary>
        public ImageDetailsExtended ImageDetailsExtended { get; set; }

        #region Functions

        /// <summary>
        /// Checks if the ellipse annotations are equal.
        /// </summary>
        /// <param name="source">The source ellipse annotations.</param>
        /// <param name="target">The target ellipse annotations.</param>
        /// <returns>True if the annotations are equal, otherwise false.</returns>
        private bool CheckEllipseAnnotation(List<EllipseAnnotationElements> source, List<EllipseAnnotationElements> target)
        {
            // Precondition: both lists are non-null, which Equals checks before calling this
            // method. Lists of different lengths are unequal. Lists are compared position by
            // position, so the same ellipses in a different order count as different. Only
            // geometry is compared: Height, Width, Angle, CenterX, CenterY, PositionLeft and
            // PositionTop.
            if (source.Count != target.Count)
            {
                return false;
            }
            else
            {
                // Two empty lists skip the loop and compare as equal.
                if (source.Count > 0)
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (source[i].Height != target[i].Height || source[i].Width != target[i].Width || source[i].Angle != target[i].Angle || source[i].CenterX != target[i].CenterX
                            || source[i].CenterY != target[i].CenterY || source[i].PositionLeft != target[i].PositionLeft || source[i].PositionTop != target[i].PositionTop)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Checks if the arrow annotations are equal.
        /// </summary>
        /// <param name="source">The source arrow annotations.</param>
        /// <param name="target">The target arrow annotations.</param>
        /// <returns>True if the annotations are equal, otherwise false.</returns>
        private bool CheckArrowAnnotation(List<ArrowAnnotationElements> source, List<ArrowAnnotationElements> target)
        {
            // This has the same rules as the ellipse check. Lengths must match, order matters, and
            // only the seven geometry members are compared, so any other arrow members are
            // ignored.
            if (source.Count != target.Count)
            {
                return false;
            }
            else
            {
                if (source.Count > 0)
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (source[i].Height != target[i].Height || source[i].Width != target[i].Width || source[i].Angle != target[i].Angle || source[i].CenterX != target[i].CenterX
                            || source[i].CenterY != target[i].CenterY || source[i].PositionLeft != target[i].PositionLeft || source[i].PositionTop != target[i].PositionTop)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Checks if the text annotations are equal.
        /// </summary>
        /// <param name="source">The source text annotations.</param>
        /// <param name="target">The target text annotations.</param>
        /// <returns>True if the annotations are equal, otherwise false.</returns>
        private bool CheckTextAnnotation(List<TextAnnotationElements> source, List<TextAnnotationElements> target)
        {
            // This has the same rules as the other checks, plus Text must match. Two notes that
            // differ only in text are unequal, even when their placement is identical.
            if (source.Count != target.Count)
            {
                return false;
            }
            else
            {
                if (source.Count > 0)
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        if (source[i].Text != target[i].Text || source[i].Height != target[i].Height || source[i].Width != target[i].Width || source[i].Angle != target[i].Angle || source[i].CenterX != target[i].CenterX
                            || source[i].CenterY != target[i].CenterY || source[i].PositionLeft != target[i].PositionLeft || source[i].PositionTop != target[i].PositionTop)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        #endregion Functions

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Equality covers only Brightness, Contrast, Sharpness, ImgEnhanceLevel, ImageId and the
        /// annotation geometry. Paths, flags, Laterality, the images and the analysis results are
        /// all ignored. Two records with the same ImageId and adjustments but different FilePath
        /// compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                // The runtime type must match exactly, so an instance of a derived type never
                // equals an ImageDetails.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }
                // ImageDetails does not overload ==, so this is a reference comparison that
                // returns early for the same instance.
                if (this == obj)
                {
                    return true;
                }
                // This cast cannot fail, because the type check above already passed.
                ImageDetails other = (ImageDetails)obj;

                // These are the base scalar fields. Each annotation check below can only turn the
                // result from true to false.
                bool AnnotationCheck = this.Brightness == other.Brightness && this.Contrast == other.Contrast && this.Sharpness == other.Sharpness && this.ImgEnhanceLevel == other.ImgEnhanceLevel && this.ImageId == other.ImageId;
                // A list is compared only when both sides have it. If one side is null and the
                // other has arrows, this check is skipped, and the arrows do not affect the
                // result.
                if (this.ArrowAnnotation != null && other.ArrowAnnotation != null)
                {
                    AnnotationCheck = AnnotationCheck && CheckArrowAnnotation(this.ArrowAnnotation, other.ArrowAnnotation);
                }

                if (this.EllipseAnnotation != null && other.EllipseAnnotation != null)
                {
                    AnnotationCheck = AnnotationCheck && CheckEllipseAnnotation(this.EllipseAnnotation, other.EllipseAnnotation);
                }

                if (this.TextAnnotation != null && other.TextAnnotation != null)
                {
                    AnnotationCheck = AnnotationCheck && CheckTextAnnotation(this.TextAnnotation, other.TextAnnotation);
                }

                return AnnotationCheck;
            }
            catch (Exception e)
            {
                // Any exception, for example a null element inside an annotation list, is logged
                // and the objects are reported as not equal, so Equals never throws.
                Logger.LogError("error comparing objects", e);
                return false;
            }
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference members are shared with the original.
        /// These include Image, Tn, Thumbnail, BitMapImage, the annotation and Groups lists, the
        /// StringBuilders, ImageDetailsExtended and the analysis objects. Appending to the clone's
        /// cdrDetails also changes the original's, and disposing Image on one disposes it for both.
        /// The scalar fields are copied, so a fresh clone equals its source.
        /// </summary>
        public ImageDetails Clone()
        {
            return (ImageDetails)this.MemberwiseClone();
        }
    }
}

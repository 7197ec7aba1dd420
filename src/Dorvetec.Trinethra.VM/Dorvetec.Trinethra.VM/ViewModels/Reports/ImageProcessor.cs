/*
 * Produces print-ready pixel buffers for report images. Each call first matches the imaging tools
 * and mask to the image's resolution, then reloads the image from disk (Process prefers a saved
 * annotation copy). It reapplies the stored brightness, contrast and sharpness when the image has
 * no edit type, then adds the print colour preset and brightness and runs print enhancement.
 * imageBuffer, mask and previousImgResolution persist between calls, so an instance remembers
 * which resolution the tools were last set up for. Errors are logged and not rethrown.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Util.Util;

using System;
using System.Drawing;
using System.IO;

namespace Dorvetec.Trinethra.VM.ViewModels.Reports
{
    /// <summary>
    /// Keeps state across calls: the working buffer and mask are replaced whenever
    /// InitImageBuffersAndMask sees a new resolution.
    /// </summary>
    public class ImageProcessor
    {
        byte[] imageBuffer;
        /// <summary>
        /// Mask handed to the imaging tools; montage captures (and custom captures in Process) pass
        /// null instead.
        /// </summary>
        byte[] mask;
        Util.ResponsneCode statusType;
        /// <summary>
        /// Size in bytes of the processed output, set by InitImageBuffersAndMask and reused while
        /// the resolution stays the same.
        /// </summary>
        int captureBufferSize;

        public int BufferSize { get; set; }

        //Path for loading annotations
        private string ANNOTATION_PATH = $"{Environment.CurrentDirectory}\\Annotations\\{{0}}.jpeg";

        //To check resolution 
        private string previousImgResolution = string.Empty;

        public ImageProcessor()
        {
            imageBuffer = ImageBuffers.OriginalImage;
            mask = ImageBuffers.WhiteMask;
            BufferSize = ImageBuffers.CaptureBufferSize;
            // ANTERIOR and NEO_HD convert the report mask to a white mask, MI uses no mask, and
            // every other player uses the raw bytes of the report mask bitmap.
            if (ImageBuffers.PlayerType == Util.Products.ANTERIOR || ImageBuffers.PlayerType == Util.Products.NEO_HD)
            {
                mask = ImageUtil.ConvertCaptureMaskToWhiteMask(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMask));
            }
            else if (ImageBuffers.PlayerType == Util.Products.MI)
            {
                mask = null;
            }
            else
            {
                mask = mask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMask), 0, 0);
            }
        }

        /// <summary>
        /// This method is used for processing the selected image (applying presets/Enhancement)
        /// </summary>
        /// <param name="image">image on which process should be applied</param>
        /// <param name="red">red Value</param>
        /// <param name="green">green Value</param>
        /// <param name="blue">blue value</param>
        /// <param name="brightness">Brightness value</param>
        public void Process(ImageDetails image, double red, double green, double blue, int brightness)
        {
            try
            {
                //Re initialize SDK for selected resolution
                int imageSize = InitImageBuffersAndMask(image.ImgResolution, image.ImageCaptureMode, image.OperatingMode);

                string annotationImagePath = string.Format(ANNOTATION_PATH, image.ImageId);

                // The annotation copy is used only when HasAnnotations confirms the edit data and
                // the file on disk; otherwise the original capture is loaded.
                Bitmap imageBitMap = HasAnnotations(image, annotationImagePath) ? ImageUtil.GetBitmapFromLocation(annotationImagePath) : ImageUtil.GetBitmapFromLocation(image.FilePath);

                imageBuffer = ImageUtil.BitmapToByteArray(imageBitMap, 0, 0);

                // NEO_HD anterior images with an enhance level replace the loaded buffer with an
                // enhanced one read from image.FilePath, not from the annotation copy.
                if (ImageBuffers.PlayerType == Util.Products.NEO_HD && image.OperatingMode == ImageTypes.ANTERIOR && image.ImgEnhanceLevel != 0)
                {
                    if (!image.ImageEditType.HasValue)
                    {
                        imageBuffer = Enhance.Enhance_NEO_HD(image.FilePath, image.ImgEnhanceLevel);
                    }
                }

                // Montage and custom captures are processed without a mask.
                byte[] currentMask = (image.ImageCaptureMode == CaptureModes.MONTAGE ||
                                      image.ImageCaptureMode == CaptureModes.CUSTOM) ? null : mask;

                // Only montage captures get the montage handling in the tool calls and the white
                // mask step below.
                bool isNeo = image.ImageCaptureMode == CaptureModes.MONTAGE;

                // Capture-time brightness, contrast and sharpness are reapplied only when
                // ImageEditType has no value.
                if (!image.ImageEditType.HasValue)
                {
                    // Applying preset
                    statusType = ImageToolsUtil.ImagingTools_ApplyBrightness(imageBuffer, imageBuffer, image.Brightness,
                        currentMask, isNeo);
                    // Contrast is skipped for NEO_HD and, when applied, always gets a null mask.
                    if (ImageBuffers.PlayerType != Util.Products.NEO_HD)
                    {
                        statusType = ImageToolsUtil.ImagingTools_ApplyContrast(imageBuffer, imageBuffer, image.Contrast,
                            null, isNeo);
                    }

                    statusType = ImageToolsUtil.ImagingTools_ApplySharpness(imageBuffer, imageBuffer, image.Sharpness,
                        currentMask, isNeo);
                }

                if (isNeo)
                {
                    // The montage white mask goes on after the stored adjustments and before the
                    // print preset.
                    imageBuffer = ImageUtil.ApplyWhiteMaskForMontage(imageBuffer, image.ImgResolution);
                }

                // print preset
                ImageToolsUtil.ImagingTools_SetPrintPresets(blue, green, red);
                // Print colour values are set on the tools first, then brightness is applied with
                // the caller's value, not the image's stored one.
                statusType = ImageToolsUtil.ImagingTools_ApplyBrightness(imageBuffer, imageBuffer, brightness,
                    currentMask, isNeo);

                // Print enhancement
                ImageToolsUtil.ImagingTools_ApplyPrintEnhancement(imageBuffer, imageBuffer, ImageBuffers.PlayerType,
                    image.OperatingMode, currentMask);
                
                // The timestamp is drawn only on FA images that are not montages and not from MI
                // players, using the bitmap loaded above.
                if (image.OperatingMode == ImageTypes.FA && image.ImageCaptureMode != CaptureModes.MONTAGE && ImageBuffers.PlayerType != Util.Products.MI)
                {
                    // Applying TimeStamp on FA Images
                    imageBuffer = ImageUtil.ApplyTimeStampOnFAImage(imageBuffer, imageBitMap);
                }

                // The result is copied into an array of exactly the size from
                // InitImageBuffersAndMask; a longer imageBuffer makes CopyTo throw, and a shorter
                // one leaves trailing zero bytes.
                var processedData = new byte[imageSize];
                imageBuffer.CopyTo(processedData, 0);
                image.BitMapImage = processedData;
            }
            catch (Exception ex)
            {
                // On any failure image.BitMapImage keeps its previous value.
                Logger.LogError($"Error while applying print enhancement", ex);
            }
        }

        /// <summary>
        /// Initializes Image Buffers For selected Resolution
        /// Init SDK for selected resolution and Calculates BufferSize
        /// </summary>
        /// <param name="image">captured image</param>
        /// <returns> initilized buffersize of selected image</returns>
        private int InitImageBuffersAndMask(string imgResolution,CaptureModes imageCaptureMode, ImageTypes operatingMode)
        {
            // Players other than NEO_HD and ANTERIOR never re-initialize the tools and always use
            // the standard capture size.
            if (ImageBuffers.PlayerType != Util.Products.NEO_HD && ImageBuffers.PlayerType != Util.Products.ANTERIOR)
            {
                captureBufferSize = ImageBuffers.CaptureBufferSize;
                return ImageBuffers.CaptureBufferSize;
            }

            try
            {
                // Any value other than "20" or "1" falls to the first branch, which uses the
                // standard capture dimensions.
                switch (imgResolution)
                {
                    case "null":
                    case "5":
                    default:
                        // Tools are restarted only when the resolution differs from the last call,
                        // e.g. "5" then "5" restarts once, and "5" then "20" restarts twice.
                        if (previousImgResolution != imgResolution)
                        {
                            previousImgResolution = imgResolution;

                            Util.ResponsneCode exitStatus = ImageToolsUtil.ImagingTools_Exit();

                            Util.ResponsneCode status = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);

                            // Buffers are swapped only when both exit and init succeed, but
                            // captureBufferSize is updated either way.
                            if (exitStatus == Util.ResponsneCode.ERR_SUCCESS &&
                                 status == Util.ResponsneCode.ERR_SUCCESS)
                            {
                                imageBuffer  = ImageBuffers.OriginalImage;
                                mask = ImageBuffers.WhiteMask;
                                BufferSize = ImageBuffers.CaptureBufferSize;
                            }
                            captureBufferSize = ImageBuffers.CaptureBufferSize;
                        }

                        // In this branch the mask is reloaded on every call, from the cornea
                        // capture mask for cornea captures and from the report mask otherwise.
                        if (imageCaptureMode == CaptureModes.CORNEA)
                        {
                            mask = ImageUtil.ConvertCaptureMaskToWhiteMask(ImageUtil.GetBitmapFromLocation(ImageBuffers.CaptureMask_Cornea));
                        }
                        else
                        {
                            mask = ImageUtil.ConvertCaptureMaskToWhiteMask(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMask));
                        }
                        break;

                    case "20": //20MP High Res
                        if (previousImgResolution != imgResolution)
                        {
                            previousImgResolution = imgResolution;

                            Util.ResponsneCode exitStatus = ImageToolsUtil.ImagingTools_Exit();

                            Util.ResponsneCode status = ImageToolsUtil.ImagingTools_Init(ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);

                            if (exitStatus == Util.ResponsneCode.ERR_SUCCESS &&
                                 status == Util.ResponsneCode.ERR_SUCCESS)
                            {
                                imageBuffer = ImageBuffers.OriginalImageHR;
                                mask = ImageBuffers.WhiteMaskHR;
                                BufferSize = ImageBuffers.CaptureBufferSizeHR;
                            }

                            // Replaces the WhiteMaskHR just assigned with a white mask built from
                            // the high-resolution report mask, whether or not init succeeded.
                            mask = ImageUtil.ConvertCaptureMaskToWhiteMask(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMaskHR));
                            captureBufferSize = ImageBuffers.CaptureBufferSizeHR;
                        }
                        break;

                    case "1": //1MP
                        if (previousImgResolution != imgResolution)
                        {
                            previousImgResolution = imgResolution;

                            Util.ResponsneCode exitStatus = ImageToolsUtil.ImagingTools_Exit();

                            Util.ResponsneCode status = ImageToolsUtil.ImagingTools_Init(ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                            if (exitStatus == Util.ResponsneCode.ERR_SUCCESS &&
                                 status == Util.ResponsneCode.ERR_SUCCESS)
                            {
                                imageBuffer = ImageBuffers.OriginalImage_OneMp;
                                mask = ImageBuffers.WhiteMask_OneMp;
                                BufferSize = ImageBuffers.CaptureBufferSizeOneMpNhd;
                            }

                            mask = ImageUtil.ConvertCaptureMaskToWhiteMask(ImageUtil.GetBitmapFromLocation(ImageBuffers.ReportMask_OneMp));
                            captureBufferSize = ImageBuffers.CaptureBufferSizeOneMpNhd;
                        }
                        break;
                }

                // When the resolution is unchanged this returns the size stored by the earlier
                // call.
                return captureBufferSize;
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in InitImageBuffersAndMask report screen ", ex);

                // Falls back to the standard capture size so callers can still allocate an output
                // buffer.
                return ImageBuffers.CaptureBufferSize;
            }
        }

        /// <summary>
        /// Checks Whether Image Has annotations or measurements
        /// </summary>
        /// <param name="image">captured image</param>
        /// <param name="annotations">File Path of annotation (if present)</param>
        /// <returns>True if image has annotation/measurements</returns>
        private bool HasAnnotations(ImageDetails image, string annotations)
        {
            // Each listed mode needs IsEdited, its own mode-specific data to be non-null and the
            // annotation file to exist; any other mode is treated as having no annotations.
            switch (image.OperatingMode)
            {
                //Check if it is overlay and if there is an annotation is present
                case ImageTypes.OVERLAY:
                    return image.IsEdited && image.OpacityText != null && File.Exists(annotations);

                //Check if there are any measurements are present
                case ImageTypes.ANTERIOR:
                case ImageTypes.MI_SCALE:
                case ImageTypes.TOMOGRAPHY:
                case ImageTypes.RADIAL:
                    return image.IsEdited && image.Measurements != null && File.Exists(annotations);

                //Check if any annotation is present or not
                case ImageTypes.MEIBOGRAPHY:
                    return image.IsEdited && image.MieboScoreInfo != null && File.Exists(annotations);

                case ImageTypes.TEAR:
                    return image.IsEdited && image.TearInfo != null && File.Exists(annotations);

                case ImageTypes.LIPIDLAYER:
                    return image.IsEdited && image.LipidLayerInfo != null && File.Exists(annotations);

                default: return false;
            }
        }

        /// <summary>
        /// This method is used to apply the clicked preset to present selected image
        /// </summary>
        /// <param name="red">red value of preset</param>
        /// <param name="green">green value of present</param>
        /// <param name="blue">blue value of preset</param>
        /// <param name="brightness">brightness value of preset</param>
        /// <param name="image">selected image</param>
        public byte[] ApplyPreset(double red, double green, double blue, int brightness, ImageDetails image, bool isInitialPreset = false)
        {
            try
            {
                // Same resolution setup as Process; the image is then always loaded from its
                // original file, never the annotation copy.
                int imageSize = InitImageBuffersAndMask(image.ImgResolution, image.ImageCaptureMode, image.OperatingMode);

                imageBuffer = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(image.FilePath), 0,0);

                if (ImageBuffers.PlayerType == Util.Products.NEO_HD && image.OperatingMode == ImageTypes.ANTERIOR && image.ImgEnhanceLevel != 0)
                {
                    if (!image.ImageEditType.HasValue)
                    {
                        imageBuffer = Enhance.Enhance_NEO_HD(image.FilePath, image.ImgEnhanceLevel);
                    }
                }

                // Only montage drops the mask here; custom captures keep it.
                byte[] currentMask = image.ImageCaptureMode == CaptureModes.MONTAGE ? null : mask;

                if (!image.ImageEditType.HasValue)
                {
                    //Apply Default Preset
                    ImageToolsUtil.ImagingTools_ApplyBrightness(imageBuffer, imageBuffer, image.Brightness, currentMask, false);
                    if (ImageBuffers.PlayerType != Util.Products.NEO_HD)
                    {
                        ImageToolsUtil.ImagingTools_ApplyContrast(imageBuffer, imageBuffer, image.Contrast, ImageBuffers.maskImage ?? null, false);
                    }

                    //Apply Sharpness to Default pReset
                    ImageToolsUtil.ImagingTools_ApplySharpness(imageBuffer, imageBuffer, image.Sharpness, currentMask, false);
                }

                if (image.ImageCaptureMode == CaptureModes.MONTAGE)
                {
                    imageBuffer = ImageUtil.ApplyWhiteMaskForMontage(imageBuffer, image.ImgResolution);
                }

                // The print colour preset and caller's brightness are applied only to retro,
                // overlay and montage captures; other modes get print enhancement alone.
                if (image.ImageCaptureMode == CaptureModes.RETRO || image.ImageCaptureMode == CaptureModes.OVERLAY || image.ImageCaptureMode == CaptureModes.MONTAGE)
                {
                    ImageToolsUtil.ImagingTools_SetPrintPresets(blue, green, red);
                    ImageToolsUtil.ImagingTools_ApplyBrightness(imageBuffer, imageBuffer, brightness, currentMask, false);
                }

                // Apply Print Enhancement
                ImageToolsUtil.ImagingTools_ApplyPrintEnhancement(imageBuffer, imageBuffer, ImageBuffers.PlayerType, image.OperatingMode, currentMask);

                // Output is sized by InitImageBuffersAndMask, as in Process.
                var currentProcessedData = new byte[imageSize];
                imageBuffer.CopyTo(currentProcessedData, 0);
                return currentProcessedData;
            }
            catch (Exception exce)
            {
                Logger.LogError("Error while applying preset", exce);
                // On failure an all-zero buffer of the standard capture size is returned instead
                // of null.
                return new byte[ImageBuffers.CaptureBufferSize];
            }
        }
    }
}

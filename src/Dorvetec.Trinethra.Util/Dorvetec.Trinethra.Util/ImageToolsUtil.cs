/*
 * Declares native entry points for image enhancement and retinal feature detection, plus a
 * lookup-table mapper from a separate library. It also wraps native initialization and a shared
 * LibVLC instance. IsInitialized calls the native init on first read, using the capture buffer
 * size, and caches the result, so callers should check it before the other imaging calls.
 * Uninitialized releases the native side. The LibVLC instance is built in the background and
 * handed out through GetLibVLC.
 */
using Emgu.CV.Structure;
using LibVLCSharp.Shared;
using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Threading.Tasks;

namespace Dorvetec.Trinethra.Util
{
    public class ImageToolsUtil
    {
        /// <summary>
        /// Library paths are relative and resolved by the normal native DLL search, so a missing
        /// file shows up as DllNotFoundException on the first call rather than at startup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"Resources\ClassicIP\IPTool.dll", EntryPoint = "map_LUT")]
        public static extern void map_LUT(int rows, int cols, IntPtr imgbits, byte[] LUT);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_Init")]
        public static extern ResponsneCode ImagingTools_Init(int width, int height);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_Exit")]
        public static extern ResponsneCode ImagingTools_Exit();

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_IsAutoAnalysisFeasible")]
        public static extern bool ImagingTools_IsAutoAnalysisFeasible(byte[] pInImage, Products eProductType, byte[] pMask, ImageTypes imageType, Laterality eyeLaterality);

        /// <summary>
        /// Byte arrays are passed as pointers to pinned managed memory, so any array the native
        /// side writes into must be allocated by the caller at the size it expects. The boundary
        /// array is marked In and Out so that filled points are copied back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectOpticDisk")]
        public static extern ResponsneCode ImagingTools_DetectOpticDisk(byte[] pInImage, Products eProductType, [System.Runtime.InteropServices.In][System.Runtime.InteropServices.Out] IP_Point[] opticDiskBoundaries, out IP_Point pOpticDiskCentroid, byte[] pOpticDiskImg);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectCup")]
        public static extern ResponsneCode ImagingTools_DetectCup(byte[] pInImage, byte[] pOpticDiskImg, Products eProductType, byte[] pMask, byte[] pCupImg, out IP_Point pCupCentroid);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ComputeGlaucomaFeatures")]
        public static extern ResponsneCode ImagingTools_ComputeGlaucomaFeatures(byte[] pInImage, byte[] pOpticDisk, byte[] pCup, Laterality eyeLaterality, Products eProduct, out ImagingTools_GlaucomaFeaturesType pGlaucomaFeatures);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectLesions")]
        public static extern ResponsneCode ImagingTools_DetectLesions(byte[] pInImage, byte[] pOpticDiskMask, byte[] pMaculaMask, Laterality eyeLaterality, Products eProductType, byte[] pMask, byte[] pRedLesions, byte[] pYellowLesions);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectMacula")]
        public static extern ResponsneCode ImagingTools_DetectMacula(byte[] pInImage, Laterality eyeLaterality, IP_Point opticDiskCentroid, Products eProductType, byte[] pMask, byte[] pMaculaMask, out IP_Point pMaculaCenteroid);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectPupil")]
        public static extern ResponsneCode ImagingTools_DetectPupil(byte[] pInImage, Products eProductType, out Roi pupilROI);

        /// <summary>
        /// Takes the pupil region by value, in the same Roi type that ImagingTools_DetectPupil
        /// returns through its out parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_DetectPupilOpacityMask")]
        public static extern ResponsneCode ImagingTools_DetectPupilOpacityMask(byte[] pInImage, Roi pupilROI, byte[] pOpacityMask, out double percentageOpacityPixels);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ApplyBrightness")]
        public static extern ResponsneCode ImagingTools_ApplyBrightness(byte[] pInImage, byte[] pOutImage, int brightnessValue, byte[] pMask, bool isMontage);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ApplyWhiteMask")]
        public static extern ResponsneCode ImagingTools_ApplyWhiteMask(byte[] pInImage, byte[] pOutImage);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ApplyContrast")]
        public static extern ResponsneCode ImagingTools_ApplyContrast(byte[] pInImage, byte[] pOutImage, int Contrast, byte[] pMask, bool isMontage);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ApplySharpness")]
        public static extern ResponsneCode ImagingTools_ApplySharpness(byte[] pInImage, byte[] pOutImage, int sharpnessValue, byte[] pMask, bool isMontage);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_SetPrintPresets")]
        public static extern ResponsneCode ImagingTools_SetPrintPresets(double blueGainVal, double greenGainVal, double redGainVal);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_ApplyPrintEnhancement")]
        public static extern ResponsneCode ImagingTools_ApplyPrintEnhancement(byte[] pInImage, byte[] pOutImage, Products prodType, ImageTypes imageType, byte[] pMask);

        [System.Runtime.InteropServices.DllImport(@"Dorvetec.Trinethra.ImagingTools.dll", EntryPoint = "ImagingTools_GetLastError")]
        public static extern ErrorType ImagingTools_GetLastError();

        /// <summary>
        /// Null until the background task in VlcVideoObjectCreation finishes.
        /// </summary>
        private static LibVLC libVLC = null;

        /// <summary>
        /// The enum's default value means init has not run yet. The field is public, so other code
        /// can also overwrite it.
        /// </summary>
        public static ResponsneCode initStatus;
        public static bool IsInitialized
        {
            get
            {
                // A result equal to the default value looks the same as not-yet-run, so then every
                // read calls ImagingTools_Init again. Any other result is cached, including a
                // failure, which is never retried.
                if (initStatus == default(ResponsneCode))
                    initStatus = ImagingTools_Init(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                return initStatus == ResponsneCode.SUCCESS;
            }
        }

        /// <summary>
        /// Does not reset initStatus, so afterwards IsInitialized keeps reporting the earlier
        /// result instead of initializing again.
        /// </summary>
        public static void Uninitialized()
        {
            ImagingTools_Exit();
        }
        /// <summary>
        /// Fire-and-forget: the method returns before LibVLC exists, and the caller never sees an
        /// exception from the task. Calling it twice creates a second instance whose reference
        /// replaces the first.
        /// </summary>
        public static void VlcVideoObjectCreation()
        {
            _ = Task.Run(() =>
            {
                libVLC = new LibVLC();
            });
        }

        /// <summary>
        /// Returns null if called before the background creation completes, so callers must handle
        /// that case.
        /// </summary>
        public static LibVLC GetLibVLC()
        {
            return libVLC;
        }
    }
}

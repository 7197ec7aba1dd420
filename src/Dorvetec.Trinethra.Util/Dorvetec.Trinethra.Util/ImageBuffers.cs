/*
 * Holds one process-wide set of image dimensions, mask resource paths and preallocated pixel
 * buffers for the selected camera product. InitBuffers is the only entry point: it picks one
 * private Init method, which overwrites the static properties and fields that other code then
 * reads. Until InitBuffers runs, sizes are zero and arrays are null. Calling it again for another
 * product overwrites only what that product's Init method assigns. Anything it skips keeps the
 * previous product's value, such as VideoMaskBmp, PixelClock or the HR and OneMp buffers. There is
 * no locking, so reinitialising while other code reads the buffers can mix two products' values.
 */
namespace Dorvetec.Trinethra.Util
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;

    using System.Windows.Media.Imaging;
    using System.Windows.Media;

    /// <summary>
    /// Every member is static, so the whole application shares one copy of these buffers and
    /// settings.
    /// </summary>
    public class ImageBuffers
    {
        //Live width and height in pixels
        public static int LiveWidth { get; private set; }
        public static int LiveHeight { get; private set; }
        /// <summary>
        /// Live frame size in bytes, LiveWidth * LiveHeight * Channels. For Classic that is 1024 *
        /// 768 * 3 = 2,359,296.
        /// </summary>
        public static int LiveBufferSize { get; private set; }

        // This to hold the fundus captured image in memory.
        private static byte[] outputImage;
        /// <summary>
        /// The Init methods assign a new array to the backing field. A reference taken before a
        /// later InitBuffers call still points at the old array.
        /// </summary>
        public static byte[] OriginalImage
        {
            get { return originalImage; }
            set { originalImage = value; }
        }

        /// <summary>
        /// The Init methods size this buffer to CaptureBufferSize. InitClassic64 replaces it
        /// through this setter with the decoded ReportMask bitmap.
        /// </summary>
        public static byte[] WhiteMask
        {
            get { return whiteMask; }
            set { whiteMask = value; }
        }

        public static byte[] OutputImage
        {
            get { return outputImage; }
            set { outputImage = value; }
        }

        /// <summary>
        /// After InitClassicHD, InitClassic64, InitNeoHd and InitBio, this is the same array object
        /// as captureMask. Writing into it therefore changes captureMask as well.
        /// </summary>
        public static byte[] MaskImage
        {
            get { return maskImage; }
            set { maskImage = value; }
        }


        //Fundus Image width and beight in pixels
        public static int CaptureWidth { get; private set; }
        public static int CaptureHeight { get; private set; }

        /// <summary>
        /// Only InitNeoHd, InitUltima and InitBio set these values. For Ultima (2280 x 1520) and
        /// Bio (1024 x 768) they are smaller than CaptureWidth and CaptureHeight.
        /// </summary>
        public static int CaptureWidthHighRes { get; private set; }
        public static int CaptureHeightHighRes { get; private set; }
        /// <summary>
        /// Only InitNeoHd sets these, to 1216 x 812. They size the _OneMp buffers.
        /// </summary>
        public static int BufferOneMpWidthNhd { get; private set; }
        public static int BufferOneMpHeightNhd { get; private set; }
        /// <summary>
        /// CaptureWidth * CaptureHeight * Channels. For Classic: 2048 * 1536 * 3 = 9,437,184 bytes.
        /// </summary>
        public static int CaptureBufferSize { get; private set; }

        /// <summary>
        /// 1216 * 812 * 3 = 2,962,176 bytes under NeoHd, and 0 for every other product.
        /// </summary>
        public static int CaptureBufferSizeOneMpNhd { get; private set; }
        public static int Channels { get; private set; }
        public static int Xdpi { get; private set; }
        public static int Ydpi { get; private set; }
        public static int TnWidth { get; private set; }
        public static int TnHeight { get; private set; }

        // Should be configured based on camera
        public static int PixelClock { get; private set; }

        //it should be configured per product
        public static int AutoGainMax { get; private set; }

        /// <summary>
        /// 150 for every product except NeoHd, which leaves it unchanged.
        /// </summary>
        public static int MaxCapturedImagesPerVisit { get; private set; }


        private static byte[] originalImage;

        /// <summary>
        /// These strings are WPF pack URIs naming image files in the resources assembly. The
        /// matching byte[] or Bitmap fields hold the loaded pixels.
        /// </summary>
        public static string LiveMask { get; private set; }
        public static string CaptureMask { get; private set; }
        public static string CaptureMask_Cornea { get; private set; }

        public static string CaptureMask_Cornea_OneMp { get; private set; }

        public static string CaptureMaskHighRes { get; private set; }
        /// <summary>
        /// Unlike its neighbours, this has a public setter, so code outside the class can replace
        /// the report mask path after initialisation.
        /// </summary>
        public static string ReportMask { get; set; }
        public static string VignetMask { get; private set; }
        public static string VideoMask { get; private set; }
        public static string VideoMaskWhiteAnd { get; private set; }
        public static string VideoMaskWhiteAdd { get; private set; }

        /// <summary>
        /// Public fields, not properties, so any caller can replace these arrays directly.
        /// </summary>
        public static byte[] liveMask;
        public static byte[] captureMask;
        public static byte[] captureMask_cornea;
        public static byte[] captureMask_cornea_OneMp;
        public static byte[] captureMaskHighRes;
        private static byte[] whiteMask;
        public static byte[] maskImage;
        public static byte[] vignetMask;
        /// <summary>
        /// Bgr24 stores three bytes per pixel, matching Channels = 3 in the buffer-size products.
        /// </summary>
        public static System.Windows.Media.PixelFormat MediaFormat { get; private set; }
        public static Bitmap CaptureMaskBmp;
        public static Bitmap CaptureMaskBmpHighRes;
        public static Bitmap VideoMaskBmp;
        public static Bitmap VideoMaskWhiteAndBmp;
        public static Bitmap VideoMaskWhiteAddBmp;
        public static BitmapImage FundusLiveMaskBitmapImg;
        public static Products PlayerType { get; private set; }


        public static object Logger { get; private set; }
        private static byte[] outputImageHR;
        private static byte[] originalImageHR;
        /// <summary>
        /// 5472 * 3648 * 3 = 59,885,568 bytes, set only by InitNeoHd.
        /// </summary>
        public static int CaptureBufferSizeHR { get; private set; }
       
        private static byte[] whiteMaskHR;
        public static byte[] maskImageHR;
        public static string ReportMaskHR { get; set; }

        private static byte[] outputImage_OneMp;
        private static byte[] originalImage_OneMp;

        private static byte[] whiteMask_OneMp;
        public static byte[] maskImage_OneMp;
        public static string ReportMask_OneMp { get; set; }

        /// <summary>
        /// Dispatches on the product to one Init method. Classic45 and Classic45W reuse the Classic
        /// settings. An enum value with no case falls to default, which changes nothing.
        /// </summary>
        public static void InitBuffers(Products product)
        {
            switch (product)
            {
                case Products.Classic:
                    InitClassic();
                    break;
                case Products.Classic45:
                    // Must come after InitClassic, because InitClassic sets PlayerType to Classic.
                    // Swapping the two lines would record the wrong product.
                    InitClassic();
                    PlayerType = product;
                    break;
                case Products.Classic45W:
                    InitClassic();
                    PlayerType = product;
                    break;
                case Products.ClassicHD:
                    InitClassicHD();
                    break;
                case Products.NeoHd:
                    InitNeoHd();
                    break;
                case Products.Ultima:
                    InitUltima();
                    break;
                case Products.Classic64:
                    InitClassic64();
                    break;
                case Products.VPD:
                    InitBio();
                    break;

                // Unlisted products leave every buffer and size as it was, but the success message
                // below is still logged.
                default:
                    break;
            }

            // Every Init method except InitUltima catches and logs its own exceptions, so this
            // message is also written after a failed load. An exception from InitUltima propagates
            // out before reaching this line.
            Loging.Logger.LogInfo(product.ToString() + " specific data are initalized successfully");
        }

        /// <summary>
        /// Sets Classic sizes: live 1024 x 768, capture 2048 x 1536. The live and capture
        /// resolutions differ, so LiveBufferSize (2,359,296) is a quarter of CaptureBufferSize
        /// (9,437,184).
        /// </summary>
        private static void InitClassic()
        {
            try
            {
                LiveWidth = 1024;
                LiveHeight = 768;

                CaptureWidth = 2048;
                CaptureHeight = 1536;

                Xdpi = 300;
                Ydpi = 300;
                TnWidth = 180;
                TnHeight = 121;
                PixelClock = 22;
                AutoGainMax = 60;
                Channels = 3;
                MediaFormat = PixelFormats.Bgr24;
                MaxCapturedImagesPerVisit = 150;

                PlayerType = Products.Classic;

                // Sizes must be computed after Channels is set. Otherwise they would use the
                // previous product's Channels, or 0 on first use.
                LiveBufferSize = LiveWidth * LiveHeight * Channels;
                CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

                // Fresh zero-filled arrays replace any buffers left from an earlier product.
                originalImage = new byte[CaptureBufferSize];
                whiteMask = new byte[CaptureBufferSize];
                outputImage = new byte[CaptureBufferSize];
                maskImage = new byte[CaptureBufferSize];

                CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Classic/Classic_Fundus_Capture.bmp";
                captureMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(CaptureMask), 0, 0);

                ReportMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Classic/Classis_WhiteMask.png";
                // The bitmap is loaded from the CaptureMask URI, not ReportMask. The decoded bytes
                // replace the maskImage array allocated above, so its length comes from
                // BitmapToByteArray rather than CaptureBufferSize.
                maskImage = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(CaptureMask), 0, 0);

                //This mask is used to remove top left corner of an image (vignet difraction) before applying any image enhancement filters.
                VignetMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Classic/Classic_VignetMask.png";
                vignetMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(VignetMask), 0, 0);

                LiveMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Classic/Classic_Fundus_Capture_1MP.png";
                // The bitmap is decoded with BitmapToByteArray, so liveMask's layout follows that
                // helper, not LiveBufferSize.
                liveMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(LiveMask), 0, 0);
            }
            catch (Exception ex)
            {
                // Values assigned before the failing step stay set. Later ones keep their previous
                // values, leaving a mix of old and new product settings.
                Loging.Logger.LogError("Error while initializing product specific buffers", ex);
            }
        }

        /// <summary>
        /// ClassicHD uses 2048 x 1536 for both live and capture, so LiveBufferSize and
        /// CaptureBufferSize are both 9,437,184 bytes.
        /// </summary>
        private static void InitClassicHD()
        {
            try
            {
                LiveWidth = 2048;
                LiveHeight = 1536;

                CaptureWidth = 2048;
                CaptureHeight = 1536;

                Xdpi = 300;
                Ydpi = 300;
                TnWidth = 180;
                TnHeight = 121;
                Channels = 3;
                PixelClock = 330;
                AutoGainMax = 100;
                MediaFormat = PixelFormats.Bgr24;
                MaxCapturedImagesPerVisit = 150;

                PlayerType = Products.ClassicHD;

                LiveBufferSize = LiveWidth * LiveHeight * Channels;
                CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

                originalImage = new byte[CaptureBufferSize];
                whiteMask = new byte[CaptureBufferSize];
                outputImage = new byte[CaptureBufferSize];
                maskImage = new byte[CaptureBufferSize];

                CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/CaptureMask.png";
                captureMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(CaptureMask), 0, 0);

                ReportMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/WhiteMask.png";
                // Makes maskImage and captureMask share one array, discarding the buffer allocated
                // above.
                maskImage = captureMask;

                //This mask is used to remove top left corner of an image (vignet difraction) before applying any image enhancement filters.
                VignetMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/Mask_V.png";
                vignetMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(VignetMask), 0, 0);

                // Only the path is set here; no VideoMaskBmp is loaded for this product.
                VideoMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/TearGland.png";
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while initializing product specific buffers", ex);
            }
        }

        /// <summary>
        /// Classic64 uses 3088 x 2076 for live and capture. Each buffer is 3088 * 2076 * 3 =
        /// 19,232,064 bytes.
        /// </summary>
        private static void InitClassic64()
        {
            try
            {
                LiveWidth = 3088;
                LiveHeight = 2076;

                CaptureWidth = 3088;
                CaptureHeight = 2076;

                Xdpi = 300;
                Ydpi = 300;
                TnWidth = 180;
                TnHeight = 121;
                Channels = 3;
                PixelClock = 330;
                AutoGainMax = 100;
                MaxCapturedImagesPerVisit = 150;
                MediaFormat = PixelFormats.Bgr24;

                PlayerType = Products.Classic64;

                LiveBufferSize = LiveWidth * LiveHeight * Channels;
                CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

                originalImage = new byte[CaptureBufferSize];
                whiteMask = new byte[CaptureBufferSize];
                outputImage = new byte[CaptureBufferSize];
                maskImage = new byte[CaptureBufferSize];

                CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicMKII_Fundus_Capture.png";
                captureMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(CaptureMask), 0, 0);

                //This mask is used to remove top left corner of an image (vignet difraction) before applying any image enhancement filters.
                VignetMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicMKII_Vignet_Mask.png";
                vignetMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(VignetMask), 0, 0);

                ReportMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/WhiteMask.png";
                // Goes through the WhiteMask setter, replacing the whiteMask array allocated above
                // with the decoded ReportMask image.
                WhiteMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(ReportMask), 0, 0);
                maskImage = captureMask;
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while initializing product specific buffers", ex);
            }
        }

        /// <summary>
        /// NeoHd builds three buffer sets: capture at 2736 x 1824 (14,971,392 bytes), HR at 5472 x
        /// 3648, and OneMp at 1216 x 812. Each set has original, output, white and mask arrays.
        /// </summary>
        private static void InitNeoHd()
        {
            try
            {
                LiveWidth = 2736;
                LiveHeight = 1824;

                CaptureWidth = 2736;
                CaptureHeight = 1824;

                CaptureWidthHighRes = 5472;
                CaptureHeightHighRes = 3648;
                BufferOneMpWidthNhd = 1216;
                BufferOneMpHeightNhd = 812;

                Xdpi = 300;
                Ydpi = 300;
                TnWidth = 180;
                TnHeight = 121;
                Channels = 3;
                MediaFormat = PixelFormats.Bgr24;

                PlayerType = Products.NeoHd;

                LiveBufferSize = LiveWidth * LiveHeight * Channels;
                CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

                originalImage = new byte[CaptureBufferSize];
                whiteMask = new byte[CaptureBufferSize];
                outputImage = new byte[CaptureBufferSize];
                maskImage = new byte[CaptureBufferSize];

                LiveMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/neoHD_Live.png";
                // Unlike the Classic family, masks here load through GetByteArrayFromPath rather
                // than BitmapToByteArray.
                liveMask = ImageUtil.GetByteArrayFromPath(LiveMask);
                CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/neoHD_Fundus_Capture.png";
                captureMask = ImageUtil.GetByteArrayFromPath(CaptureMask);
                // The capture mask is kept both as raw bytes and as a Bitmap, loaded separately
                // from the same URI.
                CaptureMaskBmp = ImageUtil.GetBitmapFromLocation(CaptureMask);
                CaptureMask_Cornea = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/neoHD_Cornea_Capture.png";
                captureMask_cornea = ImageUtil.GetByteArrayFromPath(CaptureMask_Cornea);
                CaptureMaskHighRes = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/Mask_20MP.png";
                captureMaskHighRes = ImageUtil.GetByteArrayFromPath(CaptureMaskHighRes);
                CaptureMaskBmpHighRes = ImageUtil.GetBitmapFromLocation(CaptureMaskHighRes);
                // maskImage now shares the captureMask array, and ReportMask points at the same
                // resource as CaptureMask.
                maskImage = captureMask;
                ReportMask = CaptureMask;
                VideoMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/VideoMask5MP.png";
                VideoMaskBmp = ImageUtil.GetBitmapFromLocation(VideoMask);
                VideoMaskWhiteAnd = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/VideoMask5MP.png";
                VideoMaskWhiteAndBmp = ImageUtil.GetBitmapFromLocation(VideoMaskWhiteAnd);
                VideoMaskWhiteAdd = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/VideoMaskAdd.png";
                VideoMaskWhiteAddBmp = ImageUtil.GetBitmapFromLocation(VideoMaskWhiteAdd);

                // A BitmapImage can load a pack URI directly, so the live mask is available here
                // as a WPF image.
                FundusLiveMaskBitmapImg = new BitmapImage(new Uri(LiveMask));

                // 5472 * 3648 * 3 = 59,885,568 bytes per HR buffer.
                CaptureBufferSizeHR = CaptureWidthHighRes * CaptureHeightHighRes * Channels;

                originalImageHR = new byte[CaptureBufferSizeHR];
                outputImageHR = new byte[CaptureBufferSizeHR];
                whiteMaskHR = new byte[CaptureBufferSizeHR];
                maskImageHR = new byte[CaptureBufferSizeHR];
                // Replaces the array just allocated, so maskImageHR becomes the same object as
                // captureMaskHighRes.
                maskImageHR = captureMaskHighRes;
                ReportMaskHR = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/Mask_20MP.png";
                #region For OneMp capture 
                CaptureMask_Cornea_OneMp = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/NeoHD/neoHD_Cornea_Capture_OneMp.png";
                captureMask_cornea_OneMp = ImageUtil.GetByteArrayFromPath(CaptureMask_Cornea_OneMp);
                // Must come after BufferOneMpWidthNhd, BufferOneMpHeightNhd and Channels are set,
                // or the arrays below get the wrong size.
                CaptureBufferSizeOneMpNhd = BufferOneMpWidthNhd * BufferOneMpHeightNhd * Channels;

                originalImage_OneMp = new byte[CaptureBufferSizeOneMpNhd];
                outputImage_OneMp = new byte[CaptureBufferSizeOneMpNhd];
                whiteMask_OneMp = new byte[CaptureBufferSizeOneMpNhd];
                maskImage_OneMp = new byte[CaptureBufferSizeOneMpNhd];
                // Replaces the allocated array, so maskImage_OneMp becomes the same object as
                // captureMask_cornea_OneMp.
                maskImage_OneMp = captureMask_cornea_OneMp;
                ReportMask_OneMp = CaptureMask_Cornea_OneMp;
                #endregion
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while initializing product specific buffers", ex);
            }
        }

        /// <summary>
        /// Ultima has no try/catch, so a failed mask load leaves the remaining fields unassigned
        /// and throws to the caller of InitBuffers. Capture (5472 x 3648) is twice the live size
        /// (2736 x 1824) in each dimension.
        /// </summary>
        private static void InitUltima()
        {
            LiveWidth = 2736;
            LiveHeight = 1824;

            CaptureWidth = 5472;
            CaptureHeight = 3648;

            CaptureWidthHighRes = 2280;
            CaptureHeightHighRes = 1520;
            Xdpi = 300;
            Ydpi = 300;
            TnWidth = 180;
            TnHeight = 121;
            Channels = 3;
            MediaFormat = PixelFormats.Bgr24;
            MaxCapturedImagesPerVisit = 150;

            LiveBufferSize = LiveWidth * LiveHeight * Channels;
            // Live is 14,971,392 bytes and capture is 59,885,568 bytes.
            CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

            PlayerType = Products.Ultima;

            originalImage = new byte[CaptureBufferSize];
            whiteMask = new byte[CaptureBufferSize];
            outputImage = new byte[CaptureBufferSize];
            maskImage = new byte[CaptureBufferSize];

            CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Ultima/Ultima_FundusCapture.png";
            // maskImage is not linked to captureMask here, so it keeps the zero-filled array
            // allocated above.
            captureMask = ImageUtil.GetByteArrayFromPath(CaptureMask);
            CaptureMask_Cornea = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Ultima/Ultima_CorneaCaptureMask.png";
            captureMask_cornea = ImageUtil.GetByteArrayFromPath(CaptureMask_Cornea);
            LiveMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Ultima/Ultima_FundusLive_NT.png";
            liveMask = ImageUtil.GetByteArrayFromPath(LiveMask);
            ReportMask = CaptureMask;
            // Only the path is assigned; no bitmap is loaded for it.
            VideoMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/Ultima/Ultima_TearGland_TnMask.png";
        }

        /// <summary>
        /// Uses the same capture, vignet and video mask resources as InitClassicHD, with its own
        /// TnWidth and TnHeight of 186 x 139.
        /// </summary>
        private static void InitBio()
        {
            try
            {
                LiveWidth = 2048;
                LiveHeight = 1536;

                CaptureWidth = 2048;
                CaptureHeight = 1536;

                CaptureWidthHighRes = 1024;
                CaptureHeightHighRes = 768;
                Xdpi = 300;
                Ydpi = 300;
                TnWidth = 186;
                TnHeight = 139;
                Channels = 3;
                PixelClock = 330;
                AutoGainMax = 100;
                MediaFormat = PixelFormats.Bgr24;
                MaxCapturedImagesPerVisit = 150;

                PlayerType = Products.VPD;

                LiveBufferSize = LiveWidth * LiveHeight * Channels;
                CaptureBufferSize = CaptureWidth * CaptureHeight * Channels;

                originalImage = new byte[CaptureBufferSize];
                whiteMask = new byte[CaptureBufferSize];
                outputImage = new byte[CaptureBufferSize];
                maskImage = new byte[CaptureBufferSize];

                CaptureMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/CaptureMask.png";
                captureMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(CaptureMask), 0, 0);

                ReportMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/WhiteMask.png";
                // Shares the captureMask array, as in ClassicHD.
                maskImage = captureMask;

                //This mask is used to remove top left corner of an image (vignet difraction) before applying any image enhancement filters.
                VignetMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/Mask_V.png";
                vignetMask = ImageUtil.BitmapToByteArray(ImageUtil.GetBitmapFromLocation(VignetMask), 0, 0);

                VideoMask = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/MaskImages/ClassicHD/TearGland.png";
            }
            catch (Exception ex)
            {
                Loging.Logger.LogError("Error while initializing product specific buffers", ex);
            }
        }

        /// <summary>
        /// Backed by arrays that only InitNeoHd allocates, so these are null after initialising any
        /// other product first.
        /// </summary>
        public static byte[] OriginalImageHR
        {
            get { return originalImageHR; }
            set { originalImageHR = value; }
        }

        public static byte[] OutputImageHR
        {
            get { return outputImageHR; }
            set { outputImageHR = value; }
        }

        public static byte[] WhiteMaskHR
        {
            get { return whiteMaskHR; }
            set { whiteMaskHR = value; }
        }
        public static byte[] MaskImageHR
        {
            get { return maskImageHR; }
            set { maskImageHR = value; }
        }

       
        /// <summary>
        /// The OneMp buffers are also created only by InitNeoHd, sized to
        /// CaptureBufferSizeOneMpNhd.
        /// </summary>
        public static byte[] OriginalImage_OneMp
        {
            get { return originalImage_OneMp; }
            set { originalImage_OneMp = value; }
        }

        public static byte[] OutputImage_OneMp
        {
            get { return outputImage_OneMp; }
            set { outputImage_OneMp = value; }
        }

        public static byte[] WhiteMask_OneMp
        {
            get { return whiteMask_OneMp; }
            set { whiteMask_OneMp = value; }
        }
        public static byte[] MaskImage_OneMp
        {
            get { return maskImage_OneMp; }
            set { maskImage_OneMp = value; }
        }
    }//e-o-ImageBuffers
}

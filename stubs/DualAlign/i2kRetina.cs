// Stands in for the DualAlign i2k Retina montage SDK (vendor binary, not available). Its licence can't be had
// here, so the stand-in refuses it always: initialisation answers license_error with the licence path in its message,
// and every later call answers license_error for the session it never started. Callers take their error paths.
using System;

namespace DualAlign
{
    public enum i2kRetinaErrorCode
    {
        none = 0,
        not_all_images_aligned = 1,
        license_error = 2
    }

    public static class i2kRetina
    {
        public struct da_i2k_input_file_info
        {
            public string image_path;
            public int num_images;
            public IntPtr image_files;
        }

        public struct da_i2k_register_options_info
        {
            public bool use_distortion_correction;
        }

        public struct da_i2k_build_aligned_images_options
        {
            public bool use_distortion_correction;
        }

        public struct da_i2k_output_file_info
        {
            public string path;
            public string prefix;
            public string extension;
        }

        public struct da_i2k_output_options
        {
        }

        public struct da_i2k_build_montage_options
        {
            public int blend_option;
            public bool attempt_to_crop;
            public int area_pct_for_crop;
        }

        private const string Refused = "i2k Retina licence refused: ";

        public static i2kRetinaErrorCode da_i2k_initialize(string licensePath, int memoryModeHint, string logFileName, out string message)
        {
            message = Refused + licensePath;
            return i2kRetinaErrorCode.license_error;
        }

        public static i2kRetinaErrorCode da_i2k_start_from_new_images(da_i2k_input_file_info info, int bodyPart, int mode, out int session, out string message)
        {
            session = 0;
            message = Refused + "not initialized";
            return i2kRetinaErrorCode.license_error;
        }

        public static void da_i2k_default_register_options_info(ref da_i2k_register_options_info options)
        {
        }

        public static void da_i2k_default_build_aligned_images_options(ref da_i2k_build_aligned_images_options options)
        {
        }

        public static i2kRetinaErrorCode da_i2k_run_registration(int session, da_i2k_register_options_info options)
        {
            return i2kRetinaErrorCode.license_error;
        }

        public static i2kRetinaErrorCode da_i2k_how_many_components(int session, out int count)
        {
            count = 0;
            return i2kRetinaErrorCode.license_error;
        }

        public static i2kRetinaErrorCode da_i2k_what_images_are_in_component(int session, int component, out string[] images)
        {
            images = new string[0];
            return i2kRetinaErrorCode.license_error;
        }

        public static i2kRetinaErrorCode da_i2k_build_montage(int session, da_i2k_output_file_info output, da_i2k_output_options outputOptions, da_i2k_build_montage_options options, out string outputDescription)
        {
            outputDescription = "";
            return i2kRetinaErrorCode.license_error;
        }

        public static string da_i2k_get_error_message(int session)
        {
            return Refused + "not initialized";
        }

        public static i2kRetinaErrorCode da_i2k_clear_registration(int session)
        {
            return i2kRetinaErrorCode.license_error;
        }
    }
}

// Stands in for the DualAlign i2k Retina montage SDK (vendor binary, not available). A plain stand-in:
// initialisation needs the licence folder the SDK reads to exist; "registration" keeps the given images in
// order, and the montage lays them side by side (scaled to the first image's height) into one JPEG in the
// output folder, whose path is handed back as the output description.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace DualAlign
{
    public enum i2kRetinaErrorCode
    {
        none = 0,
        not_all_images_aligned = 1,
        license_error = 2,
        invalid_session = 3,
        invalid_input = 4,
        io_error = 5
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

        private static bool initialized;
        private static int nextSession = 1;
        private static readonly Dictionary<int, List<string>> sessions = new Dictionary<int, List<string>>();
        private static readonly Dictionary<int, string> errors = new Dictionary<int, string>();

        public static i2kRetinaErrorCode da_i2k_initialize(string licensePath, int memoryModeHint, string logFileName, out string message)
        {
            if (string.IsNullOrEmpty(licensePath) || !Directory.Exists(licensePath))
            {
                message = "License folder not found: " + licensePath;
                return i2kRetinaErrorCode.license_error;
            }
            initialized = true;
            message = "";
            return i2kRetinaErrorCode.none;
        }

        public static i2kRetinaErrorCode da_i2k_start_from_new_images(da_i2k_input_file_info info, int bodyPart, int mode, out int session, out string message)
        {
            session = 0;
            message = "";
            if (!initialized)
            {
                message = "Not initialized";
                return i2kRetinaErrorCode.license_error;
            }
            var files = new List<string>();
            for (int i = 0; i < info.num_images; i++)
            {
                var file = Marshal.PtrToStringUni(Marshal.ReadIntPtr(info.image_files, i * IntPtr.Size));
                if (!File.Exists(file))
                {
                    message = "Image not found: " + file;
                    return i2kRetinaErrorCode.invalid_input;
                }
                files.Add(file);
            }
            if (files.Count < 2)
            {
                message = "At least two images are needed";
                return i2kRetinaErrorCode.invalid_input;
            }
            session = nextSession++;
            sessions[session] = files;
            return i2kRetinaErrorCode.none;
        }

        public static void da_i2k_default_register_options_info(ref da_i2k_register_options_info options)
        {
            options.use_distortion_correction = false;
        }

        public static void da_i2k_default_build_aligned_images_options(ref da_i2k_build_aligned_images_options options)
        {
            options.use_distortion_correction = false;
        }

        public static i2kRetinaErrorCode da_i2k_run_registration(int session, da_i2k_register_options_info options)
        {
            return Check(session);
        }

        public static i2kRetinaErrorCode da_i2k_how_many_components(int session, out int count)
        {
            count = sessions.ContainsKey(session) ? 1 : 0;
            return Check(session);
        }

        public static i2kRetinaErrorCode da_i2k_what_images_are_in_component(int session, int component, out string[] images)
        {
            images = sessions.ContainsKey(session) && component == 0 ? sessions[session].ToArray() : new string[0];
            return Check(session);
        }

        public static i2kRetinaErrorCode da_i2k_build_montage(int session, da_i2k_output_file_info output, da_i2k_output_options outputOptions, da_i2k_build_montage_options options, out string outputDescription)
        {
            outputDescription = "";
            var code = Check(session);
            if (code != i2kRetinaErrorCode.none)
            {
                return code;
            }
            try
            {
                var folder = Path.GetFullPath((output.path ?? ".").Replace('\\', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(folder);
                var images = sessions[session].ConvertAll(f => (Image)new Bitmap(f));
                int height = images[0].Height;
                int width = 0;
                foreach (var image in images)
                {
                    width += image.Width * height / image.Height;
                }
                var target = Path.Combine(folder, output.prefix + "montage_" + session + "." + output.extension);
                using (var montage = new Bitmap(width, height))
                using (var g = Graphics.FromImage(montage))
                {
                    int x = 0;
                    foreach (var image in images)
                    {
                        int w = image.Width * height / image.Height;
                        g.DrawImage(image, x, 0, w, height);
                        x += w;
                        image.Dispose();
                    }
                    montage.Save(target, ImageFormat.Jpeg);
                }
                outputDescription = target;
                return i2kRetinaErrorCode.none;
            }
            catch (Exception ex)
            {
                errors[session] = ex.Message;
                return i2kRetinaErrorCode.io_error;
            }
        }

        public static string da_i2k_get_error_message(int session)
        {
            string message;
            if (errors.TryGetValue(session, out message))
            {
                return message;
            }
            return sessions.ContainsKey(session) ? null : "Invalid registration session";
        }

        public static i2kRetinaErrorCode da_i2k_clear_registration(int session)
        {
            var code = Check(session);
            sessions.Remove(session);
            errors.Remove(session);
            return code;
        }

        private static i2kRetinaErrorCode Check(int session)
        {
            return sessions.ContainsKey(session) ? i2kRetinaErrorCode.none : i2kRetinaErrorCode.invalid_session;
        }
    }
}

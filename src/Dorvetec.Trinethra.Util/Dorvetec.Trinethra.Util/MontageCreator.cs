/*
 * Stitches a set of image files into one montage using the DualAlign i2kRetina library. Both
 * public entry points run the same native sequence: initialize with a license folder, open a
 * registration session from the image paths, register with distortion correction, read component
 * 0, build the montage, then clear the session. They differ only in where the paths come from: a
 * folder scan or a caller's array. Each failing step ends the call with a short status string, and
 * a full run returns "success". The built output's description is kept in a shared static field
 * that GetImage reads back.
 */
using Dorvetec.Trinethra.Loging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

using DualAlign;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Dorvetec.Trinethra.Com;
using System.Management;
using System.Threading;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Timers;
using Timer = System.Timers.Timer;
using static System.Net.Mime.MediaTypeNames;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using System.Security.Policy;

namespace Dorvetec.Trinethra.Util
{
    public class MontageCreator
    {


        public static System.Drawing.Imaging.PropertyItem prop;

        /// <summary>
        /// Set only after a montage build passes its error check, and shared by both entry points.
        /// It stays empty until the first success, and a later failed run leaves the previous value
        /// in place.
        /// </summary>
        private static string outputImage = string.Empty;

        /// <summary>
        /// Returns the output description from the most recent successful build, or an empty string
        /// if none has succeeded yet.
        /// </summary>
        public static string GetImage()
        {
            return outputImage;
        }

        /// <summary>
        /// Builds the montage from the image files found directly inside montageDir. The result is
        /// a status string rather than an exception: one of the "Failed ..." messages, or "success"
        /// once the build passes. The extension pattern accepts only all-lowercase or all-uppercase
        /// jpg, tif and png, so "a.JPG" and "a.tif" qualify while "a.Jpg" and "a.jpeg" do not.
        /// </summary>
        public static string CreateMontage(string montageDir)
        {
            string licensePath = "";
            // The license folder is "License" under the application base directory for OEM builds,
            // and under the process's current working directory otherwise. Path.Combine with a
            // single argument returns that argument unchanged.
            if (ApplicationData.IsOem)
            {
                licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory) + Path.DirectorySeparatorChar + "License";
            }
            else
            {
                licensePath = System.IO.Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "License";
            }
            Logger.LogInfo("Montage license path : " + licensePath);

            DirectoryInfo dirInfo = new DirectoryInfo(montageDir);
            int memory_mode_hint = 4;
            string log_file_name = "out.txt";

            string initialize_message = "";
            Logger.LogInfo("Initializing montage");
            i2kRetinaErrorCode error_code;

            // The library is initialized on every call, before any session exists. Any result
            // other than none returns at once, so nothing later runs.
            error_code = DualAlign.i2kRetina.da_i2k_initialize(licensePath, memory_mode_hint, log_file_name, out initialize_message);
            if (error_code != DualAlign.i2kRetinaErrorCode.none)
            {
                Logger.LogInfo(string.Format("Intialization error_code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to initialize i2k Retina";
            }

            DualAlign.i2kRetina.da_i2k_input_file_info input_file_info = new DualAlign.i2kRetina.da_i2k_input_file_info();
            input_file_info.image_path = null;
            // A separator is appended here and GetImageFilePaths then joins with "/". For example,
            // folder C:\imgs produces entries such as C:\imgs\/a.jpg.
            List<string> imageFilePathList = GetImageFilePaths(montageDir + Path.DirectorySeparatorChar, new Regex(@"(.)+\.((jpg)|(JPG)|(TIF)|(tif)|(png)|(PNG))$"));
            // An empty or unreadable folder yields a count of zero, and that count is passed to
            // the library unchanged.
            input_file_info.num_images = imageFilePathList.Count;
            // image_files receives the address of a pinned array of pointers to unmanaged UTF-16
            // copies of each path.
            input_file_info.image_files = GetImageFilePathsIntPtr(imageFilePathList);


            int numberOfBodyParts = 0; //value from 0 to 7 (inclusive);
                                       //0 - autodetect, 1 -right hand, 2 -left hand, 3-right thumb, 4-right index, 5-left thumb, 6-left index, 7-unknown
            int ten_finger_mode = 7;
            int reg_session = 0;
            // reg_session receives the session id that every later native call uses. This step is
            // tested directly against none rather than through CheckError, so a partial-alignment
            // code here still counts as failure.
            error_code = DualAlign.i2kRetina.da_i2k_start_from_new_images(input_file_info, numberOfBodyParts, ten_finger_mode, out reg_session, out initialize_message);
            if (error_code != DualAlign.i2kRetinaErrorCode.none)
            {
                Logger.LogInfo(string.Format("Registration error_code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to start a new registration session";
            }

            DualAlign.i2kRetina.da_i2k_register_options_info register_options_info = new DualAlign.i2kRetina.da_i2k_register_options_info();
            // The struct is filled with the library defaults first, so that only distortion
            // correction is overridden afterwards.
            DualAlign.i2kRetina.da_i2k_default_register_options_info(ref register_options_info);
            register_options_info.use_distortion_correction = true;
            error_code = DualAlign.i2kRetina.da_i2k_run_registration(reg_session, register_options_info);

            
                
            // CheckError lets not_all_images_aligned through, so a registration that leaves some
            // images unaligned still goes on to the montage build.
            if (!CheckError(reg_session, error_code))
            {
                // initialize_message holds the text returned by the session start, not by the
                // registration run.
                Logger.LogInfo(string.Format("Run registration error code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to run a registration session";
            }

            int componentCount = 0;
            // The component count and its error code are only logged. The flow continues with
            // component 0 whatever they are.
            error_code = DualAlign.i2kRetina.da_i2k_how_many_components(reg_session, out componentCount);
            Logger.LogInfo(string.Format("Check Component count:{0} \n Number of components: {1}", error_code, componentCount));

            int componentIdx = 0;
            string[] imageNameArray;
            // Only the error code of this query decides whether to continue.
            error_code = DualAlign.i2kRetina.da_i2k_what_images_are_in_component(reg_session, componentIdx, out imageNameArray);
            if (!CheckError(reg_session, error_code))
            {
                return "Failed generate components";
            }

            // The montage options are set field by field on a fresh struct, with no defaults call
            // first, unlike the register options above.
            DualAlign.i2kRetina.da_i2k_build_montage_options build_montage_options = new DualAlign.i2kRetina.da_i2k_build_montage_options();
            build_montage_options.blend_option = 0;
            build_montage_options.attempt_to_crop =true;
            build_montage_options.area_pct_for_crop =70;

            DualAlign.i2kRetina.da_i2k_output_file_info output_file_info = new DualAlign.i2kRetina.da_i2k_output_file_info();
            // The relative ".\results" folder is resolved against the process's current directory.
            // The file name the library actually writes is reported back through
            // output_description.
            output_file_info.path = ".\\results";
            output_file_info.prefix = "AAA";
            output_file_info.extension = "jpg";
            DualAlign.i2kRetina.da_i2k_output_options output_options = new DualAlign.i2kRetina.da_i2k_output_options();
            DualAlign.i2kRetina.da_i2k_build_aligned_images_options build_aligned_images_options = new DualAlign.i2kRetina.da_i2k_build_aligned_images_options();
            DualAlign.i2kRetina.da_i2k_default_build_aligned_images_options(ref build_aligned_images_options);
            string output_description;

            error_code = i2kRetina.da_i2k_build_montage(reg_session, output_file_info, output_options, build_montage_options, out output_description);
            // This block and the next test the same code. When this one fails, the next fails as
            // well and returns, so this block only adds a log line with the output name. Each
            // failing CheckError call also fetches and logs the library message again.
            if (!CheckError(reg_session, error_code))
            {
                DualAlign.i2kRetina.da_i2k_get_error_message(reg_session);
                Logger.LogError(string.Format("Build Montage:{0} \n Ouput name: {1}", error_code, output_description));
            }
            if (!CheckError(reg_session, error_code))
            {
                string error = DualAlign.i2kRetina.da_i2k_get_error_message(reg_session);
                Logger.LogError("Montage creator: Error while creating montage " + error);
                return "Failed to create Montage";
            }
            // The description is stored only after the build passed its check.
            outputImage = output_description;

            //SessionBlank : since it's the second try for the montage creation in case of "not all images were aligned error", the values previously found in "edgeList" for this align process (reg_session) remain in memory
            //but a clean is require before new montage is built don't remove it
            try
            {
                // A failure or exception while clearing is logged only. The method still returns
                // "success", because the montage has already been built by this point.
                error_code = DualAlign.i2kRetina.da_i2k_clear_registration(reg_session);
                if (!CheckError(reg_session, error_code))
                {
                    Logger.LogError("Error while clear registration during montage " + error_code.ToString());

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while stitching clear registration", ex);
            }


            return "success";
        }


        /// <summary>
        /// Runs the same native sequence as CreateMontage, but over paths supplied by the caller.
        /// They are used exactly as given, with no extension filter and no existence check. A null
        /// array throws at the foreach, after the library has already been initialized. The result
        /// is the same set of status strings.
        /// </summary>
        public static string CreateMontage_list(string[] imagesPath)
        {
            string licensePath = "";
            if (ApplicationData.IsOem)
            {
                licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory) + Path.DirectorySeparatorChar + "License";
            }
            else
            {
                licensePath = System.IO.Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "License";
            }
            Logger.LogInfo("Montage license path : " + licensePath);

            int memory_mode_hint = 4;
            string log_file_name = "out.txt";

            string initialize_message = "";
            Logger.LogInfo("Initializing montage");
            i2kRetinaErrorCode error_code;

            error_code = DualAlign.i2kRetina.da_i2k_initialize(licensePath, memory_mode_hint, log_file_name, out initialize_message);
            if (error_code != DualAlign.i2kRetinaErrorCode.none)
            {
                Logger.LogError(string.Format("Intialization error_code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to initialize i2k Retina";
            }

            DualAlign.i2kRetina.da_i2k_input_file_info input_file_info = new DualAlign.i2kRetina.da_i2k_input_file_info();
            List<string> imageFilePathList = new List<string>();
            input_file_info.image_path = null;
            // The paths are copied into a list so that the same marshalling helper used for the
            // folder scan can be reused.
            foreach (var item in imagesPath)
            {
                imageFilePathList.Add(item);
            }
            input_file_info.num_images = imageFilePathList.Count;
            input_file_info.image_files = GetImageFilePathsIntPtr(imageFilePathList);


            int numberOfBodyParts = 0; //value from 0 to 7 (inclusive);
                                       //0 - autodetect, 1 -right hand, 2 -left hand, 3-right thumb, 4-right index, 5-left thumb, 6-left index, 7-unknown
            int ten_finger_mode = 7;
            int reg_session = 0;
            error_code = DualAlign.i2kRetina.da_i2k_start_from_new_images(input_file_info, numberOfBodyParts, ten_finger_mode, out reg_session, out initialize_message);
            if (error_code != DualAlign.i2kRetinaErrorCode.none)
            {
                Logger.LogError(string.Format("Registration error_code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to start a new registration session";
            }

            DualAlign.i2kRetina.da_i2k_register_options_info register_options_info = new DualAlign.i2kRetina.da_i2k_register_options_info();
            DualAlign.i2kRetina.da_i2k_default_register_options_info(ref register_options_info);
            register_options_info.use_distortion_correction = true;
            error_code = DualAlign.i2kRetina.da_i2k_run_registration(reg_session, register_options_info);
            // As in CreateMontage, partial alignment passes this check and the build goes ahead.
            if (!CheckError(reg_session, error_code))
            {
                Logger.LogError(string.Format("Run registration error code:{0} \n Messagae: {1}", error_code, initialize_message));
                return "Failed to run a registration session";
            }

            int componentCount = 0;
            error_code = DualAlign.i2kRetina.da_i2k_how_many_components(reg_session, out componentCount);
            Logger.LogInfo(string.Format("Check Component count:{0} \n Number of components: {1}", error_code, componentCount));

            int componentIdx = 0;
            string[] imageNameArray;
            error_code = DualAlign.i2kRetina.da_i2k_what_images_are_in_component(reg_session, componentIdx, out imageNameArray);
            // Unlike the folder variant, this one logs the failing code before returning.
            if (!CheckError(reg_session, error_code))
            {
                Logger.LogError(string.Format("Failed generate components: {0} ", error_code));
                return "Failed generate components";
            }

            DualAlign.i2kRetina.da_i2k_build_montage_options build_montage_options = new DualAlign.i2kRetina.da_i2k_build_montage_options();
            build_montage_options.blend_option = 0;
            build_montage_options.attempt_to_crop = true;
            build_montage_options.area_pct_for_crop = 70;
            DualAlign.i2kRetina.da_i2k_output_file_info output_file_info = new DualAlign.i2kRetina.da_i2k_output_file_info();
            output_file_info.path = ".\\results";
            output_file_info.prefix = "AAA";
            output_file_info.extension = "jpg";

            DualAlign.i2kRetina.da_i2k_output_options output_options = new DualAlign.i2kRetina.da_i2k_output_options();
            DualAlign.i2kRetina.da_i2k_build_aligned_images_options build_aligned_images_options = new DualAlign.i2kRetina.da_i2k_build_aligned_images_options();
            DualAlign.i2kRetina.da_i2k_default_build_aligned_images_options(ref build_aligned_images_options);
            string output_description;
            // Same montage settings and output folder as CreateMontage, so both entry points write
            // their results to the same place.
            error_code = i2kRetina.da_i2k_build_montage(reg_session, output_file_info, output_options, build_montage_options, out output_description);
            if (!CheckError(reg_session, error_code))
            {
                DualAlign.i2kRetina.da_i2k_get_error_message(reg_session);
                Logger.LogError(string.Format("Build Montage:{0} \n Ouput name: {1}", error_code, output_description));
            }
            if (!CheckError(reg_session, error_code))
            {
                string error = DualAlign.i2kRetina.da_i2k_get_error_message(reg_session);
                Logger.LogError("Montage creator: Error while creating montage " + error);
                return "Failed to create Montage";
            }
            // Updates the same static field that CreateMontage writes, so GetImage reports
            // whichever entry point succeeded most recently.
            outputImage = output_description;

            //SessionBlank : since it's the second try for the montage creation in case of "not all images were aligned error", the values previously found in "edgeList" for this align process (reg_session) remain in memory
            //but a clean is require before new montage is built don't remove it
            try
            {
                // Clearing the session is required here for the same reason as in CreateMontage. A
                // failure is logged but does not change the returned status.
                error_code = DualAlign.i2kRetina.da_i2k_clear_registration(reg_session);
                if (!CheckError(reg_session, error_code))
                {
                    Logger.LogError("Error while clear registration during montage " + error_code.ToString());

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while stitching clear registration", ex);
            }
            return "success";
        }


        private static string Stringify(string[] image_names)
        {
            string result = "";
            foreach (string s in image_names)
            {
                result = (result == "" ? s : result + ", " + s);
            }
            return result;
        }

        /// <summary>
        /// Lists only the top level of folderName and keeps the files whose name matches the regex.
        /// Each kept entry is built as folderName, then "/", then the name. Any exception, such as
        /// a missing folder or denied access, is logged and produces an empty list rather than
        /// propagating.
        /// </summary>
        private static List<string> GetImageFilePaths(string folderName, Regex regex)
        {
            try
            {

                DirectoryInfo directoryInfo = new DirectoryInfo(folderName);
                FileInfo[] fileInfoArray = directoryInfo.GetFiles();
                List<string> imagePath = new List<string>();
                for (int i = 0; i < fileInfoArray.Length; i++)
                {
                    string name = fileInfoArray[i].Name;
                    // The pattern is tested against the bare file name, not the full path.
                    if (regex.Match(name).Success)
                    {

                        imagePath.Add(string.Format("{0}/{1}", folderName, name));
                    }
                }
                return imagePath;
            }
            catch (Exception ex)
            {
                Logger.LogError("Montage creator, error in GetImageFilePaths", ex);
                return new List<string>();
            }

        }

        /// <summary>
        /// Converts the paths into the pointer layout the native input struct expects. Each string
        /// is copied into COM task memory as UTF-16. The array holding those pointers is pinned, so
        /// the garbage collector cannot move it while native code reads it, and the address of its
        /// first element is returned. An empty list produces a pinned zero-length array.
        /// </summary>
        private static IntPtr GetImageFilePathsIntPtr(List<string> imageFilePaths)
        {
            IntPtr[] unmanagedFilePaths = new IntPtr[imageFilePaths.Count];
            for (int i = 0; i < imageFilePaths.Count; i++)
            {
                unmanagedFilePaths[i] = Marshal.StringToCoTaskMemUni(imageFilePaths[i]);
            }

            GCHandle MangedFilePaths = default(GCHandle);
            // Pinning is what keeps the returned address valid after this method returns, since
            // the GCHandle itself is not handed back.
            MangedFilePaths = GCHandle.Alloc(unmanagedFilePaths, GCHandleType.Pinned);
            return MangedFilePaths.AddrOfPinnedObject();
        }

        /// <summary>
        /// Decides whether a library result lets the sequence continue. The codes none and
        /// not_all_images_aligned return true without a lookup. Any other code fetches the
        /// session's error message, logs it, and returns false, but only when that message is
        /// non-null. An unknown code with a null message therefore returns true.
        /// </summary>
        private static bool CheckError(int reg_id, DualAlign.i2kRetinaErrorCode error_code)
        {
            if (error_code != DualAlign.i2kRetinaErrorCode.none && error_code != DualAlign.i2kRetinaErrorCode.not_all_images_aligned)
            {
                string error_message = DualAlign.i2kRetina.da_i2k_get_error_message(reg_id);
                if (error_message != null)
                {
                    Logger.LogError("Returned with error code:" + error_code.ToString() + ", error_message: " + error_message);
                    return false;
                }
            }
            return true;
        }

    }
}

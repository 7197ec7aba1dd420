/*
 * Turns a successful LLI analysis response into an ImageDetails summary of frame groups, and can
 * re-grade a single group afterwards. GetVideoAnalysis pairs each grade with the frame set whose
 * path contains the grade frame's parent folder. For each pair it builds a Group with localized
 * findings and the images in that folder, sorted by creation time, then derives video-level timing
 * figures. GetFrameAnalysis sends a group's SelectedFrame to the analysis service and overwrites
 * that group's grading fields. GetFindings maps grades 1 to 5 to localized text.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
namespace Dorvetec.Trinethra.UI.ImageTools
{
    public static class LliUtil
    {

        public static ImageDetails GetVideoAnalysis(LliResponse resp)
        {
            ImageDetails imgDetails = new ImageDetails();

            // Any response that is null or whose status is not "success" (compared
            // case-insensitively) yields an empty ImageDetails.
            if (resp != null && resp.status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
            {
                double sum = 0;
                List<Group> Grps = new List<Group>();
                foreach (Grades grd in resp.grades)
                {
                    // The first frame set whose path contains the parent folder of the grade's
                    // frame is used; grades with no such set are skipped here but still counted in
                    // the averages below.
                    DirectoryInfo folder = Directory.GetParent(grd.frame);
                    Web.Frames bestF = resp.frames.FirstOrDefault(f => f.path.Contains(folder.FullName));
                    if (bestF != null)
                    {
                        Group grp = new Group();
                        grp.Classification = grd.grade;
                        grp.Findings = GetFindings(grd.grade);
                        grp.ImageUsed = Convert2Seconds(grd.timestamp);
                        // Each set's span is added in seconds, e.g. start_ms 2000 and end_ms 5000
                        // add 3.0.
                        sum = sum + (bestF.end_ms - bestF.start_ms) / 1000d;
                        grp.Duration = Convert2Seconds(bestF.end_ms - bestF.start_ms);
                        grp.Frames = GetLliImages(bestF.path);
                        // we need to get selected frames details
                        grp.SelectedFrame = grp.Frames?.Find(x => x.Path.Contains(grd.frame));
                        // Index is the set's position in resp.frames, so the first set becomes
                        // "Group 0".
                        grp.Index = resp.frames.IndexOf(bestF);
                        grp.GroupName = $"Group {grp.Index}";
                        Grps.Add(grp);
                    }

                }
                var firstFrame = resp.frames[0];
                // Duration comes only from the first frame set's span. For example, 10 grades over
                // a span of 20000 ms give 20 s and a BlinkFrequency of 0.5.
                imgDetails.VideoDuration = (firstFrame.end_ms - firstFrame.start_ms) / 1000d;
                imgDetails.BlinkFrequency = resp.grades.Count() / imgDetails.VideoDuration;
                // The divisor counts all grades, matched or not, e.g. a sum of 6.0 over 3 grades
                // gives 2.0.
                imgDetails.InterBlinkDurataion = sum / resp.grades.Count();
                imgDetails.Groups = Grps;
            }
            return imgDetails;
        }
        private static string Convert2Seconds(double val)
        {
            // The input is in milliseconds, so 1234 gives "1.23s", using the current culture's
            // decimal separator.
            return (val / 1000).ToString("F2", CultureInfo.CurrentCulture) + "s";
        }

        private static List<LliImages> GetLliImages(string path)
        {
            // A missing folder gives null rather than an empty list.
            if (!Directory.Exists(path))
            {
                return null;
            }
            List<LliImages> LliImgs = new List<LliImages>();
            List<string> lliSortedFrmFromLoctn = GetSortedFramesFromLocation(path);
            foreach (string fileName in lliSortedFrmFromLoctn)
            {
                LliImages img = new LliImages();
                img.Image = ImageUtil.GetBitmapImage(fileName);
                img.Path = fileName;
                LliImgs.Add(img);
            }
            return LliImgs;
        }

        /// <summary>
        /// Returns the paths of the entries in the folder ordered by creation time.
        /// </summary>
        private static List<string> GetSortedFramesFromLocation(string folderName)
        {
            try
            {
                List<string> allFrames = new List<string>();
                DirectoryInfo di = new DirectoryInfo(folderName);
                // Subfolders are listed along with files, and OrderBy is stable, so entries with
                // equal creation times keep their enumeration order.
                FileSystemInfo[] files = di.GetFileSystemInfos();
                var orderedFiles = files.OrderBy(f => f.CreationTime);
                foreach (FileSystemInfo file in orderedFiles)
                {
                    allFrames.Add(file.FullName);
                }
                return allFrames;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported to the caller as null.
                Logger.LogError($"Error while reading extracted frames from directory", ex);
                return null;
            }
        }
        public static Group GetFrameAnalysis(Group grp)
        {
            try
            {
                // Only the selected frame's path is sent; if SelectedFrame is null, the exception
                // is logged below and grp is returned unchanged.
                var dummyResp = DorvetecSmartInteractions.CallLliAnalysis(new LliRequset() { file = grp.SelectedFrame.Path });
                if (dummyResp.Result != null && dummyResp.Result.status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (Grades grd in dummyResp.Result.grades)
                    {
                        // When several grades come back, each one overwrites the last, so the
                        // final grade wins.
                        grp.Classification = grd.grade;
                        grp.Findings = GetFindings(grd.grade);
                        grp.ImageUsed = Convert2Seconds(grd.timestamp);
                    }
                }
                else
                {
                    // A null or unsuccessful result shows an alert and leaves the group's fields
                    // as they were.
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("UNABLE_LLI"), "");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LLI Error while fetching AI result on selected frame ", ex);
            }
            // The same Group instance that was passed in is updated and returned.
            return grp;
        }


        public static String GetFindings(int grade)
        {
            switch (grade)
            {
                case 1:
                    return Localizer.GetText("IFU_LLI_description_g1");
                case 2:
                    return Localizer.GetText("IFU_LLI_description_g2");
                case 3:
                    return Localizer.GetText("IFU_LLI_description_g3");
                case 4:
                    return Localizer.GetText("IFU_LLI_description_g4");
                case 5:
                    return Localizer.GetText("IFU_LLI_description_g5");

            }
            // Grades outside 1 to 5 give an empty string.
            return string.Empty;
        }
    }
}

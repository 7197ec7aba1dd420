/*
 * Returns the still images of one visit, narrowed by an ImageFilter choice. Each call reads the
 * Dhp settings fresh into two static fields, then runs the one LINQ query that matches the filter.
 * Every query drops videos (by capture mode or by the IsVideo flag) and deleted records, and sorts
 * with the highest ImageId first. The repositories are resolved once, when the class is first
 * used, and shared by all calls. Any exception is logged and gives a null result, so callers must
 * handle null as well as an empty list.
 */
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dorvetec.Trinethra.UI.ImageTools
{
    public static class UIImageToolsUtil
    {
        /// <summary>
        /// Static initializers run once; if a resolve throws here, the type initializer fails and
        /// every later use of the class throws TypeInitializationException.
        /// </summary>
        private static IReviewRepository reviewRepo = Resolver.Resolve<IReviewRepository>();
        private static ISettingsRepository settingRepo = Resolver.Resolve<ISettingsRepository>();

        /// <summary>
        /// Overwritten at the start of each FilterItem call and holds only the settings from the
        /// latest read.
        /// </summary>
        private static DhpConfigurationModel dhpConfigData;

        private static bool isDhpEnabled;

        /// <summary>
        /// Each call builds a new ObservableCollection from the query results, typed as IList, so
        /// adding or removing items does not change what the repository returns.
        /// </summary>
        public static IList<ImageDetails> FilterItem(ImageFilter filter, int visitID)
        {
            try
            {
                // If GetDhpSettings returns null, the next line throws NullReferenceException,
                // which the catch below turns into a null result.
                dhpConfigData = settingRepo.GetDhpSettings();
                isDhpEnabled = dhpConfigData.EnableDHP;
                switch (filter)
                {
                    case ImageFilter.All:
                    // The default label shares the All block, so any filter value not listed below
                    // returns every still image of the visit.
                    default:
                        {
                            if (isDhpEnabled)
                            {
                                // With Dhp enabled, images whose ImgResolution is the string "20"
                                // are also dropped. Example: IDs 3 (still), 5 (video), 7
                                // (ImgResolution "20"), 9 (deleted) give [3] here and [7, 3] on
                                // the next line.
                                return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo && i.ImgResolution != "20").Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                            }

                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.LeftEyeImages:
                        {
                            if (isDhpEnabled)
                            {
                                // Laterality is compared with "L" using exact, case-sensitive
                                // string equality, so "l" or a null laterality is excluded.
                                return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.Laterality == "L").Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo && i.ImgResolution != "20").Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                            }

                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.Laterality == "L").Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.RightEyeImages:
                        {
                            if (isDhpEnabled)
                            {
                                // Same as the left-eye query but matches "R" exactly.
                                return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.Laterality == "R").Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo && i.ImgResolution != "20").Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                            }

                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.Laterality == "R").Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.Fundus:
                        {
                            if (isDhpEnabled)
                            {
                                // This group accepts four operating modes: Fundus, Fundus_hdr, Dhp
                                // and Macula. FundusOnly below accepts plain Fundus alone.
                                return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Fundus || i.OperatingMode == ImageTypes.Fundus_hdr || i.OperatingMode == ImageTypes.Dhp || i.OperatingMode == ImageTypes.Macula).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo && i.ImgResolution != "20").Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                            }

                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Fundus || i.OperatingMode == ImageTypes.Fundus_hdr || i.OperatingMode == ImageTypes.Dhp || i.OperatingMode == ImageTypes.Macula).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.Refraction:
                        {
                            // This branch and the ones after it through Anterior, plus FundusOnly,
                            // skip the ImgResolution check, so the Dhp setting does not change
                            // their results. ImageTypes.Null records are grouped with refraction
                            // and keratometry here.
                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Refraction || i.OperatingMode == ImageTypes.Null || i.OperatingMode == ImageTypes.Keratometry).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.Torsion:
                        {
                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Torsion).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.OpthalmoscopicLens:
                        {
                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.OpthalmoscopicLens).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.Anterior:
                        {
                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Anterior).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.AddInReport:
                        {
                            // Only All, the eye filters, Fundus and AddInReport depend on the Dhp
                            // setting.
                            if (isDhpEnabled)
                            {
                                // Selects only images with the AddInReport flag set, with the same
                                // video, resolution and deletion rules as above.
                                return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.AddInReport).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo && i.ImgResolution != "20").Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                            }

                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.AddInReport).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }

                    case ImageFilter.FundusOnly:
                        {
                            return new ObservableCollection<ImageDetails>(reviewRepo.GetAllImageDetails(visitID).Where(i => i.OperatingMode == ImageTypes.Fundus).Where(i => i.ImageCaptureMode != CaptureModes.Video && !i.IsVideo).Where(i => !i.IsDeleted).OrderByDescending(i => i.ImageId));
                        }
                }
            }
            catch (Exception e)
            {
                // Only errors raised inside the try are caught here, including errors from the
                // repository calls and from enumerating the query results.
                Logger.LogError("Error While Filtering Images UIImageToolsUtil", e);
                // Null, not an empty collection, marks a failure, so callers can tell an error
                // apart from a visit that has no matching images.
                return null;
            }
        }
    }
}

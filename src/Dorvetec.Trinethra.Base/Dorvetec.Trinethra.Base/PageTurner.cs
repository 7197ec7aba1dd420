using System;
using System.Collections.Generic;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Base
{
    public delegate void PageChanger(Pages page, object data = null);

    /// <summary>
    /// Page navigation: the back stack, the active patient, and the page view models resolved by name.
    /// The shell sets <see cref="ChangePage"/> and <see cref="ClearActivePatient"/>.
    /// </summary>
    public static class PageTurner
    {
        public static List<Pages> PageStack = new List<Pages>();

        public static object ActivePatients { get; set; }

        public static PageChanger ChangePage;

        public static Action ClearActivePatient;

        /// <summary>
        /// View model names registered with the resolver, where they differ from the page's name
        /// or the page has other names (an enum value with several names has no one name of its own).
        /// </summary>
        public static readonly Dictionary<Pages, string> PageViewModels = new Dictionary<Pages, string>
        {
            { Pages.Home, "Home" },
            { Pages.Settings, "Settings" },
            { Pages.Support, "Support" },
            { Pages.Registration, "Registration" },
            { Pages.Review, "ReviewVM" },
            { Pages.ReportPage, "ReportVM" },
            { Pages.SettingsTools, "Tools" },
            { Pages.PatientList, "PatientListing" },
            { Pages.Patient, "Details" },
            { Pages.WorklistImport, "ImportWorklist" },
            { Pages.ImportPatientDetailsPage, "ImportPatientDataVM" },
            { Pages.ExportPatientDetailsPage, "PatientDataExport" },
            { Pages.TeleModeSettings, "TeleSettingsVM" },
            { Pages.ImagingPage, "ImagerVM" },
            { Pages.ImagingSettings, "Imaging" },
            { Pages.AdvancedSettings, "Advanced" },
            { Pages.DepartmentSettings, "Service" },
            { Pages.EmailSettings, "Email" },
            { Pages.CompareImages, "CompareImagesVM" },
            { Pages.ExtractVideoFrames, "ExtractVideoFramesVM" },
            { Pages.OpacityDetection, "OpacityDetectionVM" },
            { Pages.TearMeniscus, "TearMinicusAnalyserVM" },
            { Pages.LipidInterference, "LipidLayerAnalyserVM" },
            { Pages.MieBo, "MieboScoreAnalyserVM" },
            { Pages.AGA, "GlaucomaAnalyserVM" },
            { Pages.LMA, "LesionMarkerVM" },
            { Pages.TeleModeReviewPage, "OemImageHistoryViewModel" },
            { Pages.Mosaic, "MosaicVM" },
            { Pages.NetworkStatus, "NetworkStatus" },
            { Pages.UploadImages, "UploadImages" },
            { Pages.PatInfoScreen, "Symptoms" },
            { Pages.PastHistoryScreen, "SystemicIllness" },
            { Pages.RefractionScreen, "OcularInfo" },
        };

        public static BaseViewModel GetPage(Pages page)
        {
            string name;
            if (!PageViewModels.TryGetValue(page, out name))
            {
                name = page.ToString();
            }
            var viewModel = Resolver.Resolve<BaseViewModel>(name);
            if (viewModel == null)
            {
                Logger.LogError("No view model registered for page " + name);
            }
            return viewModel;
        }
    }
}

/*
 * Serves as the shared base view model for the review screen and the image tools. Its constructor
 * resolves the review, image and settings repositories once, so subclasses can read and save
 * through the protected fields. The page hands in its patient through Data. The Image and
 * Laterality properties and the panel switches raise PropertyChanged on every set, even when the
 * value is unchanged, so bindings always refresh.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using System;

namespace Dorvetec.Trinethra.Resources.ImageToolBase
{
    /// <summary>
    /// Base of the review screen and the image tools: the patient handed to the page (Data), the repositories
    /// they read and save through, the image in work with its laterality, the tool command and the panel switches.
    /// </summary>
    public class ImageToolsBaseVM : BaseViewModel
    {
        /// <summary>
        /// Assigned only through the Data setter; it is null when Data was given something other
        /// than a PatientDetails.
        /// </summary>
        protected PatientDetails patient;
        /// <summary>
        /// The three repository fields stay null if resolution fails in the constructor, so
        /// subclasses that use them should expect that.
        /// </summary>
        protected IReviewRepository reviewRepo;
        protected IImageRepository imageRepo;
        protected ISettingsRepository settingRepo;
        protected ImageDetails image;
        protected string laterality;

        private bool showReportFormat;
        private bool nhdShowReportTemplate;
        private bool showOrHidePan;
        private bool showandHideVisible;
        private bool montageTemplateVisibility;
        private bool nhdMontageTemplateVisibility;
        private bool cdrAutoDetectionVisibility;

        public ImageToolsBaseVM()
        {
            try
            {
                // Resolved in this order; if one throws, the ones after it are not attempted and
                // remain null.
                reviewRepo = Resolver.Resolve<IReviewRepository>();
                imageRepo = Resolver.Resolve<IImageRepository>();
                settingRepo = Resolver.Resolve<ISettingsRepository>();
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the view model is still created.
                Logger.LogError("Error while resolving the repositories of the image tools", ex);
            }
        }

        /// <summary>
        /// The patient (with the visit and image in work) the page was opened for.
        /// </summary>
        public override object Data
        {
            get { return patient; }
            set
            {
                // The cast with "as" yields null instead of throwing for a non-PatientDetails
                // value, while base.Data below still receives the raw value.
                patient = value as PatientDetails;
                base.Data = value;
            }
        }

        public ImageDetails Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        public string Laterality
        {
            get { return laterality; }
            set
            {
                laterality = value;
                OnPropertyChanged("Laterality");
            }
        }

        /// <summary>
        /// Nothing in this class assigns the command, so it stays null until a subclass or caller
        /// sets it.
        /// </summary>
        public RelayCommand<string> ToolSelectionCommand { get; set; }

        public bool ShowReportFormat
        {
            get { return showReportFormat; }
            set
            {
                showReportFormat = value;
                OnPropertyChanged("ShowReportFormat");
            }
        }

        public bool NhdShowReportTemplate
        {
            get { return nhdShowReportTemplate; }
            set
            {
                nhdShowReportTemplate = value;
                OnPropertyChanged("NhdShowReportTemplate");
            }
        }

        public bool ShowOrHidePan
        {
            get { return showOrHidePan; }
            set
            {
                showOrHidePan = value;
                OnPropertyChanged("ShowOrHidePan");
            }
        }

        public bool ShowandHideVisible
        {
            get { return showandHideVisible; }
            set
            {
                showandHideVisible = value;
                OnPropertyChanged("ShowandHideVisible");
            }
        }

        public bool MontageTemplateVisibility
        {
            get { return montageTemplateVisibility; }
            set
            {
                montageTemplateVisibility = value;
                OnPropertyChanged("MontageTemplateVisibility");
            }
        }

        public bool NhdMontageTemplateVisibility
        {
            get { return nhdMontageTemplateVisibility; }
            set
            {
                nhdMontageTemplateVisibility = value;
                OnPropertyChanged("NhdMontageTemplateVisibility");
            }
        }

        public bool CDRAutoDetectionVisibility
        {
            get { return cdrAutoDetectionVisibility; }
            set
            {
                cdrAutoDetectionVisibility = value;
                OnPropertyChanged("CDRAutoDetectionVisibility");
            }
        }
    }
}

/*
 * Shows the upload spooler queues for DHP and DICOM on a status screen, with commands to reload
 * each list. The constructor resolves the status and settings repositories, wires the commands,
 * and then runs the DHP setup before the DICOM setup. DHP data is loaded only for the "NHD"
 * product code with DHP enabled in settings, and that case also selects DHP as LoadStatusType.
 * DICOM data is loaded only when the licenser reports the "DC" feature active. The reload commands
 * re-query the repository and replace the bound list.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Util;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class NetworkStatus : BaseViewModel
    {
        protected IStatusRepository statusRepo;
        protected ISettingsRepository settingRepo;
        private DhpConfigurationModel dhpConfigData;

        #region Private properties
        private StatusUploadType loadStatusType;
        private bool dhpAvailable;
        private IList<SpoolerModel> dhpSpoolerData;

        private bool dicomAvailable;
        private IList<SpoolerModel> dicomSpoolerData;

        private SpoolerModel selectedDicomItem;
        #endregion Private properties

        #region Public properties
        public StatusUploadType LoadStatusType
        {
            get => loadStatusType;
            set
            {
                loadStatusType = value;
                OnPropertyChanged("LoadStatusType");
            }
        }

        public bool DhpAvailable
        {
            get => dhpAvailable;
            set
            {
                dhpAvailable = value;
                OnPropertyChanged("DhpAvailable");
            }
        }

        public IList<SpoolerModel> DhpSpoolerData
        {
            get => dhpSpoolerData;
            set
            {
                dhpSpoolerData = value;
                OnPropertyChanged("DhpSpoolerData");
            }
        }

        public bool DicomAvailable
        {
            get => dicomAvailable;
            set
            {
                dicomAvailable = value;
                OnPropertyChanged("DicomAvailable");
            }
        }

        public IList<SpoolerModel> DicomSpoolerData
        {
            get => dicomSpoolerData;
            set
            {
                dicomSpoolerData = value;
                OnPropertyChanged("DicomSpoolerData");
            }
        }

        public SpoolerModel SelectedDicomItem
        {
            get
            {
                return selectedDicomItem;
            }
            set
            {
                selectedDicomItem = value;
                OnPropertyChanged("SelectedDicomItem");
            }
        }

        public RelayCommand<SpoolerModel> DhpReuploadCommand { get; private set; }
        public RelayCommand<SpoolerModel> DicomReuploadCommand { get; private set; }
        public RelayCommand DhpReloadCommand { get; private set; }
        public RelayCommand DicomReloadCommand { get; private set; }

        #endregion Public properties

        #region Constructor
        public NetworkStatus()
        {
            statusRepo = Resolver.Resolve<IStatusRepository>();
            settingRepo = Resolver.Resolve<ISettingsRepository>();
            DhpReuploadCommand = new RelayCommand<SpoolerModel>(DhpReupload);
            DicomReuploadCommand = new RelayCommand<SpoolerModel>(DicomReupload);
            DhpReloadCommand = new RelayCommand(DhpReload);
            DicomReloadCommand = new RelayCommand(DicomReload);
            initDhpStatusType();
            initDicomStatusType();
        }
        #endregion Constructor

        #region DHP Methods

        private void initDhpStatusType()
        {
            dhpConfigData = settingRepo.GetDhpSettings();

            if (ApplicationData.ProductCode == "NHD" && dhpConfigData.EnableDHP)
            {
                DhpAvailable = true;
                LoadDhpSpoolerData();
                LoadStatusType = StatusUploadType.DHP;
            }
            else
            {
                // Dicom becomes the selected type whenever DHP is unavailable, even when the DICOM
                // feature is not licensed.
                LoadStatusType = StatusUploadType.Dicom;
            }
        }

        private void LoadDhpSpoolerData()
        {
            // Copies the repository result into a new list, so the bound collection is replaced
            // rather than changed in place; the setter and the next line both raise the
            // DhpSpoolerData notice.
            DhpSpoolerData = new List<SpoolerModel>(statusRepo.GetDhpSpoolerDetails());
            OnPropertyChanged("DhpSpoolerData");
        }

        private void DhpReupload(SpoolerModel obj)
        {
        }

        /// <summary>
        /// Re-queries the repository even when DhpAvailable is false.
        /// </summary>
        private void DhpReload()
        {
            LoadDhpSpoolerData();
        }

        #endregion DHP Methods

        #region DICOM Methods

        private void initDicomStatusType()
        {
            // Availability comes from the license check alone, unlike DHP, which also depends on
            // the product code and settings.
            DicomAvailable = Licenser.IsFeatureActive("DC");
            if (DicomAvailable)
            {
                LoadDicomSpoolerData();
            }
        }

        private void LoadDicomSpoolerData()
        {
            DicomSpoolerData = new List<SpoolerModel>(statusRepo.GetDicomSpoolerDetails());
            OnPropertyChanged("DicomSpoolerData");
        }

        private void DicomReupload(SpoolerModel obj)
        {
        }

        /// <summary>
        /// Re-queries the repository even when DicomAvailable is false.
        /// </summary>
        private void DicomReload()
        {
            LoadDicomSpoolerData();
        }

        #endregion DICOM Methods
    }
}

/*
 * Lets the user pull refraction readings from the Aberro analysis service into the patient's
 * ocular history. The "syncWithAberro" tool key starts GetAberroData. It switches the sync button
 * to its syncing caption and spinner, then calls the service on a worker thread. The worker copies
 * right-eye and left-eye values into the inherited PatientHistory and reports the outcome as a
 * desktop alert. A continuation on the UI thread always restores the idle button state and reports
 * any exception the worker threw.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Dorvetec.Trinethra.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Dorvetec.Trinethra.VM.ViewModels.EMR
{
    public class OcularInfo:DetailsBaseVM
    {
        /// <summary>
        /// Bound button caption, switched between the ABERRO_SYNC and ABERRO_SYNCING localized
        /// texts while a sync runs.
        /// </summary>
        private string aberroSyncBtnText;
        public string AberroSyncBtnText
        {
            get
            {
                return aberroSyncBtnText;
            }
            set
            {
                aberroSyncBtnText = value;
                OnPropertyChanged("AberroSyncBtnText");
            }
        }
        /// <summary>
        /// True from the start of GetAberroData until its continuation resets it on the UI thread.
        /// </summary>
        private bool spinAberroBtn;
        public bool SpinAberroBtn
        {
            get
            {
                return spinAberroBtn;
            }
            set
            {
                spinAberroBtn = value;
                OnPropertyChanged("SpinAberroBtn");
            }
        }

        public RelayCommand<string> ToolSelectionCommand { get; private set; }
        /// <summary>
        /// Starts with the idle caption and no spinner, the same state the continuation restores
        /// after every sync.
        /// </summary>
        public OcularInfo()
        {
            ToolSelectionCommand = new RelayCommand<string>(SelectTool);
            AberroSyncBtnText = Localizer.GetText("ABERRO_SYNC");
            SpinAberroBtn = false;

        }
        /// <summary>
        /// Only the "syncWithAberro" key does anything; any other key passed by the view is
        /// ignored.
        /// </summary>
        private void SelectTool(string tool)
        {
            if(tool== "syncWithAberro")
            {
                GetAberroData();
            }
        }
        private void GetAberroData()
        {
            try
            {
                AberroSyncBtnText = Localizer.GetText("ABERRO_SYNCING");
                SpinAberroBtn = true;
                // The request runs on the thread pool, so reading Result blocks that worker and
                // not the UI thread while the service replies.
                var t = Task.Run(() =>
                {

                    var response = DorvetecSmartInteractions.CallAberroAnalysis(new AberroRequest());
                    var res = response.Result;
                    if (res != null)
                    {
                        // Status is compared lowercased, so "SUCCESS" also matches. A success
                        // status without RefractionInfo, or any status other than success or
                        // failure, writes nothing and shows no alert.
                        if (res.status.ToLower() == "success" && res.RefractionInfo != null)
                        {
                            // An empty field becomes 0; otherwise it is parsed, e.g. RCYL "-0.75"
                            // gives -0.75 and RAX "90" gives 90. A value that does not parse
                            // throws, which faults the task and reaches the IsFaulted branch of
                            // the continuation.
                            PatientHistory.OcularHistory.RefractionReadings.OD.A = res.RefractionInfo.RAX != String.Empty ? Convert.ToInt32(res.RefractionInfo.RAX) : 0;
                            PatientHistory.OcularHistory.RefractionReadings.OD.C = res.RefractionInfo.RCYL != String.Empty ? Convert.ToDouble(float.Parse(res.RefractionInfo.RCYL)) : 0d;
                            PatientHistory.OcularHistory.RefractionReadings.OD.S = res.RefractionInfo.RSPH != String.Empty ? Convert.ToDouble(float.Parse(res.RefractionInfo.RSPH)) : 0d;
                            // Both eyes take their pupil diameter from the same PD field.
                            PatientHistory.OcularHistory.RefractionReadings.OD.PupilDiameter = res.RefractionInfo.PD != String.Empty ? float.Parse(res.RefractionInfo.PD) : 0;

                            PatientHistory.OcularHistory.RefractionReadings.OS.A = res.RefractionInfo.LAX != String.Empty ? Convert.ToInt32(res.RefractionInfo.LAX) : 0;
                            PatientHistory.OcularHistory.RefractionReadings.OS.C = res.RefractionInfo.LCYL != String.Empty ? Convert.ToDouble(float.Parse(res.RefractionInfo.LCYL)) : 0d;
                            PatientHistory.OcularHistory.RefractionReadings.OS.S = res.RefractionInfo.LSPH != String.Empty ? Convert.ToDouble(float.Parse(res.RefractionInfo.LSPH)) : 0d;
                            PatientHistory.OcularHistory.RefractionReadings.OS.PupilDiameter = res.RefractionInfo.PD != String.Empty ? float.Parse(res.RefractionInfo.PD) : 0;
                            // Raised once, after all eight values are written, so bindings on
                            // PatientHistory re-read them.
                            OnPropertyChanged("PatientHistory");
                            // Alerts go through the dispatcher because this code runs on a worker
                            // thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("GET_ABERRO_DATA_SUCCESS"),"");
                            });


                        }
                        else if (res.status.ToLower() == "failure")
                        {
                            Logger.LogInfo("Failed to get data from Aberro aberro status: " + res.status + " aberro message: " + res.message);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), res.message, "");
                            });

                        }
                    }
                    else
                    {
                        if (res != null && res.status != null && res.message != null)
                        {
                            Logger.LogInfo("Failed to get data from Aberro aberro status: " + res.status + " aberro message: " + res.message);
                        }
                        else
                        {
                            Logger.LogInfo("Failed to get data from Aberro data");
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("GET_ABERRO_DATA_FAILED"),"");
                        });
                    }
                }).ContinueWith((t1) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SpinAberroBtn = false;
                        AberroSyncBtnText = Localizer.GetText("ABERRO_SYNC");
                        if (t1.IsFaulted)
                        {
                            Logger.LogError("Error while getting Aberro data ", t1.Exception.GetBaseException());
                            DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("GET_ABERRO_DATA_FAILED"), "");
                        }
                    });

                }); ;

            }
            catch (Exception ex)
            {
                SpinAberroBtn = false;
                AberroSyncBtnText = Localizer.GetText("ABERRO_SYNC");
                Logger.LogError("Error while getting Aberro data ", ex);
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("GET_ABERRO_DATA_FAILED"),"");
            }
        }
    }
}

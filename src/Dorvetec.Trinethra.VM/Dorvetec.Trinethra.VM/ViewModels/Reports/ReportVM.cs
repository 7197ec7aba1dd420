/*
 * Builds a patient visit report as a WPF FixedDocument from XAML page templates, then saves it as
 * a PDF with page images, prints it, and emails it with an optional zip of the marked images.
 * Setting Data starts the chain. InitReport sets the template and the preset table, then
 * GetProcessedReport loads content and colour settings on a worker thread. A continuation on the
 * captured UI scheduler then builds the pages, saves the PDF and re-enables the tools. The preset
 * dialog shares the red, green, blue and brightness fields and the four-entry defaultPresets list
 * with image processing, so saving a preset rebuilds the report with the new values. The isPrinted
 * flag records whether the current document has been written to PDF, and the static marked-image
 * paths carry the temporary zip from AttachZipFile to the cleanup in EmailSend.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Com;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Util;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using MailKit.Net.Smtp;
using MimeKit;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using PdfSharp.Xps;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using MailKit.Security;
using MailboxAddress = MimeKit.MailboxAddress;
using Media = System.Windows.Media;
using System.Globalization;
using Path = System.IO.Path;

namespace Dorvetec.Trinethra.VM.ViewModels.Reports
{
    /// <summary>
    /// Holds one patient report at a time: the patient set through Data, the ReportData built from
    /// the repository, the generated FixedDocument and the paths of the PDF written for it.
    /// </summary>
    public class ReportVM : BaseViewModel
    {
        #region privateMembers
        private const string GlaucomaTwoImageA4Report = "GlaucomaTwoImageA4Report";
        /// <summary>
        /// Template key for the dry-eye report, compared with the patient's selected template;
        /// GetImagesForTemplate keeps video entries for it, and UpdateReport adds image and
        /// findings pages after its first page.
        /// </summary>
        private const string DryEyeA4Report = "DryEyeA4Report";
        private const string NhdTextPortraitReport = "NhdTextPortraitReport";
        private const string NhdTwoImagePortraitReport = "NhdTwoImagePortraitReport";
        private const string NhdTwoImageAdditionalPortraitReport = "NhdTwoImageAdditionalPortraitReport";
        private const string NhdTextLandscapeReport = "NhdTextLandscapeReport";
        private const string NhdMotageReport = "NhdMotageReport";
        /// <summary>
        /// Repository for report content, marked images, print and email settings and registered
        /// sender accounts, and for recording saved reports against the visit.
        /// </summary>
        private readonly IReportRepository reportRepo;
        /// <summary>
        /// Template key copied from the patient in InitReport; GetReportInfo, UpdateReport,
        /// CreatePages and GetProcessedReport branch on it.
        /// </summary>
        private string template;
        /// <summary>
        /// UI-thread scheduler captured in the constructor; the build continuation and the preset
        /// preview task run on it because the FixedDocument, XAML pages and bitmaps they touch
        /// belong to that thread.
        /// </summary>
        private TaskScheduler scheduler;
        /// <summary>
        /// Folder of XAML page templates under the application base directory, ending in a
        /// backslash so template file names can be appended directly.
        /// </summary>
        private string templateLocation;
        /// <summary>
        /// Image processor that applies colour values to every image in ProcessImages and renders
        /// preset previews; its BufferSize gives the byte count copied into the preview bitmaps.
        /// </summary>
        private ImageProcessor ip;
        /// <summary>
        /// Four preset entries built by CreatePresets: indices 0 to 2 are fixed samples shown as
        /// PresetOne to PresetThree, index 3 holds the saved custom values; each entry's Preset
        /// byte array caches its rendered preview.
        /// </summary>
        private IList<PrintSettingsData> defaultPresets;
        /// <summary>
        /// Email settings read from the repository in GetEmailnPrintSettings.
        /// </summary>
        private EmailSettings emailSetting;
        /// <summary>
        /// Persisted colour settings; null until the repository returns some, in which case the
        /// save action creates a new instance before storing it.
        /// </summary>
        private PrintSettings printPreset;
        private readonly int DefaultPreset_Brightness;
        /// <summary>
        /// Visit report folder, LatestVisitPath plus "Report", set in GetReportContent; PDFs, page
        /// images and the temporary marked-image folder and zip are written under it.
        /// </summary>
        private string reportPath;
        /// <summary>
        /// Bare file name while CreatePdf converts in the working directory, then the full path
        /// inside reportPath once CreatePdf succeeds; EmailSend attaches it when the PDF is already
        /// written or creation fails.
        /// </summary>
        private string pdfFileName;
        /// <summary>
        /// True once CreatePdf has written the current document; the apply and reset preset actions
        /// clear it so the next print, save or email writes a new PDF.
        /// </summary>
        private bool isPrinted;
        /// <summary>
        /// Name of the intermediate XPS file; it is a relative path, so the file lands in the
        /// process working directory.
        /// </summary>
        private string xps;
        /// <summary>
        /// XAML template for the pages after the first, chosen in GetReportInfo and loaded once per
        /// page in CreatePages.
        /// </summary>
        private string additionalSheet;
        /// <summary>
        /// One or two, set by GetReportInfo; it decides both the number of additional pages and
        /// which grid children CreatePages fills.
        /// </summary>
        private int imagesPerPage;
        /// <summary>
        /// Image chosen by GetPresets as the source for all preset previews, including those
        /// rendered by the apply and reset actions.
        /// </summary>
        private ImageDetails presetImage;
        /// <summary>
        /// Findings as loaded from the repository, kept so GetReportInfo can restore them before
        /// appending annotations; without this, a rebuild would append the annotation text a second
        /// time.
        /// </summary>
        private string OdFinding;
        private string OsFinding;
        UserCredential credential;
        /// <summary>
        /// Set to landscape by the landscape and montage templates and passed to the print ticket;
        /// the other templates leave it unset.
        /// </summary>
        private PageOrientation? printOrientation;
        #endregion
        /// <summary>
        /// Static, so shared by all instances: path of the temporary marked-image zip from
        /// AttachZipFile, empty when none is pending; EmailSend empties it after deleting the file.
        /// </summary>
        private static string MarkedImageZipFolder = string.Empty;
        /// <summary>
        /// Static path of the folder the marked images are copied into before zipping; it is
        /// deleted together with the zip and emptied in the same steps.
        /// </summary>
        private static string MarkedImageFolder = string.Empty;
        #region Commands
        public RelayCommand HelpCommand { get; set; }
        #region PrintCommands
        private RelayCommand print;
        /// <summary>
        /// Created on first access and reused afterwards, like the other command properties in this
        /// class.
        /// </summary>
        public RelayCommand Print => print ?? (print = new RelayCommand(() =>
        {
            PrintPdf();
        }));
        #endregion
        #endregion


        #region Exposers
        /// <summary>
        /// Gets or sets the patient.
        /// </summary>
        /// <value>The patient.</value>
        protected PatientDetails patient;
        /// <summary>
        /// Setting Data starts a full rebuild: the value must be a PatientDetails, since any other
        /// type makes the cast throw, and InitReport runs before the change is raised, starting the
        /// asynchronous load.
        /// </summary>
        public override object Data
        {
            get
            {
                return patient;
            }
            set
            {
                patient = (PatientDetails)value;
                InitReport();
                OnPropertyChanged(nameof(Data));
            }
        }
        /// <summary>
        /// Maps the display names offered in SmtpServerList to SMTP host names; Emailregister
        /// stores the host, not the display name.
        /// </summary>
        private Dictionary<string, string> SmtpServerDetails;
        /// <summary>
        /// Gets or sets the content of the report.
        /// </summary>
        /// <value>The content of the report.</value>
        private ReportData reportContent;
        /// <summary>
        /// Binding source for the pages: UpdateReport sets it as the FixedDocument DataContext.
        /// GetReportContent replaces the backing field directly, so that replacement raises no
        /// change.
        /// </summary>
        public ReportData ReportContent
        {
            get
            {
                return reportContent;
            }
            set
            {
                reportContent = value;
                OnPropertyChanged(nameof(ReportContent));
            }
        }
        private int progress;
        /// <summary>
        /// Set to 0 at the start of a save or rebuild and to 100 when done; this class sets no
        /// values in between.
        /// </summary>
        public int CurrentProgress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                OnPropertyChanged(nameof(CurrentProgress));
            }
        }
        private string status;
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        private bool areToolsAvailable;
        /// <summary>
        /// False while GetProcessedReport builds the report and true once its continuation has
        /// saved it.
        /// </summary>
        public bool AreToolsAvailable
        {
            get
            {
                return areToolsAvailable;
            }
            set
            {
                areToolsAvailable = value;
                OnPropertyChanged(nameof(AreToolsAvailable));
            }
        }
        private bool isprintpresetenable;
        /// <summary>
        /// Set by GetReportContent: false when no marked image is of a type other than LLI, which
        /// includes an empty list, or when the template is TEXT_NHD.
        /// </summary>
        public bool IsPrintPresetEnable
        {
            get
            {
                return isprintpresetenable;
            }
            set
            {
                isprintpresetenable = value;
                OnPropertyChanged(nameof(IsPrintPresetEnable));
            }
        }
        private FixedDocument report;
        /// <summary>
        /// Document shown and printed; UpdateReport writes the backing field directly, and the
        /// build continuation raises the change after the PDF has been saved.
        /// </summary>
        public FixedDocument Report
        {
            get
            {
                return report;
            }
            set
            {
                report = value;
                OnPropertyChanged(nameof(Report));
            }
        }

        private WriteableBitmap presetOne;
        /// <summary>
        /// Preview for the first sample preset; GetPresets fills the bitmap in place and raises the
        /// change itself because that does not go through the setter. The second and third work the
        /// same way.
        /// </summary>
        public WriteableBitmap PresetOne
        {
            get
            {
                return presetOne;
            }
            set
            {
                presetOne = value;
                OnPropertyChanged(nameof(PresetOne));
            }
        }

        private WriteableBitmap presetTwo;
        public WriteableBitmap PresetTwo
        {
            get
            {
                return presetTwo;
            }
            set
            {
                presetTwo = value;
                OnPropertyChanged(nameof(PresetTwo));
            }
        }
        private WriteableBitmap presetThree;
        public WriteableBitmap PresetThree
        {
            get
            {
                return presetThree;
            }
            set
            {
                presetThree = value;
                OnPropertyChanged(nameof(PresetThree));
            }
        }

        private WriteableBitmap customPreset;
        /// <summary>
        /// Preview of the custom values, backed by customPreset; GetPresets renders it again on
        /// every call, and the apply and reset preset actions render it from the sliders.
        /// </summary>
        public WriteableBitmap PresetImage
        {
            get
            {
                return customPreset;
            }
            set
            {
                customPreset = value;
                OnPropertyChanged(nameof(PresetImage));
            }
        }
        private bool isPresetOpen;
        /// <summary>
        /// TogglePreset flips the backing field directly, so the view is not notified of those
        /// changes; GetPresets sets the property when there is nothing to preview.
        /// </summary>
        public bool IsPresetOpen
        {
            get
            {
                return isPresetOpen;
            }
            set
            {
                isPresetOpen = value;
                OnPropertyChanged(nameof(IsPresetOpen));
            }
        }
        private bool isRgbEnabled;
        public bool IsRgbEnabled
        {
            get
            {
                return isRgbEnabled;
            }
            set
            {
                isRgbEnabled = value;
                OnPropertyChanged(nameof(IsRgbEnabled));
            }
        }
        private int red;
        /// <summary>
        /// Slider value for the red channel; the three channels and Brightness are passed together
        /// to the image processor and copied into defaultPresets[3] on save.
        /// </summary>
        public int Red
        {
            get
            {
                return red;
            }
            set
            {
                red = value;
                OnPropertyChanged(nameof(Red));
            }
        }
        private int green;
        public int Green
        {
            get
            {
                return green;
            }
            set
            {
                green = value;
                OnPropertyChanged(nameof(Green));
            }
        }
        private int blue;
        public int Blue
        {
            get
            {
                return blue;
            }
            set
            {
                blue = value;
                OnPropertyChanged(nameof(Blue));
            }
        }
        private int brightness;
        public int Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                brightness = value;
                OnPropertyChanged(nameof(Brightness));
            }
        }
        private string presetThreeValues;
        /// <summary>
        /// Label summarising the third sample preset, built once in CreatePresets from the preset
        /// table.
        /// </summary>
        public string PresetThreeVlues
        {
            get
            {
                return presetThreeValues;
            }
            set
            {
                presetThreeValues = value;
                OnPropertyChanged(nameof(PresetThreeVlues));
            }
        }
        private string presetTwoValues;
        public string PresetTwoVlues
        {
            get
            {
                return presetTwoValues;
            }
            set
            {
                presetTwoValues = value;
                OnPropertyChanged(nameof(PresetTwoVlues));
            }
        }
        private string presetOneValues;
        /// <summary>
        /// For the first NHD sample built in CreatePresets this reads "R: 50 ,G: 40,B:
        /// 30,Brightness: 5".
        /// </summary>
        public string PresetOneVlues
        {
            get
            {
                return presetOneValues;
            }
            set
            {
                presetOneValues = value;
                OnPropertyChanged(nameof(PresetOneVlues));
            }
        }
        private RelayCommand save;
        /// <summary>
        /// Writes the PDF only if the current document has not been written yet, asking before
        /// replacing an existing report.
        /// </summary>
        public RelayCommand Save => save ?? (save = new RelayCommand(() =>
        {
            SaveAsPdf();
        }));
        private RelayCommand email;
        /// <summary>
        /// Only opens the email panel with its defaults; the message itself goes out through
        /// SendEmail.
        /// </summary>
        public RelayCommand Email => email ?? (email = new RelayCommand(() =>
        {
            EmailPdf();
        }));
        private RelayCommand registeremailpage;
        public RelayCommand RegisterEmailPage => registeremailpage ?? (registeremailpage = new RelayCommand(() =>
        {
            EmailregisterPage();
        }));
        private RelayCommand registeremail;
        public RelayCommand RegisterEmail => registeremail ?? (registeremail = new RelayCommand(() =>
        {
            Emailregister();
        }));
        /// <summary>
        /// Stores a sender account from the registration form. All three fields must be non-empty.
        /// The selected server name is translated to its host through SmtpServerDetails, and a name
        /// that is not a key there throws, so the catch shows the failure message. After saving,
        /// the panel closes and the sender list is reloaded so the new account can be picked.
        /// </summary>
        private void Emailregister()
        {
            try
            {
                if (!string.IsNullOrEmpty(RegisteredEmail.EmailAddress) && !string.IsNullOrEmpty(RegisteredEmail.AppPassword) && !string.IsNullOrEmpty(RegisteredEmail.SmtpServer))
                {
                    RegisteredEmail emailDetails = new RegisteredEmail();
                    emailDetails.EmailAddress = RegisteredEmail.EmailAddress;
                    emailDetails.AppPassword = RegisteredEmail.AppPassword;
                    emailDetails.SmtpServer = SmtpServerDetails[RegisteredEmail.SmtpServer];
                    reportRepo.AddUpdateEmailAddress(emailDetails);
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_EMAIL_REGISTER"));
                    ShowEmailRegister = false;
                    RegisteredEmailList = reportRepo.GetRegisteredEmails();
                }
                else
                {
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_FILL_EMAIL_DETAILS"));
                }

            }
            catch (Exception mailError)
            {
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_EMAIL_REGISTER_FAIL"));
                Logger.LogError(mailError.StackTrace);
            }

        }
        private RelayCommand sendemail;
        public RelayCommand SendEmail => sendemail ?? (sendemail = new RelayCommand(() =>
        {
            EmailSend();
        }));
        /// <summary>
        /// Sends the report PDF, and optionally a zip of the marked images, over SMTP. Sender,
        /// recipients, subject and body must all be non-empty, otherwise only a notice is shown.
        /// The PDF is created first when the document has not been written yet. Credentials come
        /// from the registered account matching the sender. After a successful send the form
        /// returns to its defaults and the temporary zip and folder are removed.
        /// </summary>
        private void EmailSend()
        {
            try
            {
                string attachmentfile = string.Empty;
                var builder = new BodyBuilder();
                // The wait cursor is set before any file or network work and put back at the end
                // of the try block.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (!string.IsNullOrEmpty(EmailDetail.FromEmailAddress) && !string.IsNullOrEmpty(ToEmailAddress) && !string.IsNullOrEmpty(EmailDetail.Subject) && !string.IsNullOrEmpty(EmailBody))
                {
                    if (IsZipped)
                    {
                        // AttachZipFile copies the marked images under reportPath and zips them,
                        // recording both paths in the static fields that the cleanup below reads.
                        attachmentfile = AttachZipFile();
                        FileInfo fi = new FileInfo(attachmentfile);
                        // SizeSuffix is expected to give a number and a unit separated by a space,
                        // which the split below relies on.
                        var filesize = ImageUtil.SizeSuffix(fi.Length);
                        if (!string.IsNullOrEmpty(filesize))
                        {
                            string[] filesizevalue = filesize.Split(' ');
                            // Rejects a zip of more than 20 in any unit above KB: for "25.3 MB"
                            // the unit is MB and 25.3 is above 20, so the temporary files are
                            // deleted and sending stops. A size in bytes or KB never triggers this
                            // branch.
                            if (filesizevalue[1] != "bytes" && filesizevalue[1] != "KB" && Convert.ToDouble(filesizevalue[0]) > 20)
                            {
                                // The temporary files are removed only when both paths are
                                // recorded.
                                if (!string.IsNullOrEmpty(MarkedImageZipFolder) && !string.IsNullOrEmpty(MarkedImageFolder))
                                {
                                    File.Delete(MarkedImageZipFolder);
                                    string[] files = Directory.GetFiles(MarkedImageFolder);
                                    foreach (string file in files)
                                    {
                                        File.Delete(file);
                                    }
                                    Directory.Delete(MarkedImageFolder);
                                    MarkedImageZipFolder = string.Empty;
                                    MarkedImageFolder = string.Empty;
                                }
                                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_MARKED_IMAGES_SIZE"));
                                return;
                            }
                        }
                        builder.Attachments.Add(attachmentfile);
                    }
                    var message = new MimeMessage();
                    // Recipients may be separated by commas or semicolons; each piece becomes its
                    // own To address, so two addresses joined by a semicolon give two recipients.
                    string[] emaillist = ToEmailAddress.Split(new char[] { ',', ';' });
                    message.From.Add(MailboxAddress.Parse(EmailDetail.FromEmailAddress));
                    message.Subject = EmailDetail.Subject;
                    builder.TextBody = EmailBody;
                    string currentPdf = string.Empty;
                    // When the PDF is created here it is encrypted, because CreatePdf(true)
                    // encrypts regardless of isPasswordProtected; a PDF already written is
                    // attached as it is.
                    if (!isPrinted)
                    {
                        currentPdf = CreatePdf(true);
                        // CreatePdf returns an empty string on failure, and the previous
                        // pdfFileName is attached instead.
                        if (string.IsNullOrEmpty(currentPdf))
                        {
                            currentPdf = pdfFileName;
                        }
                    }
                    else
                    {
                        currentPdf = pdfFileName;
                    }
                    builder.Attachments.Add(currentPdf);
                    message.Body = builder.ToMessageBody();

                    // The app password stored with the registered account, not anything typed in
                    // the form, authenticates the session; the connection uses port 587 and
                    // upgrades with STARTTLS.
                    RegisteredEmail emailCredentials = reportRepo.GetEmailDetails(EmailDetail.FromEmailAddress);
                    SmtpClient smtpClient = new SmtpClient();
                    smtpClient.Connect(emailCredentials.SmtpServer, 587, SecureSocketOptions.StartTls);
                    smtpClient.Authenticate(EmailDetail.FromEmailAddress, emailCredentials.AppPassword);
                    if (emaillist != null || emaillist.Count() > 0)
                    {
                        foreach (var item in emaillist)
                        {
                            message.To.Add(MimeKit.MailboxAddress.Parse(item));
                        }
                    }
                    smtpClient.Send(message);
                    smtpClient.Disconnect(true);
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_EMAIL_SENT"));
                    // Returns the form to the patient's own address and the default body, and
                    // hides the panel, so the next email starts from the defaults.
                    ToEmailAddress = ReportContent.Email;
                    EmailBody = Localizer.GetText("EMAIL_BODY_TEXT");
                    ShowReportFormat = false;
                    // The zip and its source folder are removed after a successful send; a failure
                    // here is only logged because the email has already gone.
                    if (IsZipped)
                    {
                        try
                        {
                            File.Delete(MarkedImageZipFolder);
                            string[] files = Directory.GetFiles(MarkedImageFolder);
                            foreach (string file in files)
                            {
                                File.Delete(file);
                            }
                            Directory.Delete(MarkedImageFolder);
                            MarkedImageZipFolder = string.Empty;
                            MarkedImageFolder = string.Empty;
                        }
                        catch (Exception dirError)
                        {
                            Logger.LogError(dirError.Message + " " + dirError.StackTrace.ToString());
                        }
                    }
                }
                else
                {
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_FILL_EMAIL_DETAILS"));
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception mailError)
            {
                // Any failure in building or sending the message ends here, including connection
                // and authentication errors; the temporary zip files are removed when their paths
                // are still recorded.
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("EMAIL_NOTIFICATION"), Localizer.GetText("IFU_EMAIL_SEND_FAIL"));
                Logger.LogError(mailError.Message);
                if (!string.IsNullOrEmpty(MarkedImageZipFolder) && !string.IsNullOrEmpty(MarkedImageFolder))
                {
                    File.Delete(MarkedImageZipFolder);
                    string[] files = Directory.GetFiles(MarkedImageFolder);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                    Directory.Delete(MarkedImageFolder);
                    MarkedImageZipFolder = string.Empty;
                    MarkedImageFolder = string.Empty;
                }
            }
        }
        private RelayCommand cancelemailsend;
        public RelayCommand CancelEmailSend => cancelemailsend ?? (cancelemailsend = new RelayCommand(() =>
        {
            CancelEmailSending();
        }));
        private RelayCommand cancelemailregister;
        public RelayCommand CancelEmailRegister => cancelemailregister ?? (cancelemailregister = new RelayCommand(() =>
        {
            CancelEmailRegistering();
        }));
        /// <summary>
        /// Hides the registration panel and discards whatever was typed into it.
        /// </summary>
        private void CancelEmailRegistering()
        {
            ShowEmailRegister = false;
            RegisteredEmail = new RegisteredEmail();
        }
        /// <summary>
        /// Closes the email panel and restores the recipient, body, zip choice and sender and
        /// subject details to their defaults without sending.
        /// </summary>
        private void CancelEmailSending()
        {
            ShowReportFormat = false;
            ToEmailAddress = ReportContent.Email;
            EmailBody = Localizer.GetText("EMAIL_BODY_TEXT");
            IsZipped = false;
            EmailDetail = new EmailDetails();
        }

        private void EmailregisterPage()
        {
            ShowEmailRegister = true;
        }
        private bool showEmailRegister;
        public bool ShowEmailRegister
        {
            get
            {
                return showEmailRegister;
            }
            set
            {
                showEmailRegister = value;
                OnPropertyChanged(nameof(ShowEmailRegister));
            }
        }
        private List<string> smtpServerList;
        public List<string> SmtpServerList
        {
            get
            {
                return smtpServerList;
            }
            set
            {
                smtpServerList = value;
                OnPropertyChanged(nameof(SmtpServerList));
            }
        }
        private bool iszipped;
        /// <summary>
        /// When true, EmailSend attaches a zip of the marked images besides the PDF, subject to its
        /// size check.
        /// </summary>
        public bool IsZipped
        {
            get
            {
                return iszipped;
            }
            set
            {
                iszipped = value;
                OnPropertyChanged(nameof(IsZipped));
            }
        }

        private RegisteredEmail registeredemail;
        /// <summary>
        /// Form model for registering a sender; its SmtpServer holds a display-name key of
        /// SmtpServerDetails until Emailregister maps it to a host.
        /// </summary>
        public RegisteredEmail RegisteredEmail
        {
            get
            {
                return registeredemail;
            }
            set
            {
                registeredemail = value;
                OnPropertyChanged(nameof(RegisteredEmail));
            }
        }
        private EmailDetails emaildetail;
        /// <summary>
        /// Sender address and subject of the message being composed; the sender must match a
        /// registered account because EmailSend looks up its credentials by that address.
        /// </summary>
        public EmailDetails EmailDetail
        {
            get
            {
                return emaildetail;
            }
            set
            {
                emaildetail = value;
                OnPropertyChanged(nameof(EmailDetail));
            }
        }
        private string toemailaddress;
        /// <summary>
        /// Recipient list as typed, separated by commas or semicolons; EmailPdf and the reset after
        /// sending set it to the patient's email.
        /// </summary>
        public string ToEmailAddress
        {
            get
            {
                return toemailaddress;
            }
            set
            {
                toemailaddress = value;
                OnPropertyChanged(nameof(ToEmailAddress));
            }
        }
        private string emailbody;
        public string EmailBody
        {
            get
            {
                return emailbody;
            }
            set
            {
                emailbody = value;
                OnPropertyChanged(nameof(EmailBody));
            }
        }
        private List<string> registeredemailList;
        /// <summary>
        /// Sender addresses available for selection, read in the constructor and reloaded after
        /// each registration.
        /// </summary>
        public List<string> RegisteredEmailList
        {
            get
            {
                return registeredemailList;
            }
            set
            {
                registeredemailList = value;
                OnPropertyChanged(nameof(RegisteredEmailList));
            }
        }
        private RelayCommand preset;
        /// <summary>
        /// Opens the preset dialog, or closes it when it is already open.
        /// </summary>
        public RelayCommand PrintPreset => preset ?? (preset = new RelayCommand(() =>
        {
            TogglePreset();
        }));
        private RelayCommand<string> applySelected;
        /// <summary>
        /// The parameter names a sample preset: "One", "Two" or "Three".
        /// </summary>
        public RelayCommand<string> PresetCommand => applySelected ?? (applySelected = new RelayCommand<string>(x => ApplySelectedPreset(x)));
        private RelayCommand<string> savePreset;
        /// <summary>
        /// The parameter names the dialog action handled by SavePrintPrest.
        /// </summary>
        public RelayCommand<string> SavePreset => savePreset ?? (savePreset = new RelayCommand<string>(x => SavePrintPrest(x)));
        private bool printSampleVisibility;
        public bool PrintSampleVisibility
        {
            get
            {
                return printSampleVisibility;
            }
            set
            {
                printSampleVisibility = value;
                OnPropertyChanged(nameof(PrintSampleVisibility));
            }
        }
        private bool showReportFormat;
        /// <summary>
        /// Shows the email composition panel; EmailPdf sets it and a successful send or a cancel
        /// clears it.
        /// </summary>
        public bool ShowReportFormat
        {
            get
            {
                return showReportFormat;
            }
            set
            {
                showReportFormat = value;
                OnPropertyChanged(nameof(ShowReportFormat));
            }
        }

        /// <summary>
        /// Values the reset preset action puts back on the sliders, together with
        /// DefaultPreset_Brightness.
        /// </summary>
        private readonly int DefaultPreset_Red = 50;
        private readonly int DefaultPreset_Green = 50;
        private readonly int DefaultPreset_Blue = 50;


        #endregion

        #region ctor
        /// <summary>
        /// Must run on a thread with a synchronization context, normally the UI thread:
        /// FromCurrentSynchronizationContext throws otherwise, and the captured scheduler is where
        /// report pages and previews are built. The registered sender list is read here, before any
        /// patient is set.
        /// </summary>
        public ReportVM()
        {
            Status = Localizer.GetText("REPORT_GETTING_GENERATED");
            reportRepo = new ReportRepository();
            reportContent = new ReportData();
            scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            ip = new ImageProcessor();
            templateLocation = System.AppDomain.CurrentDomain.BaseDirectory + @"ReportTemplates\";
            PrintSampleVisibility = false;
            SmtpServerDetails = new Dictionary<string, string>();
            SmtpServerDetails.Add("Office365", "smtp.office365.com");
            SmtpServerDetails.Add("Gmail", "smtp.gmail.com");
            SmtpServerDetails.Add("Hotmail", "smtp-mail.outlook.com");
            // The picker offers only the display names; Emailregister maps the chosen one back to
            // its host.
            SmtpServerList = SmtpServerDetails.Select(x => x.Key).ToList();
            RegisteredEmail = new RegisteredEmail();
            RegisteredEmailList = reportRepo.GetRegisteredEmails();
            EmailDetail = new EmailDetails();
            EmailBody = Localizer.GetText("EMAIL_BODY_TEXT");
            HelpCommand = new RelayCommand(ShowContextualHelp);
        }
        /// <summary>
        /// Opens the product's compiled help file, found under the installation path in a folder
        /// named by the short product code, then help, Resources and ContextualHelp, with the code
        /// followed by UserManual.chm as the file name. When the file does not exist nothing is
        /// shown, and any error is only logged.
        /// </summary>
        private void ShowContextualHelp()
        {
            try
            {
                string baseProductCode = ProductCodes.GetShortNameForCode(ApplicationData.ProductCode);
                string chtm = string.Format("{0}UserManual.chm", baseProductCode);
                string url = ImageUtil.GetInstallationPath() + Path.DirectorySeparatorChar + baseProductCode + Path.DirectorySeparatorChar + "help" + Path.DirectorySeparatorChar + "Resources" + Path.DirectorySeparatorChar + "ContextualHelp" + Path.DirectorySeparatorChar + chtm;
                Logger.LogInfo("file Path" + url, null);
                FileInfo file = new FileInfo(url);
                if (file.Exists)
                {
                    System.Windows.Forms.Help.ShowHelp(null, url);
                }
            }
            catch (Exception error)
            {
                Logger.LogError("Error while launching context help", error);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Order matters: CreatePresets must build defaultPresets before GetProcessedReport, whose
        /// worker copies the loaded settings into defaultPresets[3]. The LANDSCAPE_FOUR notice
        /// matches how that template is built, with no annotation text on its pages.
        /// </summary>
        private void InitReport()
        {
            template = patient.SelectedReportTemplate;
            if (template == "LANDSCAPE_FOUR")
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("REPORT"), Localizer.GetText("REPORT_ANNOTATION_NOT_DISPLAY"), "");
            }
            CreatePresets();
            GetProcessedReport();
        }
        /// <summary>
        /// Opens or closes the modal preset dialog according to the flipped isPresetOpen flag.
        /// Opening needs at least one marked image and blocks in ShowDialog until the dialog
        /// closes, after which the flag is cleared. Closing is reached from SavePrintPrest while
        /// the dialog is still showing, because the flag is then true and flips to false.
        /// </summary>
        private void TogglePreset()
        {
            isPresetOpen = !isPresetOpen;
            if (isPresetOpen)
            {
                if(reportContent.MarkedImages.Count <= 0){
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("PRINT_SETTINGS"), Localizer.GetText("NO_IMAGES_REPORT"));
                    isPresetOpen = false;
                    return;
                }
                GetPresets();
                // Dialog_Closing is attached so closing the window by any route puts the sliders
                // back to the saved custom values.
                dialog = new PopupWindow(this, "Preset");
                dialog.Closing += Dialog_Closing;
                dialog.Title = Localizer.GetText("PRINT_SETTINGS");
                dialog.ShowDialog();
                isPresetOpen = false;
            }
            else
            {
                dialog.Close();
                dialog = null;
            }
            
        }
        /// <summary>
        /// Renders the preset previews from one representative image. The work is queued on the UI
        /// scheduler, so it runs on the UI thread after the current work rather than in parallel. A
        /// fundus-family image is preferred, then an anterior, external-eye or lower-eyelid one.
        /// The three sample previews are rendered once and cached in defaultPresets, while the
        /// custom preview is rendered on every call from the current slider values.
        /// </summary>
        private void GetPresets()
        {
            try
            {
                // With no marked images there is nothing to preview, so the dialog flag is cleared
                // and a notice shown; one four-image template key is exempt and carries on into
                // the task.
                if (ReportContent.MarkedImages.Count == 0 && template != "MELTEREL_STANDARD_FOUR")
                {
                    IsPresetOpen = false;
                    DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("NO_IMAGES_SELECTED"), "");
                    return;
                }
                Task.Factory.StartNew(() =>
            {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    // The first match in list order wins, so the earlier fundus-family image
                    // becomes the preview source even when an anterior image comes first.
                    if (ReportContent.MarkedImages.Count(d => d.OperatingMode == ImageTypes.COLORFUNDUS || d.OperatingMode == ImageTypes.FLUORESCEIN || d.OperatingMode == ImageTypes.ULTRA_WIDE_FLUORESCEIN || d.OperatingMode == ImageTypes.FUNDUS_MOSAIC) > 0)
                    {
                        presetImage = ReportContent.MarkedImages.Where(a => a.OperatingMode == ImageTypes.COLORFUNDUS || a.OperatingMode == ImageTypes.FLUORESCEIN || a.OperatingMode == ImageTypes.ULTRA_WIDE_FLUORESCEIN || a.OperatingMode == ImageTypes.FUNDUS_MOSAIC).FirstOrDefault();
                    }
                    else if (ReportContent.MarkedImages.Count(i => i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.EXTERNAL_EYE || i.OperatingMode == ImageTypes.LOWER_EYELID) > 0)
                    {
                        presetImage = ReportContent.MarkedImages.Where(a => a.OperatingMode == ImageTypes.ANTERIOR || a.OperatingMode == ImageTypes.EXTERNAL_EYE || a.OperatingMode == ImageTypes.LOWER_EYELID).FirstOrDefault();
                    }
                    if(presetImage != null)
                    {
                        IsRgbEnabled = presetImage.OperatingMode != ImageTypes.LLI;
                    }
                    
                    if (presetImage != null)
                    {
                        // All three caches empty means the previews have never been rendered for
                        // this report, so the bitmaps are first sized for the image resolution;
                        // that resizing applies only to the NHD player type.
                        if (defaultPresets[0].Preset == null && defaultPresets[1].Preset == null && defaultPresets[2].Preset == null)
                        {
                            InitPresetImagesForMultipleResolution(presetImage.ImgResolution);
                        }
                        if (defaultPresets[0].Preset == null)
                        {
                            // The rendered bytes are cached in the preset entry, so later calls
                            // skip this work and only refresh the custom preview.
                            defaultPresets[0].Preset = ip.ApplyPreset(defaultPresets[0].RedValue, defaultPresets[0].GreenValue, defaultPresets[0].BlueValue, defaultPresets[0].Brightness, presetImage, true);
                            presetOne.FromByteArray(defaultPresets[0].Preset, 0, ip.BufferSize);
                            OnPropertyChanged(nameof(PresetOne));
                        }
                        if (defaultPresets[1].Preset == null)
                        {
                            defaultPresets[1].Preset = ip.ApplyPreset(defaultPresets[1].RedValue, defaultPresets[1].GreenValue, defaultPresets[1].BlueValue, defaultPresets[1].Brightness, presetImage, true);
                            presetTwo.FromByteArray(defaultPresets[1].Preset, 0, ip.BufferSize);
                            OnPropertyChanged(nameof(PresetTwo));
                        }
                        if (defaultPresets[2].Preset == null)
                        {
                            defaultPresets[2].Preset = ip.ApplyPreset(defaultPresets[2].RedValue, defaultPresets[2].GreenValue, defaultPresets[2].BlueValue, defaultPresets[2].Brightness, presetImage, true);
                            presetThree.FromByteArray(defaultPresets[2].Preset, 0, ip.BufferSize);
                            OnPropertyChanged(nameof(PresetThree));
                        }
                        // Unlike the samples, the custom preview is rendered on every call from
                        // red, green, blue and brightness.
                        defaultPresets[3].Preset = ip.ApplyPreset(red, green, blue, brightness, presetImage, true);
                        customPreset.FromByteArray(defaultPresets[3].Preset, 0, ip.BufferSize);
                    }
            }, CancellationToken.None, TaskCreationOptions.None, scheduler);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }     
            catch (Exception ex)
            {
                Logger.LogError("Error while applying presets", ex);
            }
        }

        /// <summary>
        /// Initializes the preset images for multiple resolution.
        /// </summary>
        /// <param name="presetImageResolution">The preset image resolution.</param>
        private void InitPresetImagesForMultipleResolution(string presetImageResolution)
        {
            if (ImageBuffers.PlayerType != Products.DRALEREL_NHD)
            {
                return;
            }

            try
            {
                switch (presetImageResolution)
                {
                    case "null":
                    case "5":
                    default:
                        presetOne = new WriteableBitmap(
                            ImageBuffers.CaptureWidth,
                            ImageBuffers.CaptureHeight,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetTwo = new WriteableBitmap(
                            ImageBuffers.CaptureWidth,
                            ImageBuffers.CaptureHeight,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetThree = new WriteableBitmap(
                            ImageBuffers.CaptureWidth,
                            ImageBuffers.CaptureHeight,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        PresetImage = new WriteableBitmap(
                            ImageBuffers.CaptureWidth,
                            ImageBuffers.CaptureHeight,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        break;
                    case "20":
                        presetOne = new WriteableBitmap(
                            ImageBuffers.CaptureWidthHighRes,
                            ImageBuffers.CaptureHeightHighRes,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetTwo = new WriteableBitmap(
                            ImageBuffers.CaptureWidthHighRes,
                            ImageBuffers.CaptureHeightHighRes,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetThree = new WriteableBitmap(
                            ImageBuffers.CaptureWidthHighRes,
                            ImageBuffers.CaptureHeightHighRes,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        PresetImage = new WriteableBitmap(
                            ImageBuffers.CaptureWidthHighRes,
                            ImageBuffers.CaptureHeightHighRes,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        break;
                    case "1":
                        presetOne = new WriteableBitmap(
                            ImageBuffers.BufferOneMpWidthNhd,
                            ImageBuffers.BufferOneMpHeightNhd,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetTwo = new WriteableBitmap(
                            ImageBuffers.BufferOneMpWidthNhd,
                            ImageBuffers.BufferOneMpHeightNhd,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        presetThree = new WriteableBitmap(
                            ImageBuffers.BufferOneMpWidthNhd,
                            ImageBuffers.BufferOneMpHeightNhd,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        PresetImage = new WriteableBitmap(
                            ImageBuffers.BufferOneMpWidthNhd,
                            ImageBuffers.BufferOneMpHeightNhd,
                            ImageBuffers.Xdpi,
                            ImageBuffers.Ydpi,
                            ImageBuffers.MediaFormat,
                            null);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in InitPresetImagesForMultipleResolution report screen ", ex);
            }
        }

        /// <summary>
        /// Preset dialog created by TogglePreset and closed through it by the cancel and save
        /// actions.
        /// </summary>
        private PopupWindow dialog;
        /// <summary>
        /// Discards unsaved slider changes by copying the saved custom values in defaultPresets[3]
        /// back; the save action updates that entry before closing, so saved values survive this.
        /// </summary>
        private void Dialog_Closing(object sender,CancelEventArgs e)
        {
            Red = defaultPresets[3].RedValue;
            Green = defaultPresets[3].GreenValue;
            Blue = defaultPresets[3].BlueValue;
            Brightness = defaultPresets[3].Brightness;
        }
        /// <summary>
        /// Copies a sample preset onto the sliders and renders the custom preview from it; nothing
        /// is persisted until the save action. An unrecognised name keeps index 0 and applies the
        /// first sample.
        /// </summary>
        private void ApplySelectedPreset(string slectedPreset)
        {
            int index = 0;
            switch (slectedPreset)
            {
                case "One": index = 0; break;
                case "Two": index = 1; break;
                case "Three": index = 2; break;
            }
            Red = defaultPresets[index].RedValue;
            Green = defaultPresets[index].GreenValue;
            Blue = defaultPresets[index].BlueValue;
            Brightness = defaultPresets[index].Brightness;
            SavePrintPrest("apply");
        }

        /// <summary>
        /// Handles the preset dialog actions by name; any other value does nothing.
        /// </summary>
        private void SavePrintPrest(string value)
        {
            switch (value)
            {
                // Cancel restores the saved custom values and closes the dialog.
                case "cancle":
                    Red = defaultPresets[3].RedValue;
                    Green = defaultPresets[3].GreenValue;
                    Blue = defaultPresets[3].BlueValue;
                    Brightness = defaultPresets[3].Brightness;
                    TogglePreset();
                    break;
                // Save writes the slider values into both the persisted settings and
                // defaultPresets[3], stores them, closes the dialog and rebuilds the report.
                // GetProcessedReport(true) reuses the loaded content, so only the image processing
                // and the pages are redone with the new values.
                case "save":
                    printPreset = printPreset ?? new PrintSettings();
                    printPreset.RedValue = defaultPresets[3].RedValue = red;
                    printPreset.GreenValue = defaultPresets[3].GreenValue = green;
                    printPreset.BlueValue = defaultPresets[3].BlueValue = blue;
                    printPreset.Brightness = defaultPresets[3].Brightness = brightness;
                    Status = Localizer.GetText("REPORT_GETTING_GENERATED");
                    CurrentProgress = 0;
                    // Clearing Report removes the old document from view while the rebuild runs.
                    Report = null;
                    reportRepo.AddUpdatePrintSettings(printPreset);
                    TogglePreset();
                    GetProcessedReport(true);
                    break;
                // Apply previews the slider values on the custom bitmap only and marks the
                // document as not yet written, so the next save, print or email writes a new PDF.
                case "apply":
                    defaultPresets[3].Preset = ip.ApplyPreset(red, green, blue, brightness, presetImage, false);
                    customPreset.FromByteArray(defaultPresets[3].Preset, 0, ip.BufferSize);
                    isPrinted = false;
                    break;
                // Reset returns the sliders to the DefaultPreset values, previews them and marks
                // the document as not yet written.
                case "reset":
                    Red = DefaultPreset_Red;
                    Green = DefaultPreset_Green;
                    Blue = DefaultPreset_Blue;
                    Brightness = DefaultPreset_Brightness;
                    defaultPresets[3].Preset = ip.ApplyPreset(red, green, blue, brightness, presetImage, false);
                    customPreset.FromByteArray(defaultPresets[3].Preset, 0, ip.BufferSize);
                    isPrinted = false;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Prints the current document on an A4 borderless ticket with high photo quality, in the
        /// template's orientation when one was set. After the dialog, whether or not the user
        /// printed, a PDF is written if the document has not been written yet.
        /// </summary>
        private void PrintPdf()
        {
            var printDialog = new System.Windows.Controls.PrintDialog();
            printDialog.PrintTicket = printDialog.PrintQueue.DefaultPrintTicket;
            printDialog.PrintQueue.DefaultPrintTicket.PageBorderless = PageBorderless.Borderless;
            printDialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            printDialog.PrintTicket.PageOrientation = printOrientation;
            printDialog.PrintTicket.OutputQuality = OutputQuality.High;
            printDialog.PrintTicket.PhotoPrintingIntent = PhotoPrintingIntent.PhotoBest;
            if (printDialog.ShowDialog() == true)
            {
                // The document's own paginator is printed, so the pages match those written to the
                // PDF.
                printDialog.PrintDocument(report.DocumentPaginator, "Report");
            }
            if (!isPrinted)
            {
                CreatePdf(false);
            }
        }
        /// <summary>
        /// Opens the email panel with the patient's address, the default body, no zip and empty
        /// sender and subject details; sending happens in EmailSend.
        /// </summary>
        private async void EmailPdf()
        {
            try
            {
                ToEmailAddress = ReportContent.Email;
                ShowReportFormat = true;
                IsZipped = false;
                EmailDetail = new EmailDetails();
                EmailBody = Localizer.GetText("EMAIL_BODY_TEXT");
            }
            catch (Exception error)
            {
                Logger.LogError("Error While Sending email", error);
            }
        }
        private static string EncodeUrlWithBase64(string input)
        {

            return Convert.ToBase64String(
                Encoding.UTF8.GetBytes(input))
                .Replace('+', '-')
                .Replace('/', '_')
                .Replace("=", "");
        }
        private async Task<bool> AuthenticateAccount()
        {
            try
            {
                var cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromSeconds(60));
                var ct = cts.Token;
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("AUTHENTICATING_EMAILID"), Localizer.GetText("CHECK_BROWSER_FOR_CONSENT"));
                var credential = await Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId = emailSetting.GmailClientID,
                        ClientSecret = emailSetting.GmailSecretID,
                    },
                    new[] { GmailService.Scope.GmailCompose },
                    "user",
                    ct);
                this.credential = credential;
                if (ct.IsCancellationRequested)
                {
                    DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("AUTHENTICATING_EMAILID"), Localizer.GetText("AUTHENTICATION_FAILED"));
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                DesktopAlertHelper.ShowRadInfoWindow(Localizer.GetText("AUTHENTICATING_EMAILID"), Localizer.GetText("AUTHENTICATION_FAILED"));
                return false;
            }
        }
        /// <summary>
        /// Writes the PDF only when the current document has not been written. If the report data
        /// already names a report location, the user confirms overwriting; No shows a notice and
        /// any other answer does nothing.
        /// </summary>
        private void SaveAsPdf()
        {
            if (!isPrinted)
            {
                if (!string.IsNullOrEmpty(reportContent.ReportLocation))
                {
                    int result = DesktopAlertHelper.ShowRadConfirmWindow(Localizer.GetText("NOTIFICATION_REPORT_OVERWRITE"), Localizer.GetText("YES"), Localizer.GetText("NO"));
                    if (result == (int)CustomDialogResult.OkOrYes)
                    {
                        SaveReport();
                    }
                    else if (result == (int)CustomDialogResult.NoOrCancel)
                    {
                        DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("REPORT_NOT_SAVED"), String.Empty);
                    }
                }
                else
                {
                    SaveReport();
                }
            }
            else
            {
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("REPORT_ALREADY_SAVED"), String.Empty);
            }

        }
        /// <summary>
        /// Moves the existing report files to the obsolete folder before writing the new PDF, so
        /// earlier files are not overwritten. The build continuation also calls it, so every
        /// generated report is written once without a user action.
        /// </summary>
        private void SaveReport()
        {
            try
            {
                CurrentProgress = 0;
                Status = "Please wait, Pdf is getting generated";
                BackUpOldReports();
                CreatePdf(false);
                CurrentProgress = 100;
                DesktopAlertHelper.ShowDesktopAlert(Localizer.GetText("MESSAGE"), Localizer.GetText("REPORT_SAVED"), String.Empty);
            }
            catch (Exception error)
            {
                Logger.LogError("Error while saving report", error);
            }
        }

        /// <summary>
        /// Moves everything under reportPath into LatestVisitPath\ObsoleteReports, keeping the
        /// subfolder layout and adding a timestamp to each file name; the emptied subfolders are
        /// then deleted, while reportPath itself stays. With no report folder it does nothing, and
        /// any failure is logged and the save continues.
        /// </summary>
        private void BackUpOldReports()
        {
            try
            {
                if (Directory.Exists(reportPath))
                {
                    var sourceFolder = reportPath;
                    var destinationFolder = patient.LatestVisitPath + Path.DirectorySeparatorChar + "ObsoleteReports";
                    if (!Directory.Exists(destinationFolder))
                    {
                        Directory.CreateDirectory(destinationFolder);
                    }
                    // The suffix is an underscore plus the current local time in the pattern
                    // year-day-month-hour-minute-second, the same for every file in one backup.
                    string appendDateTime = "_" + DateTime.Now.ToString("yyyy-dd-M-HH-mm-ss");
                    // Creates the matching folder tree first so the moves below have a
                    // destination.
                    foreach (string dirPath in Directory.GetDirectories(sourceFolder, "*",
                      SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(sourceFolder, destinationFolder));
                    foreach (string newPath in Directory.GetFiles(sourceFolder, "*.*",
                         SearchOption.AllDirectories))
                    {
                        string fileName = Path.GetFileNameWithoutExtension(newPath);
                        string appendToFileName = fileName + appendDateTime;
                        // The timestamp goes before the extension, so a PDF keeps its .pdf ending
                        // in the obsolete folder.
                        string newfileName = newPath.Replace(fileName, appendToFileName);
                        newfileName = newfileName.Replace(sourceFolder, destinationFolder);
                        File.Move(newPath, newfileName);
                    }
                    // Directory.Delete without recursion succeeds only on folders the moves have
                    // emptied.
                    foreach (string dirPath in Directory.GetDirectories(sourceFolder, "*",
                        SearchOption.AllDirectories))
                    {
                        Directory.Delete(dirPath);
                    }
                }
            }
            catch (Exception error)
            {
                Logger.LogError("Error while taking older reports backup while saving new report", error);
            }
        }
        /// <summary>
        /// Turns the FixedDocument into the report PDF. It writes an XPS file in the working
        /// directory, converts it to a PDF named by GetReportName and renders each XPS page to a
        /// JPEG. The PDF is then copied into reportPath, replacing any file of the same name, and
        /// the copy is encrypted for email or when the report is password-protected. On success
        /// pdfFileName holds the full path, isPrinted is set and the report is recorded against the
        /// visit. On any failure the error is logged, an empty string is returned and isPrinted is
        /// left as it was.
        /// </summary>
        private string CreatePdf(bool IsEmail)
        {
            try
            {
                xps = @"pdfFile.xps";
                var xpsdocument = new XpsDocument(xps, FileAccess.Write);
                // The paginator is written in full before the document is closed, and the XPS must
                // be closed before the converter reads it.
                XpsDocument.CreateXpsDocumentWriter(xpsdocument).Write(report.DocumentPaginator);
                xpsdocument.Close();

                pdfFileName = GetReportName(reportContent.CustomReportName) + ".pdf";
                XpsConverter.Convert(xps, pdfFileName, 0);
                // Must run before the XPS is deleted and while pdfFileName is still the bare name,
                // which it uses for the image folder and file names.
                SaveXpsAsImage(xps);
                File.Delete(xps);
                if (!Directory.Exists(reportPath))
                {
                    Directory.CreateDirectory(reportPath);
                }
                // The report folder may not exist for a first report or after a backup, so it is
                // created before copying.
                File.Copy(pdfFileName, reportPath + Path.DirectorySeparatorChar + pdfFileName, true);
                if (IsEmail)
                {
                    EncryptPdf(reportPath + Path.DirectorySeparatorChar + pdfFileName);
                }
                else if (reportContent.isPasswordProtected)
                {
                    EncryptPdf(reportPath + Path.DirectorySeparatorChar + pdfFileName);
                }
                // Only the copy in reportPath is kept; the working-directory PDF is removed.
                File.Delete(pdfFileName);
                pdfFileName = reportPath + Path.DirectorySeparatorChar + pdfFileName;
                string attachmentfilePath = Path.GetFullPath(pdfFileName);
                isPrinted = true;
                // The folder, not the file, is recorded for the visit.
                reportRepo.AddReportForVisit(patient.LatestVisitId, reportPath);
                return attachmentfilePath;
            }
            catch (Exception error)
            {
                Logger.LogError("Error while creating pdf report", error);
                return string.Empty;
            }

        }
        /// <summary>
        /// Copies every marked image file into reportPath\MarkedImages, overwriting same-named
        /// copies, and zips that folder to reportPath\MarkedImages.zip with the folder itself as
        /// the top entry. Both paths are stored in the static fields before any file work, so the
        /// cleanup in EmailSend can find them even if a later step fails. Returns the zip path, or
        /// an empty string after logging an error.
        /// </summary>
        private string AttachZipFile()
        {
            try
            {
                MarkedImageFolder = reportPath + Path.DirectorySeparatorChar + "MarkedImages";
                MarkedImageZipFolder = reportPath + Path.DirectorySeparatorChar + "MarkedImages.zip";
                List<string> imagepaths = ReportContent.MarkedImages.Select(a => a.FilePath).ToList();
                if (!Directory.Exists(reportPath))
                {
                    Directory.CreateDirectory(reportPath);
                }
                if (!Directory.Exists(MarkedImageFolder))
                {
                    Directory.CreateDirectory(MarkedImageFolder);
                }
                foreach (string markedImagePath in imagepaths)
                {
                    File.Copy(markedImagePath, MarkedImageFolder + Path.DirectorySeparatorChar + Path.GetFileName(markedImagePath), true);
                }
                ZipFile.CreateFromDirectory(MarkedImageFolder, MarkedImageZipFolder, CompressionLevel.Fastest, true);
                return MarkedImageZipFolder;
            }
            catch (Exception error)
            {
                Logger.LogError("Error while attaching zip file" + error.StackTrace.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// Picks the PDF base name from the configured naming option, compared without regard to
        /// case: "patient name" gives the full name, "accession no." the accession number, and
        /// anything else the MRN. An empty choice falls back to the MRN and, when that is empty
        /// too, to the current UTC time formatted year-day-month-hour-minute-second. That timestamp
        /// is also returned when anything throws, such as a null option.
        /// </summary>
        private string GetReportName(string customReportName)
        {
            string reportName = ReportContent.Mrn;
            try
            {
                switch (customReportName.ToLower())
                {
                    case "patient name":
                        reportName = ReportContent.FullName;
                        break;
                    case "accession no.":
                        reportName = ReportContent.AccessionNumber;
                        break;
                    case "mrn":
                        reportName = ReportContent.Mrn;
                        break;
                    default:
                        reportName = ReportContent.Mrn;
                        break;
                }
                if (string.IsNullOrEmpty(reportName) && !string.IsNullOrEmpty(ReportContent.Mrn))
                {
                    reportName = ReportContent.Mrn;
                }
                else if (string.IsNullOrEmpty(reportName))
                {
                    reportName = DateTime.UtcNow.ToString("yyyy-dd-M-HH-mm-ss", CultureInfo.InvariantCulture);
                }
                return reportName;
            }
            catch (Exception error)
            {
                Logger.LogError("Error while creating custom report name while saving report", error);
                return reportName = DateTime.UtcNow.ToString("yyyy-dd-M-HH-mm-ss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Renders each page of the XPS file to a JPEG at 96 DPI in reportPath under a folder named
        /// after the PDF plus "_images", each file named after the PDF plus ".Page" and the page
        /// number counted from 0. Nothing is rendered when the XPS file is missing, but the folder
        /// is still created.
        /// </summary>
        private void SaveXpsAsImage(string xps)
        {
            var folderpath = reportPath + Path.DirectorySeparatorChar + pdfFileName + "_images";
            if (!Directory.Exists(folderpath))
            {
                Directory.CreateDirectory(folderpath);
            }
            if (File.Exists(xps))
            {
                using (XpsDocument doc = new XpsDocument(xps, FileAccess.Read))
                {
                    FixedDocumentSequence docSeq = doc.GetFixedDocumentSequence();
                    for (int j = 0; j < docSeq.DocumentPaginator.PageCount; j++)
                    {
                        DocumentPage currentPage = docSeq.DocumentPaginator.GetPage(j);
                        // At 96 DPI one device-independent unit is one pixel, so a page 793.7
                        // units wide gives a 793-pixel image after the int cast.
                        RenderTargetBitmap rtb = new RenderTargetBitmap((int)currentPage.Size.Width, (int)currentPage.Size.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);

                        rtb.Render(currentPage.Visual);
                        BitmapEncoder enc = new JpegBitmapEncoder();

                        enc.Frames.Add(BitmapFrame.Create(rtb));

                        FileStream fs = new FileStream(folderpath + Path.DirectorySeparatorChar + pdfFileName + ".Page" + j.ToString() + ".jpg", FileMode.Create, FileAccess.Write);
                        enc.Save(fs);

                        fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the PDF at dest again with a user password from GenerateReportPassword, so opening
        /// it needs that password; printing, content extraction, annotations and page assembly are
        /// denied, while form filling and modification stay allowed.
        /// </summary>
        private void EncryptPdf(string dest)
        {
            PdfDocument document = PdfReader.Open(dest, "some text");
            PdfSecuritySettings securitySettings = document.SecuritySettings;
            securitySettings.UserPassword = GenerateReportPassword();
            securitySettings.PermitAnnotations = false;
            securitySettings.PermitAssembleDocument = false;
            securitySettings.PermitExtractContent = false;
            securitySettings.PermitFormsFill = true;
            securitySettings.PermitFullQualityPrint = false;
            securitySettings.PermitModifyDocument = true;
            securitySettings.PermitPrint = false;
            document.Save(dest);
        }

        /// <summary>
        /// The password is the visit month and year as six digits, MM then yyyy. VisitDateTime has
        /// already been rewritten by GetReportContent to the dd-MMM-yyyy hh:mm tt display form, so
        /// Convert.ToDateTime must parse that text under the current culture.
        /// </summary>
        private string GenerateReportPassword()
        {
            string password = string.Empty;
            password = Convert.ToDateTime(reportContent.VisitDateTime).ToString("MMyyyy");
            return password;
        }

        /// <summary>
        /// Builds the four-entry preset table for the product code, NHD having its own values, and
        /// starts the working colour fields equal to entry 3, which equals entry 0 in both sets. It
        /// also builds the three sample labels and allocates the four preview bitmaps at the
        /// standard capture size.
        /// </summary>
        private void CreatePresets()
        {
            defaultPresets = new List<PrintSettingsData>();
            if (ApplicationData.ProductCode == "NHD")
            {
                defaultPresets.Add(new PrintSettingsData { RedValue = 50, GreenValue = 40, BlueValue = 30, Brightness = 5 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 50, GreenValue = 40, BlueValue = 25, Brightness = 7 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 60, GreenValue = 50, BlueValue = 25, Brightness = 5 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 50, GreenValue = 40, BlueValue = 30, Brightness = 5 });
                red = 50;
                green = 40;
                blue = 30;
                brightness = 5;
            }
            else
            {
                defaultPresets.Add(new PrintSettingsData { RedValue = 50, GreenValue = 40, BlueValue = 2, Brightness = 5 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 70, GreenValue = 60, BlueValue = 3, Brightness = 5 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 90, GreenValue = 80, BlueValue = 2, Brightness = 5 });
                defaultPresets.Add(new PrintSettingsData { RedValue = 50, GreenValue = 40, BlueValue = 2, Brightness = 5 });
                red = 50;
                green = 40;
                blue = 2;
                brightness = 5;
            }            
            // Labels read R, G, B and Brightness in that order from each sample entry.
            PresetThreeVlues = $"R: {defaultPresets[2].RedValue} ,G: {defaultPresets[2].GreenValue},B: {defaultPresets[2].BlueValue},Brightness: {defaultPresets[2].Brightness}";
            PresetTwoVlues = $"R: {defaultPresets[1].RedValue} ,G: {defaultPresets[1].GreenValue},B: {defaultPresets[1].BlueValue},Brightness: {defaultPresets[1].Brightness}";
            PresetOneVlues = $"R: {defaultPresets[0].RedValue} ,G: {defaultPresets[0].GreenValue},B: {defaultPresets[0].BlueValue},Brightness: {defaultPresets[0].Brightness}";
            presetOne = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            presetTwo = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            presetThree = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
            PresetImage = new WriteableBitmap(ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight, ImageBuffers.Xdpi, ImageBuffers.Ydpi, ImageBuffers.MediaFormat, null);
        }
        /// <summary>
        /// Builds the report in two stages. A worker thread loads settings and content, unless
        /// hasData says they are already loaded, and processes the images. A continuation on the UI
        /// scheduler then builds the pages, saves the PDF and re-enables the tools. The
        /// continuation is chained without options, so it runs even when the worker stage threw.
        /// Preset previews are prepared after the report, except for the two text-only templates.
        /// </summary>
        private async void GetProcessedReport(bool hasData = false)
        {
            AreToolsAvailable = false;

            await Task.Run(() =>
            {
                // hasData is true only for the rebuild after saving a preset, which keeps the
                // content and settings already in memory.
                if (!hasData)
                {
                    GetEmailnPrintSettings();

                    GetReportContent();
                }
                // Colour processing runs on every rebuild because it is what applies a newly saved
                // preset to the images.
                ProcessImages();
            }).ContinueWith((tcs) =>
            {
                Status = Localizer.GetText("LOADING");
                UpdateReport();
                SaveReport();
                // Invoking an empty callback at SystemIdle makes the dispatcher process its
                // pending higher-priority work, such as layout and rendering, before the Report
                // change is raised.
                report.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
                OnPropertyChanged(nameof(Report));
                CurrentProgress = 100;
                AreToolsAvailable = true;
            }, scheduler);
            // Text-only templates get no previews; the other templates render them after the
            // document is ready.
            if (template != "TEXT" && template != "TEXT_NHD")
            {
                GetPresets();
            }
        }

        /// <summary>
        /// Runs on the worker thread. Saved colour settings, when present, replace the working
        /// values, and entry 3 is then copied from the working values so the custom preset and the
        /// processing use the same numbers.
        /// </summary>
        private void GetEmailnPrintSettings()
        {
            emailSetting = reportRepo.GetEmailSettings();
            printPreset = reportRepo.GetPrintSettings();
            if (printPreset != null)
            {
                red = printPreset.RedValue;
                green = printPreset.GreenValue;
                blue = printPreset.BlueValue;
                brightness = printPreset.Brightness;
            }
            defaultPresets[3].RedValue = red;
            defaultPresets[3].GreenValue = green;
            defaultPresets[3].BlueValue = blue;
            defaultPresets[3].Brightness = brightness;
        }

        /// <summary>
        /// The dry-eye template keeps video entries; every other template drops them.
        /// </summary>
        private List<ImageDetails> GetImagesForTemplate()
        {
            if (template == DryEyeA4Report)
            {
                return reportRepo.GetImagesForReport(patient.PatientID, patient.LatestVisitId).ToList();
            }
            return reportRepo.GetImagesForReport(patient.PatientID, patient.LatestVisitId).Where(r => r.IsVideo == false).ToList();
        }

        /// <summary>
        /// Replaces the report data for the patient's latest visit and derives what later steps
        /// need: the marked images, the parsed prescription and refraction JSON, whether presets
        /// are offered, the report folder, the logo URI and a display-formatted visit date. The
        /// original findings are kept aside because GetReportInfo appends annotations to them. A
        /// failure is logged and leaves whatever had been set before it.
        /// </summary>
        private void GetReportContent()
        {
            try
            {
                reportContent = reportRepo.GetReportContentData(patient.PatientID, patient.LatestVisitId);
                reportContent.MarkedImages = GetImagesForTemplate();
                reportContent.GlassPrescription = Conversions.Objectify<GlassPrescription>(reportContent.PowerJson);
                reportContent.RefractionReadings = Conversions.Objectify<GlassPrescription>(reportContent.RefractionReadingsJson);
                // Presets are offered only when at least one marked image is not LLI, and never
                // for TEXT_NHD.
                if (ReportContent.MarkedImages.Where(a => a.OperatingMode != ImageTypes.LLI).FirstOrDefault() == null || template == "TEXT_NHD")
                {
                    IsPrintPresetEnable = false;
                }
                else
                {
                    IsPrintPresetEnable = true;
                }
                reportPath = patient.LatestVisitPath + Path.DirectorySeparatorChar + "Report";
                reportContent.BrandingLogo = "pack://application:,,,/Dorvetec.Trinethra.Resources;component/Resources/Branding/Pellavel_Icon.png";
                DateTime reportDate = Convert.ToDateTime(reportContent.VisitDateTime);
                // From here on VisitDateTime holds display text, which GenerateReportPassword
                // parses again.
                reportContent.VisitDateTime = reportDate.ToString("dd-MMM-yyyy hh:mm tt");
                OdFinding = reportContent.OdFindings;
                OsFinding = reportContent.OsFindings;
            }
            catch (Exception ex)
            {                
                Logger.LogError("Error while getting report Content ", ex);
            }
        }
        /// <summary>
        /// Runs on the worker thread for every marked image. It turns L and R into OS and OD, which
        /// the per-eye filters in UpdateMarkedImagesForReport depend on. It also fills the
        /// mode-specific measurement text and grading fields and applies the current colour values
        /// through the image processor.
        /// </summary>
        private void ProcessImages()
        {
            foreach (var item in ReportContent.MarkedImages)
            {
                item.Laterality = ConvertLateralityText(item.Laterality);
                switch (item.OperatingMode)
                {
                    case ImageTypes.COLORFUNDUS:
                    case ImageTypes.ULTRA_WIDE_FLUORESCEIN:
                    case ImageTypes.FLUORESCEIN:
                    case ImageTypes.FUNDUS_MOSAIC:
                        item.cdrDetails = GetCDRDetails(item);
                        GetRiskAlignment(item);
                        item.InstText = GetChartData(item);
                        item.OpacityText = GetAreaData(item);
                        break;
                    case ImageTypes.ANTERIOR:
                        item.OpacityText = GetOpacity(item);
                        break;
                    case ImageTypes.LLI:
                        item.lliMeasurementText = GetLliMeasurementDetils(item);
                        GetLliGradeAlignment(item);
                        break;
                    case ImageTypes.LOWER_EYELID:
                        item.mgaMeasurementText = GetMgaMeasurementDetails(item);
                        GetMgaGradeAlignment(item);
                        break;
                    case ImageTypes.MINISCUS:
                        item.tmaMeasurementText = GetTmaMeasurementDetails(item);
                        GetTmaGradeAlignment(item);
                        break;
                }
                // Every image gets the same red, green, blue and brightness, whatever its mode.
                ip.Process(item, red, green, blue, brightness);
            }
        }

        /// <summary>
        /// Returns "Height: " plus the value plus " mm", or null when the image has no tear data or
        /// reading it throws.
        /// </summary>
        private StringBuilder GetTmaMeasurementDetails(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                TearMiniscus tearInfo = image.TearInfo;
                StringBuilder inst = new StringBuilder();
                if (tearInfo != null)
                {
                    inst.Append("Height: " + tearInfo.TearminiscusHeight + " mm");
                    return inst;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Grades the height in mm: above 0.25 is 1, between 0.1 and 0.25 is 2, below 0.1 is 3, so
        /// 0.18 gives 2. Exactly 0.1 or 0.25 matches no branch and leaves the field unchanged, and
        /// a value that does not convert is ignored. No tear data sets the grade to null.
        /// </summary>
        private void GetTmaGradeAlignment(ImageDetails image)
        {
            try
            {
                TearMiniscus tearInfo = image.TearInfo;
                if (tearInfo != null)
                {
                    double heightValue = Convert.ToDouble(tearInfo.TearminiscusHeight);
                    if (heightValue > 0.25)
                    {
                        image.tmaGradeAlignment = 1;
                    }
                    else if (heightValue > 0.1 && heightValue < 0.25)
                    {
                        image.tmaGradeAlignment = 2;
                    }
                    else if (heightValue < 0.1)
                    {
                        image.tmaGradeAlignment = 3;
                    }
                }
                else
                {
                    image.tmaGradeAlignment = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Three lines: meiboscore, atrophy percentage and thickness ratio, the last two rounded to
        /// two decimals, so 33.3333 prints as 33.33. Null when there is no score or building the
        /// text throws.
        /// </summary>
        private StringBuilder GetMgaMeasurementDetails(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                MieboScore mieboScore = image.MieboScoreInfo;
                StringBuilder inst = new StringBuilder();
                if (mieboScore != null)
                {
                    inst.Append("Meiboscore: " + mieboScore.meiboscore.ToString());
                    inst.Append(delimiter);

                    inst.Append("Atrophy: " + Math.Round(mieboScore.atropy_percentage, 2).ToString() + " %");
                    inst.Append(delimiter);

                    inst.Append("Thickness ratio: " + Math.Round(mieboScore.thickness_ratio, 2).ToString());
                    return inst;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The grade is the meiboscore converted to int; null when there is no score, and a failed
        /// conversion leaves the field unchanged.
        /// </summary>
        private void GetMgaGradeAlignment(ImageDetails image)
        {
            try
            {
                MieboScore mieboScore = image.MieboScoreInfo;
                if (mieboScore != null)
                {
                    image.mgaGradeAlignment = Convert.ToInt32(mieboScore.meiboscore);
                }
                else
                {
                    image.mgaGradeAlignment = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Five lines: blink frequency, average inter-blink duration, image time stamp, grade and a
        /// fixed note on the grading system. Null when there is no lipid-layer data or building the
        /// text throws.
        /// </summary>
        private StringBuilder GetLliMeasurementDetils(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                LipidLayerInterferometry LipidLayerInfo = image.LipidLayerInfo;
                StringBuilder inst = new StringBuilder();
                if (LipidLayerInfo != null)
                {
                    inst.Append("Blink frequency: " + LipidLayerInfo.BlinkFrequency);
                    inst.Append(delimiter);
                    inst.Append("Avg. inter-blink duration: " + LipidLayerInfo.AverageInterBlinkDuration);
                    inst.Append(delimiter);
                    inst.Append("Image: " + LipidLayerInfo.ImageTimeStamp);
                    inst.Append(delimiter);

                    inst.Append("Classification*: Grade " + LipidLayerInfo.Grade);
                    inst.Append(delimiter);
                    inst.Append("*Classifications are based on Yokoi grading system.");
                    return inst;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The grade is the lipid-layer grade converted to int; null when there is no data, and a
        /// failed conversion leaves the field unchanged.
        /// </summary>
        private void GetLliGradeAlignment(ImageDetails image)
        {
            try
            {
                LipidLayerInterferometry LipidLayerInfo = image.LipidLayerInfo;
                if (LipidLayerInfo != null)
                {
                    image.lliGradeAlignment = Convert.ToInt32(LipidLayerInfo.Grade);
                }
                else
                {
                    image.lliGradeAlignment = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Measurements is split on '|' when it contains one, else on ','. Field 0 is the vertical
        /// CDR, 4 the minimum rim width and 6 to 9 the superior, inferior, nasal and temporal
        /// values, so at least ten fields are needed. With fewer, the indexing throws and the
        /// method returns null, as it does for empty measurements.
        /// </summary>
        private StringBuilder GetCDRDetails(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    string[] measurements;
                    if (image.Measurements.Contains("|"))
                    {
                        measurements = image.Measurements.Split('|');
                    }
                    else
                    {
                        measurements = image.Measurements.Split(',');
                    }
                    StringBuilder details = new StringBuilder();
                    details.Append("Vertical CDR:       " + measurements[0]);
                    details.Append(delimiter);
                    details.Append("Min RIM Width:  " + measurements[4] + " mm");
                    details.Append(delimiter);
                    details.Append("Superior:             " + measurements[6] + " mm");
                    details.Append(delimiter);
                    details.Append("Inferior:               " + measurements[7] + " mm");
                    details.Append(delimiter);
                    details.Append("Nasal:                  " + measurements[8] + " mm");
                    details.Append(delimiter);
                    details.Append("Temporal:            " + measurements[9] + " mm");
                    return details;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Places the risk marker from the vertical CDR in field 0: up to 0.6 is left, above 0.6 up
        /// to 0.7 centre and above 0.7 right, so 0.65 gives centre. Empty measurements give left; a
        /// value of 0 or below, or one that does not convert, leaves the alignment unchanged.
        /// </summary>
        private void GetRiskAlignment(ImageDetails image)
        {
            try
            {
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    string[] measurements;
                    if (image.Measurements.Contains("|"))
                    {
                        measurements = image.Measurements.Split('|');
                    }
                    else
                    {
                        measurements = image.Measurements.Split(',');
                    }
                    double cdrValue = Convert.ToDouble(measurements[0]);
                    if (cdrValue > 0 && cdrValue <= 0.6)
                    {
                        image.RiskHAlignment = System.Windows.HorizontalAlignment.Left;
                    }
                    if (cdrValue > 0.6 && cdrValue <= 0.7)
                    {
                        image.RiskHAlignment = System.Windows.HorizontalAlignment.Center;
                    }
                    if (cdrValue > 0.7)
                    {
                        image.RiskHAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                }
                else
                {
                    image.RiskHAlignment = System.Windows.HorizontalAlignment.Left;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the whole measurement string as the percentage without splitting it, so "12" gives
        /// "Opacity:", then the delimiter, then "12%".
        /// </summary>
        private StringBuilder GetOpacity(ImageDetails image, string delimiter = "\n")
        {
            if ((!string.IsNullOrEmpty(image.Measurements)))
            {
                StringBuilder inst = new StringBuilder();
                inst.Append("Opacity:");
                inst.Append(delimiter);
                inst.Append(image.Measurements + "%");
                return inst;
            }
            else
            {
                return null;
            }
        }
        private StringBuilder GetChartData(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    string[] measurements;
                    if (image.Measurements.Contains("|"))
                    {
                        measurements = image.Measurements.Split('|');
                    }
                    else
                    {
                        measurements = image.Measurements.Split(',');
                    }
                    StringBuilder inst = new StringBuilder();
                    inst.Append("I:" + measurements[7]);
                    inst.Append(delimiter);
                    inst.Append("N:" + measurements[8]);
                    inst.Append(delimiter);
                    inst.Append("S:" + measurements[6]);
                    inst.Append(delimiter);
                    inst.Append("T:" + measurements[9]);
                    return inst;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Label and value pairs for fields 0 to 5, each label and value separated by the
        /// delimiter; with a space delimiter the text reads "V CDR  " then field 0, " Area CDR  "
        /// then field 1, and so on up to Max RIM.
        /// </summary>
        private StringBuilder GetAreaData(ImageDetails image, string delimiter = "\n")
        {
            try
            {
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    string[] measurements;
                    if (image.Measurements.Contains("|"))
                    {
                        measurements = image.Measurements.Split('|');
                    }
                    else
                    {
                        measurements = image.Measurements.Split(',');
                    }

                    StringBuilder area_data = new StringBuilder();
                    area_data.Append("V CDR ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[0]);
                    area_data.Append(delimiter);
                    area_data.Append("Area CDR ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[1]);
                    area_data.Append(delimiter);
                    area_data.Append("Disc Area ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[2]);
                    area_data.Append(delimiter);
                    area_data.Append("Cup Area ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[3]);
                    area_data.Append(delimiter);
                    area_data.Append("Min RIM ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[4]);
                    area_data.Append(delimiter);
                    area_data.Append("Max RIM ");
                    area_data.Append(delimiter);
                    area_data.Append(measurements[5]);
                    return area_data;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Builds a one-line annotation summary for up to the first four images. Fundus-family
        /// images give "n) " plus chart data, a comma and area data; anterior images give "n) "
        /// plus opacity; each entry is followed by 90 spaces. Other modes and images without
        /// measurements add nothing. n is the image position, so if image 2 is skipped the summary
        /// goes from 1) to 3).
        /// </summary>
        private void GetStdFourAnnotatons()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < 4 && i < ReportContent.MarkedImages.Count; i++)
            {
                ImageDetails image = ReportContent.MarkedImages[i];
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    switch (image.OperatingMode)
                    {
                        case ImageTypes.COLORFUNDUS:
                        case ImageTypes.ULTRA_WIDE_FLUORESCEIN:
                        case ImageTypes.FLUORESCEIN:
                        case ImageTypes.FUNDUS_MOSAIC:
                            builder.Append((i + 1).ToString() + ") ");
                            builder.Append(GetChartData(image, " ").ToString());
                            builder.Append(", ");
                            builder.Append(GetAreaData(image, " ").ToString());
                            // The 90 spaces separate consecutive entries in the single annotation
                            // string.
                            builder.Append(' ', 90);
                            break;
                        case ImageTypes.ANTERIOR:
                            builder.Append((i + 1).ToString() + ") ");
                            builder.Append(GetOpacity(image, " ").ToString());
                            builder.Append(' ', 90);
                            break;
                        case ImageTypes.LOWER_EYELID:
                        case ImageTypes.LLI:
                        case ImageTypes.MINISCUS:
                            break;
                        default:
                            break;
                    }
                }
            }
            // Annotations is replaced, not appended to, so a rebuild does not repeat entries.
            reportContent.Annotations = builder.ToString();
        }

        /// <summary>
        /// Same summary as GetStdFourAnnotatons, with the image count worked out up front as at
        /// most four, and zero when the list is null or empty.
        /// </summary>
        private void GetStdFourAnnotatons_Melterel()
        {
            int count = 0;
            if (reportContent.MarkedImages != null && reportContent.MarkedImages.Count != 0)
            {
                count = reportContent.MarkedImages.Count < 4 ? reportContent.MarkedImages.Count : 4;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                ImageDetails image = ReportContent.MarkedImages[i];
                if (!string.IsNullOrEmpty(image.Measurements))
                {
                    switch (image.OperatingMode)
                    {
                        case ImageTypes.COLORFUNDUS:
                        case ImageTypes.ULTRA_WIDE_FLUORESCEIN:
                        case ImageTypes.FLUORESCEIN:
                        case ImageTypes.FUNDUS_MOSAIC:
                            builder.Append((i + 1).ToString() + ") ");
                            builder.Append(GetChartData(image, " ").ToString());
                            builder.Append(", ");
                            builder.Append(GetAreaData(image, " ").ToString());
                            builder.Append(' ', 90);
                            break;
                        case ImageTypes.ANTERIOR:
                            builder.Append((i + 1).ToString() + ") ");
                            builder.Append(GetOpacity(image, " ").ToString());
                            builder.Append(' ', 90);
                            break;
                        case ImageTypes.LOWER_EYELID:
                        case ImageTypes.LLI:
                        case ImageTypes.MINISCUS:
                            break;
                        default:
                            break;
                    }
                }
            }
            reportContent.Annotations = builder.ToString();
        }
        /// <summary>
        /// Assembles the FixedDocument on the UI thread. It adds the first page from the template
        /// chosen by GetReportInfo, then the optional NHD image page, the additional image pages
        /// and the dry-eye extra pages, and finally sets the data context. Thumbnails must exist
        /// before CreatePages, which copies them into image elements. UpdateMarkedImagesForReport
        /// runs before GetReportInfo narrows MarkedImages, so the per-eye lists come from the full
        /// list.
        /// </summary>
        private void UpdateReport()
        {
            report = new FixedDocument();
            UpdateMarkedImagesForReport();
            int noOfPages;
            int index;
            // GetReportInfo also sets additionalSheet and imagesPerPage, which CreatePages reads.
            string reportLocation = GetReportInfo(out noOfPages, out index);
            using (FileStream fs = File.OpenRead(reportLocation))
            {
                // The base URI lets relative references in the template resolve against the
                // template's own path.
                ParserContext parseContext = new ParserContext { BaseUri = new Uri(reportLocation + Path.DirectorySeparatorChar) };
                PageContent pagecontent = XamlReader.Load(fs, parseContext) as PageContent;
                report.Pages.Add(pagecontent);
            }

            foreach (var item in reportContent.MarkedImages)
            {
                try
                {
                    // A failed thumbnail is logged and the loop carries on, so one missing image
                    // does not stop the report.
                    item.Thumbnail = GetBitmapImage(item);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Image not found", ex);
                }
            }
            if (template == "STANDARD_TWO_NHD" || template == "MONTAGE_NHD")
            {
                CreateImagesPageForNhd(template);
            }
            CreatePages(noOfPages, index);
            if (template == DryEyeA4Report)
            {
                CreateImagesPageForDryEye();
                CreateFindingPageForDryEye();
            }
            // The generation date uses local time, unlike the UTC fallback name in GetReportName.
            reportContent.GenerationDate = DateTime.Now.ToString("dd-MMM-yyyy hh:mm tt");
            report.DataContext = ReportContent;
        }

        /// <summary>
        /// Gets the bitmap image.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <returns>BitmapImage.</returns>
        private BitmapImage GetBitmapImage(ImageDetails img)
        {
            // Converts the stored bytes to a BitmapImage using the width and height that match the
            // image. Players other than NHD always use the standard capture size. NHD images use
            // the size chosen by ImgResolution, as in InitPresetImagesForMultipleResolution, and
            // an error there is logged and gives null.
            if (ImageBuffers.PlayerType != Products.DRALEREL_NHD)
            {
                return ImageUtil.ByteArrayToBitmapImage(img.BitMapImage, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
            }

            try
            {
                switch (img.ImgResolution)
                {
                    case "null":
                    case "5":
                    default:
                        return ImageUtil.ByteArrayToBitmapImage(img.BitMapImage, ImageBuffers.CaptureWidth, ImageBuffers.CaptureHeight);
                    case "20":
                        return ImageUtil.ByteArrayToBitmapImage(img.BitMapImage, ImageBuffers.CaptureWidthHighRes, ImageBuffers.CaptureHeightHighRes);
                    case "1":
                        return ImageUtil.ByteArrayToBitmapImage(img.BitMapImage, ImageBuffers.BufferOneMpWidthNhd, ImageBuffers.BufferOneMpHeightNhd);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Error in GetBitmapImage report screen ", ex);
                return null;
            }
        }

        /// <summary>
        /// Splits the marked images into per-eye lists on the report data: fundus-family images
        /// that are not alignment captures, LLI images, upper-lid and lower-lid eyelid images, and
        /// meniscus images. Deleted images are left out of every list, and laterality must already
        /// be OS or OD, as ProcessImages leaves it.
        /// </summary>
        private void UpdateMarkedImagesForReport()
        {
            reportContent.OSMarkedImages = reportContent.MarkedImages.FindAll(i => (i.OperatingMode == ImageTypes.COLORFUNDUS
                || i.OperatingMode == ImageTypes.ULTRA_WIDE_FLUORESCEIN || i.OperatingMode == ImageTypes.FLUORESCEIN
                || i.OperatingMode == ImageTypes.FUNDUS_MOSAIC)
                && !i.IsDeleted && i.Laterality == "OS" && i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN);
            reportContent.ODMarkedImages = reportContent.MarkedImages.FindAll(i => (i.OperatingMode == ImageTypes.COLORFUNDUS
                || i.OperatingMode == ImageTypes.ULTRA_WIDE_FLUORESCEIN || i.OperatingMode == ImageTypes.FLUORESCEIN
                || i.OperatingMode == ImageTypes.FUNDUS_MOSAIC)
                && !i.IsDeleted && i.Laterality == "OD" && i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN);
            reportContent.lliOSMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LLI
                && !i.IsDeleted && i.Laterality == "OS");
            reportContent.lliODMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LLI
                && !i.IsDeleted && i.Laterality == "OD");
            reportContent.MgaUpperLidOSMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LOWER_EYELID
                && i.Imagefocus == ImageAllignmentModes.UPPERLID
                && !i.IsDeleted && i.Laterality == "OS");
            reportContent.MgaUpperLidODMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LOWER_EYELID
                && i.Imagefocus == ImageAllignmentModes.UPPERLID
                && !i.IsDeleted && i.Laterality == "OD");
            reportContent.MgaLowerLidOSMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LOWER_EYELID
                && i.Imagefocus == ImageAllignmentModes.LOWERLID
                && !i.IsDeleted && i.Laterality == "OS");
            reportContent.MgaLowerLidODMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.LOWER_EYELID
                && i.Imagefocus == ImageAllignmentModes.LOWERLID
                && !i.IsDeleted && i.Laterality == "OD");
            reportContent.TmaOSMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.MINISCUS
                && !i.IsDeleted && i.Laterality == "OS");
            reportContent.TmaODMarkedImages = reportContent.MarkedImages.FindAll(i => i.OperatingMode == ImageTypes.MINISCUS
                && !i.IsDeleted && i.Laterality == "OD");
        }

        /// <summary>
        /// Adds the two dry-eye image pages only when at least one of the eight eyelid, meniscus or
        /// LLI lists is non-empty.
        /// </summary>
        private void CreateImagesPageForDryEye()
        {
            if (reportContent.MgaUpperLidODMarkedImages.Count > 0 || reportContent.MgaUpperLidOSMarkedImages.Count > 0 || reportContent.MgaLowerLidOSMarkedImages.Count > 0 || reportContent.MgaLowerLidODMarkedImages.Count > 0 || reportContent.TmaODMarkedImages.Count > 0 || reportContent.TmaOSMarkedImages.Count > 0 || reportContent.lliODMarkedImages.Count > 0 || reportContent.lliOSMarkedImages.Count > 0)
            {
                string reportLocation = templateLocation + "DryEyeA4ImagesReportP1.xaml";
                using (FileStream fs = File.OpenRead(reportLocation))
                {
                    ParserContext parseContext = new ParserContext { BaseUri = new Uri(reportLocation + Path.DirectorySeparatorChar) };
                    PageContent pagecontent = XamlReader.Load(fs, parseContext) as PageContent;
                    report.Pages.Add(pagecontent);
                }
                string reportLocation2 = templateLocation + "DryEyeA4ImagesReportP2.xaml";
                using (FileStream fs = File.OpenRead(reportLocation2))
                {
                    ParserContext parseContext = new ParserContext { BaseUri = new Uri(reportLocation2 + Path.DirectorySeparatorChar) };
                    PageContent pagecontent = XamlReader.Load(fs, parseContext) as PageContent;
                    report.Pages.Add(pagecontent);
                }
            }
        }
        /// <summary>
        /// Adds a text findings page when either eye has findings or there is a recommendation;
        /// only the empty string counts as absent, so a null value still adds the page.
        /// </summary>
        private void CreateFindingPageForDryEye()
        {
            if (reportContent.OsFindings != "" || reportContent.OdFindings != "" || reportContent.Recommendation != "")
            {
                string reportLocation = templateLocation + "TextA4Report.xaml";
                using (FileStream fs = File.OpenRead(reportLocation))
                {
                    ParserContext parseContext = new ParserContext { BaseUri = new Uri(reportLocation + Path.DirectorySeparatorChar) };
                    PageContent pagecontent = XamlReader.Load(fs, parseContext) as PageContent;
                    report.Pages.Add(pagecontent);
                }
            }
        }
        /// <summary>
        /// Adds the image page for the two NHD image templates; UpdateReport calls it only for
        /// those two, so a template path is set before the file is opened.
        /// </summary>
        private void CreateImagesPageForNhd(string template)
        {
            string reportLocation = string.Empty;
            if (template == "STANDARD_TWO_NHD")
            {
                reportLocation = templateLocation + "NhdTwoImagePortraitReport.xaml";
            }
            if (template == "MONTAGE_NHD")
            {
                reportLocation = templateLocation + "NhdMotageReport.xaml";
            }
            using (FileStream fs = File.OpenRead(reportLocation))
            {
                ParserContext parseContext = new ParserContext { BaseUri = new Uri(reportLocation + Path.DirectorySeparatorChar) };
                PageContent pagecontent = XamlReader.Load(fs, parseContext) as PageContent;
                report.Pages.Add(pagecontent);
            }
        }
        /// <summary>
        /// Applies the template's rules and returns the first-page template path. Most image
        /// templates narrow MarkedImages, restore the saved findings and append text annotations
        /// for the images on the first page. They also set index to the first image for the extra
        /// pages and count to the number of images left, plus imagesPerPage and additionalSheet.
        /// pages equals count for one image per page and count / 2 rounded up for two. For example,
        /// STANDARD_FOUR with 9 images gives count 5, index 4 and 3 pages.
        /// </summary>
        private string GetReportInfo(out int pages, out int index)
        {
            int count = 0;
            pages = 0;
            index = 0;
            string reportLocation = string.Empty;
            switch (template)
            {
                case "TEXT":
                    // TEXT keeps every non-alignment image for the extra pages, two per page
                    // starting from the first.
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN).ToList();
                    count = reportContent.MarkedImages.Count;
                    index = 0;
                    reportLocation = templateLocation + "TextA4Report.xaml";
                    additionalSheet = templateLocation + "MultiPageA4Report.xaml";
                    imagesPerPage = 2;
                    break;
                case "STANDARD_ONE":
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN).ToList();
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(1);
                    count = reportContent.MarkedImages.Count - 1;
                    index = 1;
                    reportLocation = templateLocation + "OneImageA4Report.xaml";
                    additionalSheet = templateLocation + "MultipageOneImageA4Report.xaml";
                    imagesPerPage = 1;
                    break;
                case "STANDARD_TWO":
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(2);
                    count = reportContent.MarkedImages.Count - 2;
                    index = 2;
                    imagesPerPage = 2;
                    reportLocation = templateLocation + "TwoImageA4Report.xaml";
                    additionalSheet = templateLocation + "MultiPageA4Report.xaml";
                    break;
                case "STANDARD_FOUR":
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(4);
                    count = reportContent.MarkedImages.Count - 4;
                    index = 4;
                    imagesPerPage = 2;
                    reportLocation = templateLocation + "FourImageA4Report.xaml";
                    GetStdFourAnnotatons();
                    additionalSheet = templateLocation + "MultiPageA4Report.xaml";
                    break;
                case "MELTEREL_STANDARD_FOUR":
                    try
                    {
                        // ImageSorting fixes the order first, so the first four places on the page
                        // follow its ranking; annotations come from at most four images and never
                        // from past the end of the list.
                        reportContent.MarkedImages = ImageSorting();
                        reportContent.OsFindings = OsFinding;
                        reportContent.OdFindings = OdFinding;
                        int imagecount = reportContent.MarkedImages.Count < 4 ? reportContent.MarkedImages.Count : 4;
                        TextAnnotationForAllReport(imagecount);
                        count = reportContent.MarkedImages.Count - 4;
                        index = imagecount;
                        imagesPerPage = 2;
                        reportLocation = templateLocation + "FourImageA4Report_MELTEREL.xaml";
                        GetStdFourAnnotatons_Melterel();
                        additionalSheet = templateLocation + "MultiPageA4Report_Melterel.xaml";
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Error while creating marked images for report for MELTEREL template", ex);
                    }
                    break;
                case "MONTAGE":
                    // Montage templates keep only alignment captures, the reverse of the filters
                    // above.
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode == CaptureModes.IMAGE_ALIGN).ToList();
                    count = reportContent.MarkedImages.Count - 1;
                    index = 1;
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(1);
                    // The landscape orientation is stored for the print ticket in PrintPdf.
                    printOrientation = PageOrientation.Landscape;
                    reportLocation = templateLocation + "MontageA4report.xaml";
                    additionalSheet = templateLocation + "MontageMultiPageA4Report.xaml";
                    imagesPerPage = 1;
                    break;
                case "LANDSCAPE_TWO":
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(2);
                    count = reportContent.MarkedImages.Count - 2;
                    index = 2;
                    imagesPerPage = 2;
                    printOrientation = PageOrientation.Landscape;
                    reportLocation = templateLocation + "LandscapeA4report.xaml";
                    additionalSheet = templateLocation + "LandscapeMultiPageA4Report.xaml";
                    break;
                // No annotations are appended here, and CreatePages also blanks annotation text
                // for this template.
                case "LANDSCAPE_FOUR":
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    count = reportContent.MarkedImages.Count - 4;
                    index = 4;
                    imagesPerPage = 2;
                    printOrientation = PageOrientation.Landscape;
                    GetStdFourAnnotatons();
                    reportLocation = templateLocation + "LandscapeFourImage.xaml";
                    additionalSheet = templateLocation + "LandscapeMultiPageA4Report.xaml";
                    break;
                // The glaucoma, dry-eye and NHD text templates set no count, so no extra pages
                // follow the first.
                case "GLAUCOMA_STANDARD_TWO":
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN).ToList();
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    reportLocation = templateLocation + "GlaucomaTwoImageA4Report.xaml";
                    break;
                case DryEyeA4Report:
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN).ToList();
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    reportLocation = templateLocation + "DryEyeA4Report.xaml";
                    break;
                case "TEXT_NHD":
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN).ToList();
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    reportLocation = templateLocation + "NhdTextPortraitReport.xaml";
                    break;
                case "STANDARD_TWO_NHD":
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(2);
                    count = reportContent.MarkedImages.Count - 2;
                    index = 2;
                    imagesPerPage = 2;
                    reportLocation = templateLocation + "NhdTextPortraitReport.xaml";
                    additionalSheet = templateLocation + "NhdTwoImageAdditionalPortraitReport.xaml";
                    break;
                case "MONTAGE_NHD":
                    reportContent.MarkedImages = reportContent.MarkedImages.FindAll(i => i.ImageCaptureMode == CaptureModes.IMAGE_ALIGN).ToList();
                    count = reportContent.MarkedImages.Count - 1;
                    index = 1;
                    reportContent.OsFindings = OsFinding;
                    reportContent.OdFindings = OdFinding;
                    TextAnnotationForAllReport(1);
                    printOrientation = PageOrientation.Landscape;
                    reportLocation = templateLocation + "NhdTextLandscapeReport.xaml";
                    additionalSheet = templateLocation + "MontageMultiPageA4Report.xaml";
                    imagesPerPage = 1;
                    break;
                default:
                    break;
            }
            // When fewer images exist than the first page holds, count is zero or negative, pages
            // takes that value and CreatePages adds no pages.
            if (count > 0 && imagesPerPage == 2)
            {
                pages = (int)Math.Ceiling(count / 2.0);
            }
            else
            {
                pages = count;
            }
            return reportLocation;
        }

        /// <summary>
        /// Orders the images for the four-image template. The first places go to the first HDR
        /// image of OD then OS, the first other non-IR fundus-family image of OD then OS, and the
        /// first non-IR anterior, lower-eyelid or external-eye image of OD then OS. Then come the
        /// remaining non-IR fundus images, all IR fundus images, the remaining non-IR
        /// anterior-family images and all IR anterior-family images, each group OD before OS. Only
        /// the first HDR image per eye is placed, and other modes and fundus alignment captures are
        /// left out. Fundus OD a and b, fundus OS c and anterior OD d give a, c, d, b.
        /// </summary>
        private List<ImageDetails> ImageSorting()
        {
            int place = 0;
            int total = 0;
            List<ImageDetails> lastODImages = null;
            List<ImageDetails> OD = null;
            List<ImageDetails> OS = null;
            List<ImageDetails> lastOSImages = null;
            List<ImageDetails> lastODIRImages = null;
            List<ImageDetails> lastOSIRImages = null;
            List<ImageDetails> IRODImages = null;
            List<ImageDetails> anteriorODIRImages = null;
            List<ImageDetails> anteriorOSIRImages = null;
            List<ImageDetails> ODIR = null;
            List<ImageDetails> OSIR = null;
            List<ImageDetails> lastODOSImages = null;
            List<ImageDetails> mediaBasedImages = new List<ImageDetails>();
            List<ImageDetails> markedImages = this.reportContent.MarkedImages;
            //FundusImages and bottom field
            lastODOSImages = markedImages.FindAll(i => i.ImageCaptureMode != CaptureModes.IMAGE_ALIGN && (i.OperatingMode == ImageTypes.ULTRA_WIDE_FLUORESCEIN || i.OperatingMode == ImageTypes.FUNDUS_MOSAIC || i.OperatingMode == ImageTypes.COLORFUNDUS || i.OperatingMode == ImageTypes.FLUORESCEIN || i.OperatingMode == ImageTypes.HDR)).OrderBy(x => x.Laterality).ToList();
            if (lastODOSImages != null && lastODOSImages.Count > 0)
            {
                OD = lastODOSImages.Where(x => x.Laterality == "OD" && !x.IsIR && x.OperatingMode == ImageTypes.HDR).ToList();
                OS = lastODOSImages.Where(x => x.Laterality == "OS" && !x.IsIR && x.OperatingMode == ImageTypes.HDR).ToList();
                if (OD != null && OD.Count > 0)
                {
                    mediaBasedImages.Insert(place, OD.FirstOrDefault());
                    place = place + 1;
                }
                if (OS != null && OS.Count > 0)
                {
                    mediaBasedImages.Insert(place, OS.FirstOrDefault());
                    place = place + 1;
                }
                lastODImages = lastODOSImages.Where(x => x.Laterality == "OD" && !x.IsIR && !(x.OperatingMode == ImageTypes.HDR)).ToList();
                lastOSImages = lastODOSImages.Where(x => x.Laterality == "OS" && !x.IsIR && !(x.OperatingMode == ImageTypes.HDR)).ToList();
                lastODIRImages = lastODOSImages.Where(x => x.Laterality == "OD" && x.IsIR).ToList();
                lastOSIRImages = lastODOSImages.Where(x => x.Laterality == "OS" && x.IsIR).ToList();
                if (lastODImages != null && lastODImages.Count > 0)
                {
                    mediaBasedImages.Insert(place, lastODImages.FirstOrDefault());
                    place = place + 1;
                }
                if (lastOSImages != null && lastOSImages.Count > 0)
                {
                    mediaBasedImages.Insert(place, lastOSImages.FirstOrDefault());
                    place = place + 1;
                }
            }
            //IRAnteriorImages and middle field
            IRODImages = markedImages.FindAll(i => (i.OperatingMode == ImageTypes.ANTERIOR || i.OperatingMode == ImageTypes.LOWER_EYELID || i.OperatingMode == ImageTypes.EXTERNAL_EYE)).OrderBy(x => x.Laterality).ToList();
            if (IRODImages != null && IRODImages.Count > 0)
            {
                ODIR = IRODImages.Where(x => x.Laterality == "OD" && !x.IsIR).ToList();
                OSIR = IRODImages.Where(x => x.Laterality == "OS" && !x.IsIR).ToList();
                anteriorODIRImages = IRODImages.Where(x => x.Laterality == "OD" && x.IsIR).ToList();
                anteriorOSIRImages = IRODImages.Where(x => x.Laterality == "OS" && x.IsIR).ToList();
                if (ODIR != null && ODIR.Count > 0)
                {
                    mediaBasedImages.Insert(place, ODIR.FirstOrDefault());
                    place = place + 1;
                }
                if (OSIR != null && OSIR.Count > 0)
                {
                    mediaBasedImages.Insert(place, OSIR.FirstOrDefault());
                    place = place + 1;
                }
            }
            // Each Insert in this method targets the current end of the list, so it appends.
            total = mediaBasedImages.Count;
            if (lastODImages != null && lastODImages.Count > 0)
            {
                // Starts at 1 because the first image of this group already took a leading place.
                for (int i = 1; i < lastODImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, lastODImages[i]);
                    total = total + 1;
                }
            }
            if (lastOSImages != null && lastOSImages.Count > 0)
            {
                for (int i = 1; i < lastOSImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, lastOSImages[i]);
                    total = total + 1;
                }
            }
            if (lastODIRImages != null && lastODIRImages.Count > 0)
            {
                // IR groups start at 0 because none of their images was placed earlier.
                for (int i = 0; i < lastODIRImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, lastODIRImages[i]);
                    total = total + 1;
                }
            }
            if (lastOSIRImages != null && lastOSIRImages.Count > 0)
            {
                for (int i = 0; i < lastOSIRImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, lastOSIRImages[i]);
                    total = total + 1;
                }
            }
            if (ODIR != null && ODIR.Count > 0)
            {
                for (int i = 1; i < ODIR.Count; i++)
                {
                    mediaBasedImages.Insert(total, ODIR[i]);
                    total = total + 1;
                }
            }
            if (OSIR != null && OSIR.Count > 0)
            {
                for (int i = 1; i < OSIR.Count; i++)
                {
                    mediaBasedImages.Insert(total, OSIR[i]);
                    total = total + 1;
                }
            }
            if (anteriorODIRImages != null && anteriorODIRImages.Count > 0)
            {
                for (int i = 0; i < anteriorODIRImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, anteriorODIRImages[i]);
                    total = total + 1;
                }
            }
            if (anteriorOSIRImages != null && anteriorOSIRImages.Count > 0)
            {
                for (int i = 0; i < anteriorOSIRImages.Count; i++)
                {
                    mediaBasedImages.Insert(total, anteriorOSIRImages[i]);
                    total = total + 1;
                }
            }
            return mediaBasedImages;
        }
        /// <summary>
        /// Adds pageCount pages from additionalSheet, starting at image index. Each sheet must
        /// contain, under the page's first Grid, a Grid named body1 holding a Grid named images1;
        /// Single throws if either is missing or repeated. With one image per page, the grid
        /// children are the image, laterality, measurement text, opacity text and annotations, in
        /// that order. With two, they are both images, both lateralities, the two measurement pairs
        /// and, when present, the two annotation blocks at 8 and 9.
        /// </summary>
        private void CreatePages(int pageCount, int index)
        {
            PageContent pc;
            string textAnnotations = Localizer.GetText("TEXT_ANNOTATIONS");
            for (int i = 0; i < pageCount; i++)
            {
                using (FileStream fs = File.OpenRead(additionalSheet))
                {
                    ParserContext parseContext = new ParserContext { BaseUri = new Uri(additionalSheet + Path.DirectorySeparatorChar) };
                    pc = XamlReader.Load(fs, parseContext) as PageContent;
                    Grid grid = pc.Child.Children.OfType<Grid>().First();
                    grid = grid.Children.OfType<Grid>().Single(child => child.Name == "body1");
                    grid = grid.Children.OfType<Grid>().Single(child => child.Name == "images1");

                    if (grid != null)
                    {
                        if (imagesPerPage == 1)
                        {
                            (grid.Children[0] as Image).Source = ReportContent.MarkedImages[index].Thumbnail;
                            TextBlock tb = grid.Children[1] as TextBlock;
                            tb.Text = ReportContent.MarkedImages[index].Laterality;


                            tb = grid.Children[2] as TextBlock;
                            tb.Text = ReportContent.MarkedImages[index]?.InstText?.ToString();
                            tb = grid.Children[3] as TextBlock;
                            tb.Text = ReportContent.MarkedImages[index]?.OpacityText?.ToString();
                            tb = grid.Children[4] as TextBlock;
                            // Annotations are lettered from 'a', character code 97, so two
                            // annotations read "a. " plus the first, then " b. " plus the second,
                            // after the localized heading. With none, the block keeps the
                            // template's own text.
                            if (ReportContent.MarkedImages[index]?.TextAnnotation?.Count > 0)
                            {
                                int asciiCode = 97;
                                textAnnotations = Localizer.GetText("TEXT_ANNOTATIONS");
                                for (int cnt = 0; cnt < ReportContent.MarkedImages[index]?.TextAnnotation.Count; cnt++)
                                {
                                    textAnnotations = textAnnotations + Convert.ToChar(asciiCode).ToString() + ". " + ReportContent.MarkedImages[index]?.TextAnnotation[cnt].Text + " ";
                                    asciiCode++;
                                }
                                tb.Text = textAnnotations;
                            }
                        }
                        else
                        {
                            (grid.Children[0] as Image).Source = ReportContent.MarkedImages[index].Thumbnail;
                            TextBlock tb = grid.Children[2] as TextBlock;

                            tb.Text = ReportContent.MarkedImages[index].Laterality;
                            tb = grid.Children[4] as TextBlock;
                            tb.Text = ReportContent.MarkedImages[index]?.InstText?.ToString();
                            tb = grid.Children[5] as TextBlock;
                            tb.Text = ReportContent.MarkedImages[index]?.OpacityText?.ToString();
                            // The annotation blocks are optional in the sheet, so the child count
                            // is checked before indexing them.
                            if (grid.Children.Count > 8)
                            {
                                tb = grid.Children[8] as TextBlock;
                                if (ReportContent.MarkedImages[index]?.TextAnnotation?.Count > 0)
                                {
                                    int asciiCode = 97;
                                    textAnnotations = Localizer.GetText("TEXT_ANNOTATIONS");
                                    for (int cnt = 0; cnt < ReportContent.MarkedImages[index]?.TextAnnotation.Count; cnt++)
                                    {
                                        textAnnotations = textAnnotations + Convert.ToChar(asciiCode).ToString() + ". " + ReportContent.MarkedImages[index]?.TextAnnotation[cnt].Text + " ";
                                        asciiCode++;
                                    }
                                    // This template shows no annotation text, as announced in
                                    // InitReport.
                                    if (template == "LANDSCAPE_FOUR")
                                    {
                                        tb.Text = "";
                                    }
                                    else
                                    {
                                        tb.Text = textAnnotations;
                                    }
                                }
                            }
                            // Moves to the second image of the pair, which is filled only if it
                            // exists; an odd count leaves the right slot of the last page as the
                            // template has it.
                            index = index + 1;
                            if (index < reportContent.MarkedImages.Count)
                            {
                                (grid.Children[1] as Image).Source = ReportContent.MarkedImages[index].Thumbnail;
                                tb = grid.Children[3] as TextBlock;
                                tb.Text = ReportContent.MarkedImages[index].Laterality;
                                tb = grid.Children[6] as TextBlock;
                                tb.Text = ReportContent.MarkedImages[index]?.InstText?.ToString();
                                tb = grid.Children[7] as TextBlock;
                                tb.Text = ReportContent.MarkedImages[index]?.OpacityText?.ToString();
                                if (grid.Children.Count > 9)
                                {
                                    tb = grid.Children[9] as TextBlock;
                                    if (ReportContent.MarkedImages[index]?.TextAnnotation?.Count > 0)
                                    {
                                        int asciiCode = 97;
                                        textAnnotations = Localizer.GetText("TEXT_ANNOTATIONS");
                                        for (int cnt = 0; cnt < ReportContent.MarkedImages[index]?.TextAnnotation.Count; cnt++)
                                        {
                                            textAnnotations = textAnnotations + Convert.ToChar(asciiCode).ToString() + ". " + ReportContent.MarkedImages[index]?.TextAnnotation[cnt].Text + " ";
                                            asciiCode++;
                                        }
                                        if (template == "LANDSCAPE_FOUR")
                                        {
                                            tb.Text = "";
                                        }
                                        else
                                        {
                                            tb.Text = textAnnotations;
                                        }
                                    }
                                }
                            }
                        }
                        // Advances past the image just placed, so a two-image page moves index by
                        // 2 in all.
                        index = index + 1;
                    }
                }
                report.Pages.Add(pc);
            }
        }
        /// <summary>
        /// Appends the text annotations of the first ImageCnt images to the findings of their eye,
        /// under one heading per eye. With one image the text is added bare; with more, each is
        /// prefixed by its position, so an OS annotation on image 1 and an OD one on image 2 give
        /// "1)" for OS and "2)" for OD. An ImageCnt larger than the list makes indexing throw. The
        /// catch logs it, and the findings keep their earlier values because they are assigned only
        /// after the loop.
        /// </summary>
        public void TextAnnotationForAllReport(int ImageCnt)
        {
            try
            {
                string OsMeasurements = "";
                string OdMeasurements = "";
                string OsTitle = "";
                string OdTitle = "";
                int slNo = 1;
                for (int ArrCnt = 0; ArrCnt < ImageCnt; ArrCnt++)
                {
                    if ((reportContent.MarkedImages[ArrCnt].Laterality == "OS" && string.IsNullOrEmpty(reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation) == false))
                    {
                        OsTitle = "\n" + Localizer.GetText("TEXT_ANNOTATIONS");

                        if (ImageCnt == 1)
                        {
                            OsMeasurements = OsMeasurements + reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation;
                        }
                        else
                        {
                            OsMeasurements = OsMeasurements + slNo.ToString() + ")" + reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation;
                        }
                    }
                    else if ((reportContent.MarkedImages[ArrCnt].Laterality == "OD" && string.IsNullOrEmpty(reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation) == false))
                    {
                        OdTitle = "\n" + Localizer.GetText("TEXT_ANNOTATIONS");
                        if (ImageCnt == 1)
                        {
                            OdMeasurements = OdMeasurements + reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation;
                        }
                        else
                        {
                            OdMeasurements = OdMeasurements + slNo.ToString() + ")" + reportContent.MarkedImages[ArrCnt].CompleteTextAnnotation;
                        }
                    }
                    // The number follows the image position whether or not that image had text.
                    slNo += 1;
                }
                // Heading and text are appended to the findings that GetReportInfo has just
                // restored.
                reportContent.OsFindings = reportContent.OsFindings + OsTitle + OsMeasurements;
                reportContent.OdFindings = reportContent.OdFindings + OdTitle + OdMeasurements;
            }
            catch (Exception ex)
            {
                Logger.LogError("Error while TextAnnotationForAllReport", ex);
            }
        }

        /// <summary>
        /// Maps "L" to "OS" and "R" to "OD", passes other values through unchanged and turns null
        /// or empty into an empty string.
        /// </summary>
        private string ConvertLateralityText(string laterality)
        {
            if (!string.IsNullOrEmpty(laterality))
            {
                if (laterality == "L")
                {
                    return "OS";
                }
                else if (laterality == "R")
                {
                    return "OD";
                }
                else
                {
                    return laterality;
                }
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}

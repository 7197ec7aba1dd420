/*
 * Backs a report settings screen. It loads the saved ReportTemplate through the settings
 * repository and lets the user edit the header text, the header and footer images, the save folder
 * and the report name format. It renders a preview FixedDocument from a XAML page template bound
 * to a ReportData object. Choosing a template in SelectedTemplate loads the matching XAML file and
 * records the page orientation that GeneratePdf later puts on the print ticket. BeginEdit
 * snapshots the template into oldReportTemplate, InTransaction compares the live template with
 * that snapshot, EndEdit saves and takes a new snapshot, and CancelEdit restores from it.
 */
using Dorvetec.Trinethra.Base;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Loging;
using Dorvetec.Trinethra.Repositories;
using Dorvetec.Trinethra.Repositories.Db;
using Dorvetec.Trinethra.Resources;
using Dorvetec.Trinethra.Resources.UiElements;
using Dorvetec.Trinethra.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using Telerik.Windows.Documents.Model;
using Window = System.Windows.Window;
using PageOrientation = System.Printing.PageOrientation;

namespace Dorvetec.Trinethra.VM.ViewModels.Settings
{
    public class ReportSettings : BaseViewModel
    {
        /// <summary>
        /// Source and sink of the stored ReportTemplate; EndEdit writes through it and then reads
        /// the saved copy back.
        /// </summary>
        private readonly ISettingsRepository settingsRepository = new SettingsRepository();
        
        private PrintDialog pd;
        private bool popupPreview;
        private bool footerVisibility = true;


        private string headerLeftImageSource;
        private string headerCenterImageSource;
        private string footerLeftImageSource;
        private bool headerVisibility = true;
        private bool enableControls = true;
        private ObservableCollection<string> templates;
        private string selectedTemplate;
        public RelayCommand BrowseCommand { get; set; }
        public RelayCommand PreviewCommand { get; set; }

        public RelayCommand<string> FooterImage { get; set; }
        public RelayCommand<string> HeaderImage { get; set; }
        public RelayCommand PDFGenerateCommand { get; set; }

        private RadDocument test;
        private string reportFileLocation;
        /// <summary>
        /// Snapshot taken by BeginEdit and EndEdit; InTransaction compares against it, and
        /// CancelEdit restores a clone of it.
        /// </summary>
        private ReportTemplate oldReportTemplate;
        private ReportTemplate reportTemplate;

        private string pDFLocation;

        private ObservableCollection<string> _reportNameFormats;

        private FixedDocument reportFixedDocument;
        /// <summary>
        /// Set by GetReport from the chosen template and copied onto the print ticket in
        /// GeneratePdf; it stays null until a template has been loaded.
        /// </summary>
        private PageOrientation? printOrientation;
        /// <summary>
        /// Preview window opened by PreviewHeaderandFooter; it is closed before a new one opens and
        /// whenever InTransaction is read.
        /// </summary>
        private PopupWindow dialog;

        public ObservableCollection<string> ReportNameFormats
        {
            get => _reportNameFormats;
            set { _reportNameFormats = value; }
        }

        public bool PopupPreview
        {
            get => popupPreview;
            set
            {
                popupPreview = value;
                OnPropertyChanged("PopupPreview");
            }
        }
        public FixedDocument ReportFixedDocument
        {
            get => reportFixedDocument;
            set
            {
                reportFixedDocument = value;
                OnPropertyChanged("ReportFixedDocument");
            }
        }
        /// <summary>
        /// The image and text source setters mirror each value into the matching ReportTemplate
        /// field, so the template that EndEdit saves carries the latest pick; when ReportTemplate
        /// is null, only the backing field changes.
        /// </summary>
        public string HeaderLeftImageSource
        {
            get => headerLeftImageSource;
            set
            {
                headerLeftImageSource = value;
                if (ReportTemplate != null)
                {
                    this.ReportTemplate.HeaderTextLeft = value;
                }

                OnPropertyChanged("HeaderLeftImageSource");
            }
        }

        public string HeaderCenterImageSource
        {
            get => headerCenterImageSource;
            set
            {
                headerCenterImageSource = value;
                if (ReportTemplate != null)
                {
                    this.ReportTemplate.HeaderTextCenter = this.headerCenterImageSource;
                }

                OnPropertyChanged("HeaderCenterImageSource");
            }
        }

        public string FooterLeftImageSource
        {
            get => footerLeftImageSource;
            set
            {
                footerLeftImageSource = value;
                if (ReportTemplate != null)
                {
                    this.ReportTemplate.FooterLeftText = value;
                }

                OnPropertyChanged("FooterLeftImageSource");
            }
        }

        public bool EnableControls
        {
            get => enableControls;
            set
            {
                enableControls = value;
                OnPropertyChanged("EnableControls");
            }
        }

        public string ReportFileLocation
        {
            get => reportFileLocation;
            set
            {
                reportFileLocation = value;
                OnPropertyChanged("ReportFileLocation");
            }
        }

        public bool HeaderVisibility
        {
            get => headerVisibility;
            set
            {
                headerVisibility = value;
                OnPropertyChanged("HeaderVisibility");
            }
        }

        public bool FooterVisibility
        {
            get => footerVisibility;
            set
            {
                footerVisibility = value;
                OnPropertyChanged("FooterVisibility");
            }
        }

        public string PDFLocation
        {
            get => pDFLocation;
            set
            {
                // Repeated assignments of the same value raise no notification.
                if (pDFLocation == value)
                {
                    return;
                }

                pDFLocation = value;
                OnPropertyChanged("PDFLocation");
            }
        }

        public ReportTemplate ReportTemplate
        {
            get => reportTemplate;
            set
            {
                reportTemplate = value;
                OnPropertyChanged("ReportTemplate");
            }
        }

        public RadDocument Test
        {
            get => test;
            set
            {
                test = value;
                OnPropertyChanged("Test");
            }
        }

        public ObservableCollection<string> Templates
        {
            get => templates;

            set
            {
                templates = value;
                OnPropertyChanged("Templates");
            }
        }
        /// <summary>
        /// A template name rebuilds the preview document through GetReport and enables the
        /// controls; null disables them and leaves ReportFixedDocument as it was.
        /// </summary>
        public string SelectedTemplate
        {
            get => selectedTemplate;
            set
            {
                selectedTemplate = value;
                if (selectedTemplate == null)
                {
                    EnableControls = false;
                }
                else
                {
                    ReportFixedDocument = GetReport(selectedTemplate);
                    EnableControls = true;
                }
                OnPropertyChanged("SelectedTemplate");
            }
        }

        /// <summary>
        /// Reading compares the live template with the BeginEdit snapshot. A changed non-empty
        /// header, footer or page type, or a changed password flag or report name, counts as
        /// pending; a text field cleared to null or empty does not. Reading also closes the preview
        /// window and, when changes are found, clears PopupPreview. Any exception is logged and
        /// reported as no change.
        /// </summary>
        public override bool InTransaction
        {
            get
            {
                try
                {
                    dialog?.Close();
                    if ((!string.IsNullOrEmpty(ReportTemplate.HeaderTextCenter) &&
                    !ReportTemplate.HeaderTextCenter.Equals(oldReportTemplate.HeaderTextCenter)) ||
                    (!string.IsNullOrEmpty(ReportTemplate.HeaderTextLeft) &&
                    !ReportTemplate.HeaderTextLeft.Equals(oldReportTemplate.HeaderTextLeft)) ||
                    (!string.IsNullOrEmpty(ReportTemplate.FooterLeftText) &&
                    !ReportTemplate.FooterLeftText.Equals(oldReportTemplate.FooterLeftText)) ||
                    (!string.IsNullOrEmpty(ReportTemplate.PageType) &&
                    !ReportTemplate.PageType.Equals(oldReportTemplate.PageType))
                    || !ReportTemplate.IsPasswordProtection.Equals(oldReportTemplate.IsPasswordProtection)
                    || !ReportTemplate.CustomReportName.Equals(oldReportTemplate.CustomReportName))
                    {
                        PopupPreview = false;
                        return true;
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    Logger.LogError("error exiting the data", ex);
                    return false;
                }
            }

            // Writes are ignored; the value is recomputed on every read.
            set { }
        }

        public ReportData ReportData { get; set; }

        public ReportSettings()
        {
            ReportNameFormats = new ObservableCollection<string>() { "MRN", "Patient Name", "Accession No." };
            // Montage players get only the Portrait template; other players also get Landscape.
            if (ImageBuffers.PlayerType == Products.Montage)
            {
                templates = new ObservableCollection<string>() { "Portrait" };
            }
            else
            {
                templates = new ObservableCollection<string>() { "Portrait", "Landscape" };
            }
            BrowseCommand = new RelayCommand(this.BrowseLocation);
            PreviewCommand = new RelayCommand(PreviewHeaderandFooter);
            HeaderImage = new RelayCommand<string>(HeaderImageSelection);
            FooterImage = new RelayCommand<string>(HeaderImageSelection);
            PDFGenerateCommand = new RelayCommand(GeneratePdf);
            // The saved template may be null. Copying its fields through the image source setters
            // writes the same values back into it and notifies the view.
            ReportTemplate = settingsRepository.GetSavedReportTemplates();
            if (ReportTemplate != null)
            {
                HeaderLeftImageSource = ReportTemplate.HeaderTextLeft;
                HeaderCenterImageSource = ReportTemplate.HeaderTextCenter;
                FooterLeftImageSource = ReportTemplate.FooterLeftText;
                ReportTemplate.ImageBackground = false;
            }
            else
            {
                ReportTemplate = new ReportTemplate();
            }
            // An unset report name defaults to the first format, "MRN".
            if (string.IsNullOrEmpty(ReportTemplate.CustomReportName) && ReportNameFormats != null)
            {
                ReportTemplate.CustomReportName = ReportNameFormats[0];
            }
            // The snapshot is taken after all defaults are applied, so they do not read as unsaved
            // changes.
            BeginEdit();
        }

        /// <summary>
        /// Maps the template name to a XAML page file under ReportTemplates in the application base
        /// directory and to a page orientation, loads the one PageContent, and binds it to a fresh
        /// ReportData. For example, "Landscape" loads MontageA4report.xaml and sets Landscape. Any
        /// other name leaves filepath empty, so File.OpenRead throws.
        /// </summary>
        private FixedDocument GetReport(string reportType)
        {


            var doc = new FixedDocument();
            string filepath = string.Empty;
            switch (reportType)
            {
                case "Portrait":
                    filepath = $"{AppDomain.CurrentDomain.BaseDirectory}ReportTemplates{System.IO.Path.DirectorySeparatorChar}TextA4Report.xaml";
                    printOrientation = PageOrientation.Portrait;
                    break;
                case "Landscape":
                    printOrientation = PageOrientation.Landscape;
                    filepath = $"{AppDomain.CurrentDomain.BaseDirectory}ReportTemplates{System.IO.Path.DirectorySeparatorChar}MontageA4report.xaml";
                    break;
            }
            using (FileStream stream1 = File.OpenRead(filepath))
            {
                // The BaseUri gives relative URIs inside the loaded XAML a location to resolve
                // against.
                ParserContext parserContext = new ParserContext
                {
                    BaseUri = new Uri($"{filepath}\\"),
                };
                var pageContent = XamlReader.Load(stream1, parserContext) as PageContent;
                doc.Pages.Add(pageContent);
            }
            // The same instance is kept in the public ReportData property and set as the
            // document's DataContext.
            ReportData = CreateReportData();
            doc.DataContext = ReportData;
            return doc;
        }

        /// <summary>
        /// Shared by the HeaderImage and FooterImage commands. The argument "footer" sends the
        /// chosen file to FooterLeftImageSource, and any other value sends it to
        /// HeaderCenterImageSource. FileName is cleared first, so a cancelled dialog leaves it
        /// empty and nothing changes.
        /// </summary>
        private void HeaderImageSelection(string obj)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = string.Empty;
            openFileDialog.DefaultExt = ".png";
            openFileDialog.Filter = "Image file (*.png,*.jpg) |*.png;*.jpg";
            openFileDialog.ShowDialog();

            if (!string.IsNullOrEmpty(openFileDialog.FileName) && obj == "footer")
            {
                FooterLeftImageSource = openFileDialog.FileName;
            }
            else if (!string.IsNullOrEmpty(openFileDialog.FileName))
            {
                HeaderCenterImageSource = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Fills fixed patient and findings values, current timestamps, the template's header and
        /// footer text, the header logo path and one thumbnail image for binding by the XAML page.
        /// </summary>
        public ReportData CreateReportData()
        {
            ReportData reportData = new ReportData
            {
                Mrn = "0001",
                FirstName = "John",
                LastName = "Doe",
                Dob = DateTime.Now.AddYears(-25),
                Gender = "Male",
                Age = 25,
                Email = "demo@mail.example",
                OdFindings = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s. strong message.",
                OsFindings = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s. strong message.",
                Recommendation = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s. strong message.",
                VisitDateTime = DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss tt"),
                BrandingLogo = "pack://application:,,,/Resources/Branding/FH_logo_32px.png",
                HeaderText = ReportTemplate.HeaderTextLeft,
                FooterText = ReportTemplate.FooterLeftText,
                HeaderLogo = HeaderCenterImageSource,
                GenerationDate = DateTime.Now.ToString("dd-MMM-yyyy hh:mm tt"),
                MarkedImages = new List<ImageDetails>()
            };
            // The image is read from Resources\DemoImages under the working directory; if the file
            // is absent, Image.FromFile throws and the exception propagates out of GetReport.
            reportData.MarkedImages.Add(new ImageDetails() { Thumbnail = ImageUtil.GetBitmapImageFromByteArray(getThumbNailData(FileHelper.GetWorkingDirectory() + "\\Resources\\DemoImages\\montage_TestImage1.jpg")) });
            return reportData;
        }
        /// <summary>
        /// Scales the image to a 181 by 120 thumbnail and returns it as JPEG bytes; the using
        /// blocks dispose both images.
        /// </summary>
        private Byte[] getThumbNailData(string imgPath)
        {
            using (System.Drawing.Image TempImage = System.Drawing.Image.FromFile(imgPath))
            {
                using (System.Drawing.Image ThumbNail = TempImage.GetThumbnailImage(181, 120, null, IntPtr.Zero))
                {
                    MemoryStream ms = new MemoryStream();
                    ThumbNail.Save(ms, ImageFormat.Jpeg);
                    return ms.ToArray();
                }
            }
        }

        private void PreviewHeaderandFooter()
        {
            // Clearing SelectedTemplate through its setter disables the controls, and the next two
            // lines drop the previous document and location, so the new preview window opens with
            // no template chosen.
            SelectedTemplate = null;
            ReportFixedDocument = null;
            PDFLocation = null;
            if (selectedTemplate == null)
            {
                EnableControls = false;
            }
            else
            {
                EnableControls = true;
            }
            // Only one preview window is kept open at a time.
            dialog?.Close();
            dialog = new PopupWindow(this, "preview")
            {
                Title = Localizer.GetText("PRINT_PREVIEW")
            };
            dialog.Show();
        }

        private void BrowseLocation()
        {

            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Only an OK result updates both the template's FileLocation and the bound
                // ReportFileLocation; a cancel leaves them unchanged.
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ReportTemplate.FileLocation = fbd.SelectedPath;
                    ReportFileLocation = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Prints ReportFixedDocument on borderless ISO A4 paper, using the orientation set by the
        /// last GetReport call. The document is sent only if the user confirms the print dialog.
        /// </summary>
        private void GeneratePdf()
        {
            pd = new PrintDialog();
            pd.PrintTicket.PageBorderless = PageBorderless.Borderless;
            pd.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
            pd.PrintTicket.PageOrientation = printOrientation;
            if (pd.ShowDialog() == true)
            {
                pd.PrintDocument(reportFixedDocument.DocumentPaginator, "Report");
            }
        }

        public override void BeginEdit()
        {
            // Cloning keeps the snapshot independent of later edits to ReportTemplate.
            oldReportTemplate = ReportTemplate.Clone();
        }

        public override void EndEdit()
        {
            // Saves under the "reportsetting" key, then reloads so the view shows what was stored.
            // A new snapshot is taken so that InTransaction reads false.
            this.settingsRepository.UpdateSettings<ReportTemplate>(ReportTemplate, "reportsetting");
            ReportTemplate = settingsRepository.GetSavedReportTemplates();
            oldReportTemplate = ReportTemplate.Clone();
        }

        public override void CancelEdit()
        {
            // Restores a clone, so further edits cannot alter the snapshot itself.
            this.ReportTemplate = oldReportTemplate.Clone();
            InTransaction = false;
        }
    }



}

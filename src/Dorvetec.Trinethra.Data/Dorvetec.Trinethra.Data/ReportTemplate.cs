/*
 * Describes a report layout: header and footer text for the left, center and right positions,
 * image locations, page type, a password option and an image count per page. Each of the six
 * positions has both a text property and an Is flag, and nothing here ties a flag to its text.
 */
namespace Dorvetec.Trinethra.Data
{
    public class ReportTemplate
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ReportTemplateID { get; set; }

        /// <summary>
        /// Template Name
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// Template Mode
        /// </summary>
        public string TemplateMode { get; set; }

        /// <summary>
        /// Header Space
        /// </summary>
        public bool HeaderSpace { get; set; }

        /// <summary>
        /// Header Center
        /// </summary>
        public string HeaderTextCenter { get; set; }

        /// <summary>
        /// Header Right
        /// </summary>
        public string HeaderTextRight { get; set; }

        /// <summary>
        /// Header Left
        /// </summary>
        public string HeaderTextLeft { get; set; }
        public string FooterLeftText { get; set; }
        public string FooterRightText { get; set; }
        public string FooterCenterText { get; set; }
        public string PageType { get; set; }
        public string FileLocation { get; set; }
        public string HeaderImageLocation { get; set; }
        public string FooterImageLocation { get; set; }
        public bool IsPasswordProtection { get; set; }
        public int ImagesinMultipage { get; set; }
        public bool ImageBackground { get; set; }

        public bool IsHeaderLeft { get; set; }
        public bool IsHeaderCenter { get; set; }
        public bool IsHeaderRight { get; set; }
        public bool IsFooterLeft { get; set; }
        public bool IsFooterCenter { get; set; }
        public bool IsFooterRight { get; set; }
        public string CustomReportName { get; set; }
        /// <summary>
        /// Every member is an int, bool or string, so this shallow copy shares nothing mutable and
        /// can be edited without changing the original.
        /// </summary>
        public ReportTemplate Clone() =>
           (ReportTemplate)MemberwiseClone();
    }
}

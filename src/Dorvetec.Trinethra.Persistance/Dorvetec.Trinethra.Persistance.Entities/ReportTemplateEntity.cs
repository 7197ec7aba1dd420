/*
 * Describes a report layout: header and footer texts in left, centre and right slots, each with a
 * matching Is flag, plus image locations, page type, password protection and images per page. None
 * of its strings carries a Column or StringLength attribute, so their type and length follow the
 * provider's default string mapping instead of the VARCHAR caps used elsewhere.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class ReportTemplateEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TemplateID { get; set; }
        public string TemplateName { get; set; }
        public string TemplateMode { get; set; }
        public bool HeaderSpace { get; set; }
        public string HeaderTextCenter { get; set; }
        public string HeaderTextRight { get; set; }
        public string HeaderTextLeft { get; set; }
        public string FooterLeftText { get; set; }
        public string FooterRightText { get; set; }
        public string FooterCenterText { get; set; }
        public String PageType { get; set; }
        public String FileStoredLocation { get; set; }
        public String HeaderImageLocation { get; set; }
        public String FooterImageLocation { get; set; }
        public bool IsPasswordProtection { get; set; }
        /// <summary>
        /// Plain int with no range check, so zero or a negative value is stored as given.
        /// </summary>
        public int ImagesinMultipage { get; set; }
        public bool ImageBackground { get; set; }
        public bool IsHeaderLeft { get; set; }
        public bool IsHeaderCenter { get; set; }
        public bool IsHeaderRight { get; set; }
        public bool IsFooterLeft { get; set; }
        public bool IsFooterCenter { get; set; }
        public bool IsFooterRight { get; set; }
        public string CustomReportName { get; set; }

    }

}

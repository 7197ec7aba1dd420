using Dorvetec.Trinethra.Base;
using System;
using System.Collections.Generic;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing active patient data.
    /// </summary>
    public class ActivePatient : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the unique identifier for the patient.
        /// </summary>
        public int PatientID { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the visit.
        /// </summary>
        public int VisitID { get; set; }

        /// <summary>
        /// Gets or sets the Medical Record Number (MRN) of the patient.
        /// </summary>
        public string MRN { get; set; }

        /// <summary>
        /// Gets or sets the first name of the patient.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name of the patient.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the full name of the patient.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the location of the patient's visit.
        /// </summary>
        public string VisitLocation { get; set; }

        /// <summary>
        /// Gets or sets the date of the patient's visit.
        /// </summary>
        public DateTime VisitDate { get; set; }

        /// <summary>
        /// Gets or sets the best focus value.
        /// </summary>
        public int BestFocus { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the image.
        /// </summary>
        public int ImageID { get; set; }

        /// <summary>
        /// Gets or sets the path of the image.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data has been imported.
        /// </summary>
        public bool IsImported { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the data was created.
        /// </summary>
        public DateTime DataCreated { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the data was last updated.
        /// </summary>
        public DateTime DataUpdated { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the user who created the data.
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the list of images associated with the patient.
        /// </summary>
        public IList<ImageDetails> ImageList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the patient is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the email address of the patient.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether AI is enabled for the patient.
        /// </summary>
        public bool IsAiEnabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the visit.
        /// </summary>
        public string VisitName { get; set; }
    }
}

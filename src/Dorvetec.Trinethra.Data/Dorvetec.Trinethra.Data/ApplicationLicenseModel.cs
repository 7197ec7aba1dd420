using System.Collections.Generic;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// Class for managing application license data.
    /// </summary>
    public class ApplicationLicenseModel
    {
        /// <summary>
        /// Gets or sets the status of the application.
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the operation was successful.
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// Gets or sets the message associated with the license.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets the license data.
        /// </summary>
        public ApplicationLicenseData data { get; set; }
    }

    /// <summary>
    /// Class for managing application license details.
    /// </summary>
    public class ApplicationLicenseData
    {
        /// <summary>
        /// Gets or sets the features licensed for the application.
        /// </summary>
        public LicensedFeatures LicensedFeatures { get; set; }

        /// <summary>
        /// Gets or sets the purchase order number.
        /// </summary>
        public string PoNumber { get; set; }

        /// <summary>
        /// Gets or sets the list of device IDs.
        /// </summary>
        public List<string> DeviceIds { get; set; }

        /// <summary>
        /// Gets or sets the list of device information.
        /// </summary>
        public List<DeviceInfo> DeviceInfo { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the license data.
        /// </summary>
        public string _id { get; set; }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the type of license.
        /// </summary>
        public string LicenseType { get; set; }

        /// <summary>
        /// Gets or sets the license mode.
        /// </summary>
        public string LicenseMode { get; set; }

        /// <summary>
        /// Gets or sets the number of devices licensed.
        /// </summary>
        public int NumberOfDevices { get; set; }

        /// <summary>
        /// Gets or sets the number of workstations licensed.
        /// </summary>
        public int NumberOfWorkStations { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the license was created.
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// Gets or sets the activation ID for the license.
        /// </summary>
        public string ActivationId { get; set; }

        /// <summary>
        /// Gets or sets the key for the licensed features.
        /// </summary>
        public string FeaturesKey { get; set; }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the creator of the license.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the status of the license.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the version of the license data.
        /// </summary>
        public int __v { get; set; }

        /// <summary>
        /// Gets or sets the country of the license holder.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets the customer's email.
        /// </summary>
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Gets or sets the customer's name.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets the hospital name.
        /// </summary>
        public string HospitalName { get; set; }

        /// <summary>
        /// Gets or sets the deactivation time for the license.
        /// </summary>
        public System.DateTime DeactivationTime { get; set; }
    }

    /// <summary>
    /// Class for managing device information.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Gets or sets the MAC address of the device.
        /// </summary>
        public string Mac { get; set; }

        /// <summary>
        /// Gets or sets the montage key.
        /// </summary>
        public string MontageKey { get; set; }

        /// <summary>
        /// Gets or sets the software version.
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the workstation ID.
        /// </summary>
        public string WorkstationID { get; set; }

        /// <summary>
        /// Gets or sets the status of the device.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the activation time for the device.
        /// </summary>
        public System.DateTime ActivationTime { get; set; }

        /// <summary>
        /// Gets or sets the deactivation time for the device.
        /// </summary>
        public System.DateTime DeactivationTime { get; set; }
    }

    /// <summary>
    /// Class for managing DICOM settings.
    /// </summary>
    public class Dicom
    {
        /// <summary>
        /// Gets or sets a value indicating whether DICOM is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for DICOM.
        /// </summary>
        public int LicenseDuration { get; set; }
    }

    /// <summary>
    /// Class for managing fluorescein settings.
    /// </summary>
    public class Fluorescein
    {
        /// <summary>
        /// Gets or sets a value indicating whether fluorescein is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for fluorescein.
        /// </summary>
        public int LicenseDuration { get; set; }
    }

    /// <summary>
    /// Class for managing image analysis tools settings.
    /// </summary>
    public class ImageAnalysisTools
    {
        /// <summary>
        /// Gets or sets a value indicating whether image analysis tools are enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for image analysis tools.
        /// </summary>
        public int LicenseDuration { get; set; }
    }

    /// <summary>
    /// Class for managing licensed features.
    /// </summary>
    public class LicensedFeatures
    {
        /// <summary>
        /// Gets or sets the default features licensed.
        /// </summary>
        public DefaultFeatures DefaultFeatures { get; set; }

        /// <summary>
        /// Gets or sets the telemedicine features licensed.
        /// </summary>
        public TeleMedicineFeatures TeleMedicineFeatures { get; set; }
    }

    /// <summary>
    /// Class for managing default features settings.
    /// </summary>
    public class DefaultFeatures
    {
        /// <summary>
        /// Gets or sets a value indicating whether default features are enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for default features.
        /// </summary>
        public int LicenseDuration { get; set; }

        /// <summary>
        /// Gets or sets the montage settings.
        /// </summary>
        public Montage Montage { get; set; }

        /// <summary>
        /// Gets or sets the image analysis tools settings.
        /// </summary>
        public ImageAnalysisTools ImageAnalysisTools { get; set; }

        /// <summary>
        /// Gets or sets the AI grading settings.
        /// </summary>
        public AIGrading AIGrading { get; set; }

        /// <summary>
        /// Gets or sets the AI diagnosis settings.
        /// </summary>
        public AIDiagnosis AIDiagnosis { get; set; }

        /// <summary>
        /// Gets or sets the DICOM settings.
        /// </summary>
        public Dicom Dicom { get; set; }

        /// <summary>
        /// Gets or sets the fluorescein settings.
        /// </summary>
        public Fluorescein Fluorescein { get; set; }
    }

    /// <summary>
    /// Class for managing telemedicine features settings.
    /// </summary>
    public class TeleMedicineFeatures
    {
        /// <summary>
        /// Gets or sets a value indicating whether telemedicine features are enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for telemedicine features.
        /// </summary>
        public int LicenseDuration { get; set; }

        /// <summary>
        /// Gets or sets the montage settings.
        /// </summary>
        public Montage Montage { get; set; }
    }

    /// <summary>
    /// Class for managing montage settings.
    /// </summary>
    public class Montage
    {
        /// <summary>
        /// Gets or sets a value indicating whether montage is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the list of montage keys.
        /// </summary>
        public List<object> MontageKeys { get; set; }

        /// <summary>
        /// Gets or sets the license duration for montage.
        /// </summary>
        public int LicenseDuration { get; set; }
    }

    /// <summary>
    /// Class for managing AI diagnosis settings.
    /// </summary>
    public class AIDiagnosis
    {
        /// <summary>
        /// Gets or sets a value indicating whether AI diagnosis is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for AI diagnosis.
        /// </summary>
        public int LicenseDuration { get; set; }
    }

    /// <summary>
    /// Class for managing AI grading settings.
    /// </summary>
    public class AIGrading
    {
        /// <summary>
        /// Gets or sets a value indicating whether AI grading is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the license duration for AI grading.
        /// </summary>
        public int LicenseDuration { get; set; }
    }
}

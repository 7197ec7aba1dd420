/*
 * Declares image operations beyond the generic IRepository members: detail and quality updates,
 * imager and advanced settings, and device registration and health.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IImageRepository : IRepository<ImageDetails>
    {
        void AddImageDetails(int imageId, ImageDetailsExtended imageDetails);
        ImageDetails Get(int id);
        /// <summary>
        /// A path equal to a visit's VisitLocation yields that visit's images; otherwise the
        /// folder's image files are listed directly.
        /// </summary>
        IEnumerable<ImageDetails> GetAll(string visitPath);
        int UpdateImageQualityData(ImageDetails image);
        ImagerSettings GetImageSettings();
        AdvancedSettingsModel GetAdvancedSettings();
        List<ImageDetails> GetImageDetails(int visitID);
        int AddOrUpdateDeviceDetails(DeviceModel DeviceInfo);
        void UpdateDeviceHealth(int deviceID, DeviceHealthModel deviceHealth);
    }
}

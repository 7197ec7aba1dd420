using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories.Db
{
    /// <summary>
    /// Images of a visit named by its folder.
    /// </summary>
    public partial class ImageRepository
    {
        private static readonly string[] ImageExtensions = { ".jpeg", ".jpg", ".png", ".bmp" };

        /// <summary>
        /// A folder that is no visit's (the OEM launch's) holds its captures as files: newest first, each with its name and
        /// the laterality <see cref="Add"/> stored for it, else the letter the OEM history's rename puts at the name's sixth place.
        /// Thumbnails (names holding "_TN") and files whose row is deleted are left out; a file with a row has its ImageId and
        /// VisitId, one with none has ImageId 0, the OEM patient's latest image.
        /// </summary>
        public IEnumerable<ImageDetails> GetAll(string visitPath)
        {
            var visit = context.PatientVisits.Where(v => v.VisitLocation == visitPath).FirstOrDefault();
            if (visit != null)
            {
                return GetAll(visit.VisitID);
            }
            if (!Directory.Exists(visitPath))
            {
                return new List<ImageDetails>();
            }
            var files = new DirectoryInfo(visitPath).GetFiles();
            var paths = files.Select(f => f.FullName).ToList();
            var records = context.Images.Where(i => paths.Contains(i.ImagePath)).ToList();
            return files.Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()) && !f.Name.Contains("_TN")
                    && !records.Any(i => i.ImagePath == f.FullName && i.IsDeleted))
                .OrderByDescending(f => f.LastWriteTime)
                .Select(f =>
                {
                    var record = records.FirstOrDefault(i => i.ImagePath == f.FullName);
                    var letter = f.Name.Length > 5 ? f.Name.Substring(5, 1) : null;
                    return new ImageDetails
                    {
                        ImageId = record != null ? record.ImageID : 0,
                        VisitId = record != null ? record.VisitID : 0,
                        FilePath = f.FullName,
                        ImageName = f.Name,
                        Laterality = record != null ? record.Laterality : (letter == "L" || letter == "R" ? letter : null),
                        OperatingMode = record != null ? record.ImageType : default(ImageTypes),
                        ImageCaptureMode = record != null ? record.ImageCaptureMode : default(CaptureModes),
                        Thumbnail = ImageUtil.GetThumbnail(f.FullName)
                    };
                }).ToList();
        }
    }
}

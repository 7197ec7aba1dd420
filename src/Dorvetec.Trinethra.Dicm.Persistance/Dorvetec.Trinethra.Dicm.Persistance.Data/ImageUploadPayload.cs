/*
 * Carries one image for upload: its raw bytes, together with the device code, offline case id,
 * manual MRN, zone, laterality and file name.
 */
namespace Dorvetec.Trinethra.Dicm.Persistance.Data
{
    public class ImageUploadPayload
    {
        public byte[] rawData { get; set; }
        public string deviceCode { get; set; }
        public string offlineCaseId { get; set; }
        public string manualMrn { get; set; }
        public string zone { get; set; }
        public string laterality { get; set; }
        public string fileName { get; set; }
    }
}

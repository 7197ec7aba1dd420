/*
 * Holds the discarded upgrade version stored in the JsonDiscard file.
 */
namespace Dorvetec.Trinethra.Com
{
    class JSONDiscardedVersions
    {
        public string discardVersion { get; set; } 
    }
}

namespace MWLMPPS.Pellucid.Extensions
{
    /// <summary>
    /// Namespace of the Pellucid extensions; GetSetDicomTags imports it and calls nothing from it
    /// </summary>
    internal static class PellucidExtensions
    {
    }
}

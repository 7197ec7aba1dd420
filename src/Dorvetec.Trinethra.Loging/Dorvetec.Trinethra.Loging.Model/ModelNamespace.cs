namespace Dorvetec.Trinethra.Loging.Model
{
    /// <summary>
    /// The log models' namespace, which the spooler imports. It holds no model: nothing reads or writes one.
    /// </summary>
    internal static class ModelNamespace
    {
    }
}

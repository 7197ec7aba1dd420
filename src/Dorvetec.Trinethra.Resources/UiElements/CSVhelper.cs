namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// CSV helper of the settings screens; the tele-mode settings hold one and call nothing on it.
    /// </summary>
    public class CSVhelper
    {
    }
}

namespace Dorvetec.Trinethra.UI.BIO.UserControls
{
    /// <summary>
    /// The live imaging screen as its view model sees it: gives the keyboard focus back to the screen's controls.
    /// </summary>
    public interface IImageScreen
    {
        void FocusUserControl();
    }
}

namespace Dorvetec.Trinethra.Resources.UiElements
{
    /// <summary>
    /// Answers of DesktopAlertHelper.ShowRadConfirmWindow: its first button, its second, or the window closed.
    /// </summary>
    public enum CustomDialogResult
    {
        OkOrYes = 0,
        NoOrCancel = 1,
        Closed = 2
    }
}

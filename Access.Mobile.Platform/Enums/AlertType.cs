/*
 * Distinguishes a simple alert from a confirmation dialog.
 */
namespace Access.Mobile.Platform.Enums
{
    public enum AlertType
    {
        Alert,
        ConfirmationDialog
    }
}

/*
 * Device form factor: Unknown is the default zero value, then Phone and Tablet.
 */
namespace Access.Mobile.Platform.Abstractions.Enums
{
    public enum DeviceIdiom
    {
        Unknown,
        Phone,
        Tablet
    }
}

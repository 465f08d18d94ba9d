/*
 * NoConnection shares Error's value, so the two compare equal.
 */
namespace Plugin.App.Enums
{
    public enum PayStatus
    {
        NotPaid,
        Paid,
        Cancelled,
        Error,
        NoConnection = Error
    }
}

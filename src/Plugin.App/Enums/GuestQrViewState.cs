/*
 * States of the guest QR screen: waiting, paid or cancelled.
 */
namespace Plugin.App.Enums
{
    public enum GuestQrViewState
    {
        Wait,
        Paid,
        Cancel
    }
}

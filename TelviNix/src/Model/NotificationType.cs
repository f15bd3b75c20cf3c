/*
 * Check-in and check-out notification kinds, fixed to the values 2 and 3.
 */
namespace TelviNix.Model
{
    public enum NotificationType
    {
        checkin = 2,
        checkout = 3
    }
}

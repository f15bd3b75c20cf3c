/*
 * Three user-check outcomes, Ok, Ko and NoUserInDb, numbered 0 to 2 by default.
 */
namespace TelviNix.Utility
{
    public enum checkUserResult
    {
        Ok,
        Ko,
        NoUserInDb
    }
}

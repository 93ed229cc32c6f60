/*
 * Actions the lock service can carry out once a lock triggers.
 */
namespace DrateLor.Common
{
    public enum LockActionType
    {
        ScreenLock,
        ScreenSaver,
        Hibernate,
        Sleep,
    }
}

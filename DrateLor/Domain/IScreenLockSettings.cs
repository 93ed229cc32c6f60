/*
 * Stored delay and lock action; ScreenLockService reads and writes through to them on each access.
 */
using DrateLor.Common;

namespace DrateLor.Domain
{
    public interface IScreenLockSettings
    {
        int DelayedLockInSec { get; set; }
        LockActionType LockAction { get; set; }
    }
}

/*
 * Carries out one LockActionType; ScreenLockService calls it unless the run is cancelled.
 */
using DrateLor.Common;

namespace DrateLor.Domain
{
    public interface IScreenLockAction
    {
        void Invoke(LockActionType action);
    }
}

/*
 * Countdown event signature: true opens the countdown dialog, false closes it.
 */
namespace DrateLor.Domain
{
    public delegate void ShowCountdownHandler(bool show);
}

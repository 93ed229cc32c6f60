/*
 * Empty marker sent by CountdownDialog when the lock action should run.
 */
namespace DrateLor.Presentation.Messages
{
    public class LockMessage { }
}

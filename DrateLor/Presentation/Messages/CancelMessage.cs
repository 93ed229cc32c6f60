/*
 * Empty marker sent by CountdownDialog when the countdown is cancelled.
 */
namespace DrateLor.Presentation.Messages
{
    public class CancelMessage { }
}

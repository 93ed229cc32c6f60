/*
 * Error report signature; unrecoverable true makes MainViewModel shut the application down.
 */
namespace DrateLor.Domain
{
    public delegate void ReportErrorHandler(string message, bool unrecoverable);
}

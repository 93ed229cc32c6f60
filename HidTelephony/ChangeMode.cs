/// <summary>
/// The mode carried by a ModeEventArgs.
/// </summary>
internal enum ChangeMode
{
}

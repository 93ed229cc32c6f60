using System;
/// <summary>
/// How StringResources was first invoked; its static constructor sets the bits.
/// </summary>
[Flags]
internal enum ModuleFlags
{
}

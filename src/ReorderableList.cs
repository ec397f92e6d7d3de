/// <summary>
/// Generic class with no members, visible only inside its assembly.
/// </summary>
internal class ReorderableList<T>
{
}

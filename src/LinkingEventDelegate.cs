/// <summary>
/// A callback type with no arguments and no return value.
/// </summary>
public delegate void LinkingEventDelegate();

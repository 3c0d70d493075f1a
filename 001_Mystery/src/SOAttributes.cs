using System;

/// <summary>
/// Marks a field as run-time state that a settings snapshot leaves out.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SOIgnoreAttribute : Attribute { }

/// <summary>
/// Marks a field that a settings snapshot takes in.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class SOIncludeAttribute : Attribute { }

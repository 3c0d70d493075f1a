using UnityEngine;

/// <summary>
/// Marks a bool field that the inspector draws as a button calling the named method.
/// </summary>
public class InspectorButtonAttribute : PropertyAttribute {
    public readonly string MethodName;

    public InspectorButtonAttribute(string methodName) {
        MethodName = methodName;
    }
}

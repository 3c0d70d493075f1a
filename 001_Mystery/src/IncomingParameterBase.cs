using UnityEngine;

#region STRUCTS
/// <summary>
/// Sources is a single string; the code does not show how it splits into several toggles.
/// </summary>
[System.Serializable]
public struct CarDaliSettings
{
    public bool active;
    public string sources; // things that should toggle the group
    public float radius;
    public float maxRadius;
    /// <summary>
    /// Beats is counted musically, not in frames or seconds.
    /// </summary>
    public int beats; //how many beats until you need another one
    public bool randomiseRotation;
    public Vector3 rotationRange;
    public bool randomiseScale;
    public Vector3 scaleRange;
    public float scaleTime;
    public Vector3 flightRotation;
}

[System.Serializable]
public struct CarHoopSettings
{
    public bool active;
    public string sources; // these should tell the visualiser instances of the group to despawn
    public int beats; //how many beats until you need another one
    public Vector3 hoopScale; //the starting scale of this hoop
}


#endregion

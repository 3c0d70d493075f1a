/// <summary>
/// The kind of a track section: one straight exit, or left and right exits at ±45°.
/// </summary>
[System.Serializable]
public enum WorldSectionType { Straight, Junction }

/// <summary>
/// The exit taken from a section: Left is a junction's sections[0], Right its sections[1], Straight
/// a straight's only exit.
/// </summary>
public enum PathChoice { Straight, Left, Right }

/// <summary>
/// The waypoint path the camera follows through the current section.
/// </summary>
public enum WorldSteerDirection { Straight, Left, Right }

/// <summary>
/// Mesh ID enums: Bonobo has a single group starting at 1, and Tortanor numbers 28 meshes in order
/// from 0 to 27.
/// </summary>
public enum MeshID_Bonobo
{
    Group1 = 1,
}

public enum MeshID_Tortanor
{
    /// <summary>
    /// Values run 0 to 27 without gaps, so they can be used as a zero-based index.
    /// </summary>
    Cave_Color = 0,
    HangClusters = 1,
    HangClusterBuds = 2,
    FungusSideBody = 3,
    FungusSideCuts = 4,
    FungusSmall = 5,
    FungusBigBody = 6,
    FungusBigLump = 7,
    SporeInner = 8,
    SporeInner2 = 9,
    SporeOuter1 = 10,
    SporeOuter2 = 11,
    WillowStem = 12,
    WillowBud = 13,
    CoralOutside = 14,
    CoralInside = 15,
    CoralCuts = 16,
    CoralCore = 17,
    PodGroundOutside = 18,
    PodGroundInside = 19,
    PodGroundCuts = 20,
    PodHangOutside = 21,
    PodHangInside = 22,
    PodHangCuts = 23,
    Tentacles = 24,
    HangVineBody = 25,
    HangVineIcicleChunk = 26,
    HangVineIcicle = 27,
}

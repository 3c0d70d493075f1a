/*
 * Defines the formation shapes and a serializable set of seven float levels, one for each named
 * instrument.
 */
using MonsterLove.StateMachine;
using UnityEngine;

public enum BonoboFormationType { Grid, Wing, Cylinder, RandomSplodge, Sphere }

[System.Serializable]
public struct BonoboInstrumentVolume
{
    public float jupiter;
    public float bass;
    public float piano;
    public float bells;
    public float drums;
    public float oberheim;
    public float harps;
}

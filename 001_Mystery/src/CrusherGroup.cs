/*
 * Holds references to two piston GameObjects and a container GameObject.
 */
using UnityEngine;

public struct CrusherGroup
{
    public GameObject pistonA;
    public GameObject pistonB;
    public GameObject container;
}

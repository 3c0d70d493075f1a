/*
 * Stores a named value's latest float alongside a list of float history.
 */
using System.Collections.Generic;

[System.Serializable]
public struct HeavyMessageHistory
{
    public string name;
    public float lastValue;
    public List<float> history;
}

/*
 * Holds seven fixed float markers running from 0.0 to 0.6 in steps of 0.1.
 */
using UnityEngine;

public class BonoboData {
    public const float Intro  = 0.0f;
    public const float State1 = 0.1f;
    public const float State2 = 0.2f;
    public const float State3 = 0.3f;
    public const float State4 = 0.4f;
    public const float State5 = 0.5f;
    public const float StateLoop = 0.6f;
}

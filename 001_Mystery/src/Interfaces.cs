/*
 * Contracts for greeble surfaces, ring visibility, ray listeners and stage controllers.
 */
using MonsterLove.Data;
using UnityEngine;

public interface IGreebleSurface
{
    float GetMaxZ();
    float GetY();
    float EvaluateHeight(float x, float z);
    Vector3 EvaluateNormal(float x, float z);
    float GetFront();
    float GetBack();
}

public interface ITortanorRingVisible
{
    PropertyStore<bool> RingVisible { get; }
}

public interface IRayListener
{
    void OnRayUpdated(Ray ray);
    bool ShowLaserPointer { get; }
}

public interface IStageController
{
    /// <summary>
    /// Enter and Update both return a float, while Exit returns nothing.
    /// </summary>
    float Stage_Enter();
    float Stage_Update();
    void Stage_Exit();
    void SetActiveStageController(bool val);
    void OnHeavyMessage(string name, float value);
}

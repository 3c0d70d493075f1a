/*
 * Holds observable state for the stillness views as property stores that views bind to. It passes
 * animation events and respawn requests from those views straight to the stillness controller.
 */
using MonsterLove.Data;
using UnityEngine;

public class TortanorStillnessVModel : MonoBehaviour
{
    public TortanorStillnessController controller;

    public PropertyStore<bool> visible = new PropertyStore<bool>(false);

    public PropertyStore<string> text = new PropertyStore<string>(string.Empty);

    public PropertyStore<bool> showTarget = new PropertyStore<bool>(false);

    /// <summary>
    /// Starts at 1, which TortanorStillnessTarget maps to a fully transparent ring.
    /// </summary>
    public PropertyStore<float> movement = new PropertyStore<float>(1f);

    public PropertyStore<bool> glow = new PropertyStore<bool>(false);

    public PropertyStore<Vector3> textPosition = new PropertyStore<Vector3>(Vector3.zero);

    public PropertyStore<TortanorStillnessController.States> state = new PropertyStore<TortanorStillnessController.States>();

    public void SetState(TortanorStillnessController.States newState)
    {
        state.Value = newState;
    }

    public void SetActiveComplete()
    {
        controller.ActiveAnim_SetComplete();
    }

    internal void SetSpawnComplete()
    {
        controller.SpawnAnim_SetComplete();
    }

    public void RequestRespawn()
    {
        controller.SetRespawn();
    }
    
    public void SetRespawnComplete()
    {
        controller.RespawnAnim_SetComplete();
    }

    public void Update()
    {

    }
}

/*
 * Raises Stay once per frame while the child trigger is Selected. The trigger's state binding
 * enables and disables this component, and that gates Update.
 */
using UnityEngine;

using System;

public class TortanorGaze : MonoBehaviour
{
    TortanorTrigger trigger;

    public event Action Stay;

    void Awake()
    {
        trigger = GetComponentInChildren<TortanorTrigger>();
        trigger.state.Bind(OnStateChanged);
    }

    void OnStateChanged(TortanorTrigger.States state)
    {
        this.enabled = state == TortanorTrigger.States.Selected;
    }

    void Update()
    {
        Stay.Dispatch();
    }
}

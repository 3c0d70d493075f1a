/*
 * Adds nothing to ComponentMonitorBase; it is a concrete subclass.
 */
using Mystery.Graphing;
using UnityEngine;

namespace Mystery.Graphing
{
    public class ComponentMonitor : ComponentMonitorBase
    {

    }
}

// Stand-in for CurvedUI: the input module's custom controller ray and button, which the project
// sets each frame for the curved canvases.
using UnityEngine;

public class CurvedUIInputModule : MonoBehaviour {
    public static Ray CustomControllerRay { get; set; }
    public static bool CustromControllerButtonDown { get; set; }

    static CurvedUIInputModule() {
        UnityEngine.StandIn.World.ResetStatics += () => { CustomControllerRay = default; CustromControllerButtonDown = false; };
    }
}

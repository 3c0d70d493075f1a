// Stand-in for CurvedUI: the input module's custom controller ray and button, which the project
// sets each frame, routed to the UI. The module sits on the scene's event system object; after the
// controller has handed out its ray, the first collider the ray hits leads to the nearest object at
// or above it with an active pointer handler, which gets enter and exit as the target changes and
// down while the button is down.
using UnityEngine;
using UnityEngine.EventSystems;

public class CurvedUIInputModule : MonoBehaviour {
    public static Ray CustomControllerRay { get; set; }
    public static bool CustromControllerButtonDown { get; set; }

    GameObject target;

    static CurvedUIInputModule() {
        UnityEngine.StandIn.World.ResetStatics += () => { CustomControllerRay = default; CustromControllerButtonDown = false; };
    }

    void LateUpdate() {
        GameObject hitTarget = null;
        if (Physics.Raycast(CustomControllerRay, out RaycastHit hit))
            for (Transform t = hit.collider.transform; t != null && hitTarget == null; t = t.parent)
                foreach (IEventSystemHandler handler in t.GetComponents<IEventSystemHandler>())
                    if (((Behaviour)handler).isActiveAndEnabled) hitTarget = t.gameObject;

        var eventData = new PointerEventData(GetComponent<EventSystem>());
        if (hitTarget != target) {
            if (target != null) foreach (IPointerExitHandler handler in target.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(eventData);
            target = hitTarget;
            if (target != null) foreach (IPointerEnterHandler handler in target.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(eventData);
        }
        if (CustromControllerButtonDown && target != null)
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(eventData);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton that creates, tracks and destroys flames; Instance is null before Awake and
/// after destruction.
/// </summary>
public class TortanorFlameManager : MonoBehaviour {
  private static TortanorFlameManager _instance;
  public static TortanorFlameManager Instance {
    get { return _instance; }
  }

  public TortanorModel model;
  public TortanorManager manager;
  public TortanorStillnessController controller;
  public GameObject flamePrefab;
  public TortanorStillnessVModel viewModel;
  public List<TortanorFlame> flames;

  public bool allowRespawn = true;

  private void Awake() {
    _instance = this;
    flames = new List<TortanorFlame>();
  }

  private void OnDestroy() {
    _instance = null;
  }

  // i don't like this, but don't feel like hooking up state
  private void Update() {
    // Respawns a flame only in chapter mode, with the controller in Idle and progress below 1,
    // while no flame exists and respawn is allowed.
    if (manager.IsInChapterMode && controller.state.Value == TortanorStillnessController.States.Idle && model.progress.Value < 1f) {
      if (flames.Count < 1 && allowRespawn) {
        viewModel.RequestRespawn();
      }
    }
  }

  public TortanorFlame GetFlame(Vector3 position) {
    GameObject flameInst = GameObject.Instantiate<GameObject>(flamePrefab, position, Quaternion.identity);
    TortanorFlame flame = flameInst.GetComponent<TortanorFlame>();
    flames.Add(flame);
    return flame;
  }

  /// <summary>
  /// Removing the flame from the list first lets the respawn check in Update see zero flames.
  /// </summary>
  public void DisposeFlame(TortanorFlame flame) {
    flames.Remove(flame);
    GameObject.Destroy(flame.gameObject);
  }
}

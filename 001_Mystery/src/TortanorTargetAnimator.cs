using DG.Tweening;
using UnityEngine;

/// <summary>
/// Plays the stillness target's animations as the stillness state asks for them and reports each
/// one done: the target grows in (ActiveAnim), and a flame grows out of it (SpawnAnim, RespawnAnim)
/// and is handed to the player once grown.
/// </summary>
public class TortanorTargetAnimator : MonoBehaviour {
    public TortanorStillnessVModel model;
    public float activeDuration = 1f;
    public float spawnDuration = 1f;

    Vector3 targetScale;

    void Awake() {
        targetScale = transform.localScale;
        model.state.Bind(OnStateChanged);
    }

    void OnStateChanged(TortanorStillnessController.States state) {
        switch (state) {
            case TortanorStillnessController.States.ActiveAnim:
                transform.localScale = Vector3.zero;
                transform.DOScale(targetScale, activeDuration).OnComplete(model.SetActiveComplete);
                break;
            case TortanorStillnessController.States.SpawnAnim:
                SpawnFlame(model.SetSpawnComplete);
                break;
            case TortanorStillnessController.States.RespawnAnim:
                SpawnFlame(model.SetRespawnComplete);
                break;
        }
    }

    void SpawnFlame(TweenCallback done) {
        TortanorFlame flame = TortanorFlameManager.Instance.GetFlame(transform.position);
        Vector3 scale = flame.transform.localScale;
        flame.transform.localScale = Vector3.zero;
        flame.transform.DOScale(scale, spawnDuration).OnComplete(() => {
            flame.Init_SetAnimComplete();
            done();
        });
    }
}

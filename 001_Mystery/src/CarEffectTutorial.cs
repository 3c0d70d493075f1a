/*
 * Drives a step-by-step prompt sequence for the controller, where each CarTutorialState value also
 * indexes its prompt in text. StartTutorial schedules the first step after 6 seconds and attaches
 * the label to the controller. Update then advances steps from click-button input, while the
 * fxChange event from CarUserInput and the public heavy-build handlers advance others. Every step
 * change goes through ChangeTextAndState, which parks state in TUT_TRANSITION during a one-second
 * fade, so the input checks in Update match no case until the new prompt is shown. A separate hint
 * text and bobbing arrow show extra help and are hidden again on each step change.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarEffectTutorial : MonoBehaviour
{
    /// <summary>
    /// Prompts indexed by the integer value of CarTutorialState, so this list needs an entry at
    /// every state index used below, including TUT_LAP_COMPLETE and TUT_LOOK_AT_CONTROLLER, which
    /// serve as hint texts.
    /// </summary>
    public List<string> text = new List<string>();
    public Transform controller;
    public Transform labelContainer;
    public GameObject label;
    public TextMeshPro hintText;
    public Image hintArrow;
    public CarUserInput efx;
    /// <summary>
    /// Seconds since the last committed step; reset when a fade-in completes and after each
    /// repeated hint.
    /// </summary>
    public float timeInState;
    public CarTutorialState state = CarTutorialState.TUT_NOT_STARTED;
    private bool hintVisible;
    private Tween pulseTween;

    /// <summary>
    /// The prompt pulses between these alphas after it fades in: with the defaults, 0.5 down to 0.2
    /// and back, one second each way.
    /// </summary>
    public float maxAlpha = 0.5f;
    public float minAlpha = 0.2f;

    // Use this for initialization
    void Start ()
    {
        efx.fxChange += onFxChange;
	}

    public void StartTutorial()
    {
        DOVirtual.DelayedCall(6f, () => ChangeTextAndState(CarTutorialState.TUT_CLICK));

        // Reparenting and zeroing the local position makes the label container follow the
        // controller.
        labelContainer.parent = controller;
        labelContainer.localPosition = Vector3.zero;
    }

    // Update is called once per frame
    void Update ()
    {
        timeInState += Time.deltaTime;

        // LookAt points the label's forward axis at the camera; the 180 degree turn then makes the
        // text read toward the camera instead of away from it.
        label.transform.LookAt(Camera.main.transform);
        label.transform.Rotate(Vector3.up * 180f);

        switch (state)
        {
            case CarTutorialState.TUT_CLICK:
                if (GvrController.ClickButtonDown)
                {
                    ChangeTextAndState(CarTutorialState.TUT_HOLD);
                }
                // After more than 10 seconds without a click the look-at-controller hint appears;
                // resetting the timer repeats it every 10 seconds until the next step change,
                // whose ChangeTextAndState hides it.
                if (timeInState > 10f)
                {
                    ShowHint(text[(int)CarTutorialState.TUT_LOOK_AT_CONTROLLER]);
                    timeInState = 0f;
                }                
                break;

            case CarTutorialState.TUT_HOLD:
                // Letting go before the build finishes returns to the click step;
                // OnHeavyBuildProgress moves on to TUT_RELEASE only when progress reaches exactly
                // 1.
                if (!GvrController.ClickButton)
                {
                    ChangeTextAndState(CarTutorialState.TUT_CLICK);
                }
                break;
            case CarTutorialState.TUT_RELEASE:
                if (GvrController.ClickButtonUp)
                {
                    ChangeTextAndState(CarTutorialState.TUT_BLANK);
                    // After release the remaining steps run on fixed timers, independent of input:
                    // blank at once, thumb prompt at 5 s, rotate prompt at 10 s and end at 15 s.
                    DOVirtual.DelayedCall(5f, () => 
                    {
                        ChangeTextAndState(CarTutorialState.TUT_MOVE_THUMB);
                        DOVirtual.DelayedCall(5f, () =>
                        {
                            ChangeTextAndState(CarTutorialState.TUT_HOLD_ROTATE);

                            DOVirtual.DelayedCall(5f, () =>
                            {
                                ChangeTextAndState(CarTutorialState.TUT_END);
                            });
                        });
                    });
                }
                break;
        }
    }

    IEnumerator GotoState(CarTutorialState newState, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        // The delayed state is applied only if no other change is mid-fade.
        if (state != CarTutorialState.TUT_TRANSITION)
        {
            ChangeTextAndState(newState);
        }
    }

    void ChangeTextAndState(CarTutorialState newState)
    {
        HideHint();

        // While in TUT_TRANSITION no case in Update, onFxChange or the public handlers matches, so
        // input during the fade is ignored.
        state = CarTutorialState.TUT_TRANSITION;               

        if (pulseTween != null)
        {
            pulseTween.Kill();
        }
        
        // Killing the tweens on the material stops an earlier fade whose OnComplete would
        // otherwise set older text and state.
        DOTween.Kill(label.GetComponent<MeshRenderer>().material);

        label.GetComponent<MeshRenderer>().material.DOColor(new Color(1f,1f,1f,0f), "_FaceColor", 0.5f).OnComplete(() =>
        {
            label.GetComponent<TextMeshPro>().SetText(text[(int)newState]);

            label.GetComponent<MeshRenderer>().material.DOColor(new Color(1f, 1f, 1f, maxAlpha), "_FaceColor", 0.5f).OnComplete(() =>
            {
                // The new state is committed only after the fade-out (0.5 s) and the fade-in (0.5
                // s) have both completed.
                state = newState;
                timeInState = 0f;

                pulseTween = label.GetComponent<MeshRenderer>().material.DOColor(new Color(1f, 1f, 1f, minAlpha), "_FaceColor", 1f).SetLoops(-1, LoopType.Yoyo);
            });
        });
    }

    private void onFxChange(CarInputEffect id, bool fxState)
    {
        switch (state)
        {
            // Any effect switching on during the rotate step ends the tutorial at once instead of
            // waiting for the timer.
            case CarTutorialState.TUT_HOLD_ROTATE:
                if (fxState)
                {
                    ChangeTextAndState(CarTutorialState.TUT_END);
                }
                break;
        }
    }

    void ShowHint(string hint)
    {
        // fade in arrow
        // show help text

        hintVisible = true;
        // Killing pending tweens stops a HideHint fade whose OnComplete would blank the text right
        // after it is set.
        hintText.DOKill();
        hintText.DOColor(new Color(1f,1f,1f,0f), 0.5f).OnComplete(()=>
        {
            hintText.SetText(hint);
            hintText.DOColor(new Color(1f, 1f, 1f, 1f), 0.5f);
        });        

        // Reactivated first because HideHint deactivates the arrow at the end of its fade; the
        // DOKill below stops that deactivation if it is still pending.
        hintArrow.gameObject.SetActive(true);
        hintArrow.DOKill();
        hintArrow.DOColor(new Color(1f,1f,1f,1f), 0.5f);
        // The bob of an earlier hint is rewound and killed, so the arrow bobs from its resting
        // height to half of it, restarting every 1.5 seconds after a 0.5 second delay.
        hintArrow.transform.DORewind();
        hintArrow.transform.DOKill();
        hintArrow.transform.DOLocalMoveY(hintArrow.transform.localPosition.y / 2f, 1.5f).SetDelay(0.5f).SetLoops(-1);
    }

    void HideHint()
    {
        hintVisible = false;

        // The text is cleared and the arrow deactivated only once each fade to transparent
        // finishes.
        hintText.DOKill();
        Color targetColor = new Color(1f, 1f, 1f, 0f);
        hintText.DOColor(targetColor, 0.5f).OnComplete(()=>
        {
            hintText.SetText(string.Empty);
        });

        hintArrow.DOKill();
        hintArrow.DOColor(targetColor, 0.5f).OnComplete(() =>
        {
            hintArrow.gameObject.SetActive(false);
        });
    }

    public void OnHeavyStateChange(int newState)
    {
        switch (state)
        {
            case CarTutorialState.TUT_END:
                // In the end step, a newState of 0 shows the lap-complete hint for 3 seconds.
                if (newState == 0)
                {
                    ShowHint(text[(int)CarTutorialState.TUT_LAP_COMPLETE]);
                    DOVirtual.DelayedCall(3f, () =>
                    {
                        HideHint();
                    });
                }
                break;
        }
    }

    public void OnHeavyBuildProgress(float progress)
    {
        switch (state)
        {
            case CarTutorialState.TUT_HOLD:                
                if (progress == 1f)
                {
                    ChangeTextAndState(CarTutorialState.TUT_RELEASE);
                }
                break;
        }
    }
}

/*
 * Shows one chapter's set of up to five drag panels and forwards their normalized positions to
 * overridable handlers, which subclasses map onto model channels. Panel Changed events and the
 * model's chapter binding are wired once in Awake, so the view keeps hearing chapter changes while
 * it is inactive and can reactivate itself. The five control-visibility bindings are attached only
 * while the view is enabled. Each of them shows or hides its panel only while the model's current
 * chapter is this view's chapter.
 */
using UnityEngine;

using DG.Tweening;

public class TortanorChapterBaseView : MonoBehaviour
{
    public TortanorModel.Chapters chapter;
    public TortanorEnvViewModel envViewModel;

    public TortanorModel model;

    public TortanorXYPanel hotspot1;
    public TortanorXYPanel hotspot2;
    public TortanorXYPanel hotspot3;
    public TortanorXYPanel hotspot4;
    public TortanorXYPanel hotspot5;

    /// <summary>
    /// Pending deactivation of this view, killed on every chapter change so that an old delayed
    /// call cannot switch off a view that has just become visible again.
    /// </summary>
    Tween delayedCallTween;

    /// <summary>
    /// Hotspots left unassigned in the inspector are skipped, so their handlers never fire.
    /// </summary>
    void Awake()
    {
        if (hotspot1)
            hotspot1.Changed += OnHotspot1Changed;
        if (hotspot2)
            hotspot2.Changed += OnHotspot2Changed;
        if (hotspot3)
            hotspot3.Changed += OnHotspot3Changed;
        if (hotspot4)
            hotspot4.Changed += OnHotspot4Changed;
        if (hotspot5)
            hotspot5.Changed += OnHotspot5Changed;

        // Never unbound, so a later switch back to this chapter can still reactivate the
        // GameObject after it has been turned off.
        model.chapter.Bind(OnChapterChanged);
    }

    public virtual void OnHotspot1Changed(Vector2 pos) { }
    public virtual void OnHotspot2Changed(Vector2 pos) { }
    public virtual void OnHotspot3Changed(Vector2 pos) { }
    public virtual void OnHotspot4Changed(Vector2 pos) { }
    public virtual void OnHotspot5Changed(Vector2 pos) { }

    void OnChapterChanged(TortanorModel.Chapters chapter)
    {
        Debug.Log("Chapter changed : " + chapter + " on this : " + this.chapter);

        // When the model moves from this view's chapter to another, this view stays active for 3
        // more seconds before deactivating, while the view for the new chapter activates
        // immediately.
        var isVisible = this.chapter == chapter;
        if (isVisible == false)
        {
            Debug.Log("this chapter " + this.chapter + " setting active = false");
            if (delayedCallTween != null)
                delayedCallTween.Kill();
            // Deactivates after 3 seconds, the same delay TortanorXYPanel.Hide uses.
            delayedCallTween = DOVirtual.DelayedCall(3f, () =>
            {
                gameObject.SetActive(false);
            });
        }
        else
        {
            if (delayedCallTween != null)
                delayedCallTween.Kill();
            Debug.Log("this chapter " + this.chapter + " setting active = true");
            gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Attached only while active. The handlers also check the chapter because a view can still be
    /// active during its 3 second delay after leaving its chapter.
    /// </summary>
    private void OnEnable()
    {
        model.controlAVisible.Bind(OnControlAVisible);
        model.controlBVisible.Bind(OnControlBVisible);
        model.controlCVisible.Bind(OnControlCVisible);
        model.controlDVisible.Bind(OnControlDVisible);
        model.controlEVisible.Bind(OnControlEVisible);
    }

    private void OnDisable()
    {
        model.controlAVisible.Unbind(OnControlAVisible);
        model.controlBVisible.Unbind(OnControlBVisible);
        model.controlCVisible.Unbind(OnControlCVisible);
        model.controlDVisible.Unbind(OnControlDVisible);
        model.controlEVisible.Unbind(OnControlEVisible);
    }

    void OnControlAVisible(bool isVisible)
    {
        // Ignores the event when no panel is assigned or when another chapter is current.
        if (hotspot1 == false || this.model.chapter.Value != this.chapter)
            return;

        if (isVisible)
        {
            // Activated before Show, because a panel that has finished hiding has deactivated its
            // own GameObject.
            hotspot1.gameObject.SetActive(true);
            hotspot1.Show();
        }
        else
        {
            hotspot1.Hide();
        }
    }

    /// <summary>
    /// Same pattern as OnControlAVisible, applied to hotspot2.
    /// </summary>
    void OnControlBVisible(bool isVisible)
    {
        if (hotspot2 == false || this.model.chapter.Value != this.chapter)
            return;

        if (isVisible)
        {
            hotspot2.gameObject.SetActive(true);
            hotspot2.Show();
        }
        else
        {
            hotspot2.Hide();
        }
    }

    /// <summary>
    /// Same pattern, applied to hotspot3.
    /// </summary>
    void OnControlCVisible(bool isVisible)
    {
        if (hotspot3 == false || this.model.chapter.Value != this.chapter)
            return;

        if (isVisible)
        {
            hotspot3.gameObject.SetActive(true);
            hotspot3.Show();
        }
        else
        {
            hotspot3.Hide();
        }
    }

    /// <summary>
    /// Same pattern, applied to hotspot4.
    /// </summary>
    void OnControlDVisible(bool isVisible)
    {
        if (hotspot4 == false || this.model.chapter.Value != this.chapter)
            return;

        if (isVisible)
        {
            hotspot4.gameObject.SetActive(true);
            hotspot4.Show();
        }
        else
        {
            hotspot4.Hide();
        }
    }

    /// <summary>
    /// Same pattern, applied to hotspot5.
    /// </summary>
    void OnControlEVisible(bool isVisible)
    {
        if (hotspot5 == false || this.model.chapter.Value != this.chapter)
            return;

        if (isVisible)
        {
            hotspot5.gameObject.SetActive(true);
            hotspot5.Show();
        }
        else
        {
            hotspot5.Hide();
        }
    }
}

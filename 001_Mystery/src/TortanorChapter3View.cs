/*
 * Routes chapter three's hotspots to channels 10 to 14: hotspots 1 and 2 each drive two channels
 * with both axes, hotspot 3 drives one with its horizontal value, and hotspots 4 and 5 drive
 * nothing.
 */
using UnityEngine;

public class TortanorChapter3View : TortanorChapterBaseView
{
    public override void OnHotspot1Changed(Vector2 pos)
    {
        model.SetChannel(10, pos.x);
        model.SetChannel(11, pos.y);
    }

    public override void OnHotspot2Changed(Vector2 pos)
    {
        model.SetChannel(12, pos.x);
        model.SetChannel(13, pos.y);
    }

    public override void OnHotspot3Changed(Vector2 pos)
    {
        model.SetChannel(14, pos.x);
    }

    public override void OnHotspot4Changed(Vector2 pos)
    {
    }

    public override void OnHotspot5Changed(Vector2 pos)
    {
    }
}

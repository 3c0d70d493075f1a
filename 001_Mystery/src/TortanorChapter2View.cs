/*
 * Routes chapter two's hotspots to model channels 5 to 9: hotspots 1 and 3 send their vertical
 * value, hotspot 2 its horizontal value, hotspot 4 both axes, and hotspot 5 nothing.
 */
using UnityEngine;

public class TortanorChapter2View : TortanorChapterBaseView
{
    public override void OnHotspot1Changed(Vector2 pos)
    {
        model.SetChannel(5, pos.y);
    }

    public override void OnHotspot2Changed(Vector2 pos)
    {
        model.SetChannel(6, pos.x);
    }

    public override void OnHotspot3Changed(Vector2 pos)
    {
        model.SetChannel(7, pos.y);
    }

    public override void OnHotspot4Changed(Vector2 pos)
    {
        model.SetChannel(8, pos.x);
        model.SetChannel(9, pos.y);
    }

    public override void OnHotspot5Changed(Vector2 pos)
    {
    }
}

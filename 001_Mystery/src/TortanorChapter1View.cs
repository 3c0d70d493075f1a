/*
 * Routes chapter one's five hotspot panels to model channels 0 to 4, taking the vertical value
 * from hotspots 1, 3 and 5 and the horizontal value from hotspots 2 and 4.
 */
using UnityEngine;

public class TortanorChapter1View : TortanorChapterBaseView
{
    public override void OnHotspot1Changed(Vector2 pos)
    {
        model.SetChannel(0, pos.y);
    }

    public override void OnHotspot2Changed(Vector2 pos)
    {
        model.SetChannel(1, pos.x);
    }

    public override void OnHotspot3Changed(Vector2 pos)
    {
        model.SetChannel(2, pos.y);
    }

    public override void OnHotspot4Changed(Vector2 pos)
    {
        model.SetChannel(3, pos.x);
    }

    public override void OnHotspot5Changed(Vector2 pos)
    {
        model.SetChannel(4, pos.y);
    }
}

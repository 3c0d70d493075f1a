// Stand-in for DOTween (DG.Tweening): the shortcut tweens on the engine's renderers, materials and
// audio sources.
using UnityEngine;

namespace DG.Tweening {

    public static partial class ShortcutExtensions {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.volume, v => target.volume = v, endValue, duration, Lerp.Float);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            new ValueTweener<float>(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration, Lerp.Float);

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration) =>
            new ValueTweener<Color>(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration, Lerp.Color);

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) =>
            new ValueTweener<float>(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, Lerp.Float);
    }
}

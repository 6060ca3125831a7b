// Stand-in for DOTween (DG.Tweening: sequences and UI fades played on the frame loop); not DOTween's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        public TweenCallback onComplete;
        internal float duration;
        internal bool owned, killed;
        internal Action begin;
        internal Action<float> apply;
        bool started, completed;

        internal Tween() { }

        // t: seconds since the tween started.
        internal virtual void Goto(float t)
        {
            if (!started) { started = true; begin?.Invoke(); }
            apply?.Invoke(duration > 0 ? Math.Min(1, t / duration) : 1);
            if (t >= duration && !completed) { completed = true; onComplete?.Invoke(); }
        }

        internal void Play()
        {
            float t = 0;
            EngineLoop.Poll(() =>
            {
                if (owned || killed) return true;
                t += Time.deltaTime;
                Goto(t);
                return t >= duration;
            });
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> items = new();

        internal override void Goto(float t)
        {
            float o = 0;
            foreach (var x in items)
            {
                if (t < o) break;
                x.Goto(t - o);
                o += x.duration;
            }
            base.Goto(t);
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            var s = new Sequence();
            s.Play();
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            t.owned = true;
            s.items.Add(t);
            s.duration += t.duration;
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// This takes no complete argument, unlike DOTween's Kill(bool complete = false), so
        /// killing never jumps a tween to its end.
        /// </summary>
        public static void Kill(this Tween t) => t.killed = true;
    }

    public static class DOTweenModuleUI
    {
        // Fades color.a from its value at start to endValue (OutQuad ease).
        public static Tween DOFade(this Image target, float endValue, float duration)
        {
            float from = 0;
            var t = new Tween { duration = duration };
            t.begin = () => from = target.color.a;
            t.apply = p =>
            {
                var c = target.color;
                c.a = from + (endValue - from) * (1 - (1 - p) * (1 - p));
                target.color = c;
            };
            t.Play();
            return t;
        }
    }
}

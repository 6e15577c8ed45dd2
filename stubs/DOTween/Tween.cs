// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening). A tween's position runs from 0
// to duration x loops (after its delay); each loop plays forward, or backward on odd Yoyo loops. A
// tweener reads its start value when it first plays and sets eased values through its setter; a
// sequence places tweens and callbacks on its own timeline and plays them as it passes them.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayElapsed, position;
        internal int loops = 1, renderedLoop = -1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, isSequenced, started, completed, killed;
        internal TweenCallback onComplete;

        internal Tween() { DOTween.Add(this); }

        internal virtual void Startup() { }

        // Plays the loop-local span from..to (backward when to < from); first: the loop's first span,
        // whose start is played too.
        internal abstract void Render(float from, float to, bool first);

        internal virtual void OnLoopRestart() { }

        public float Duration(bool includeLoops = true)
        {
            return !includeLoops ? duration : loops < 0 ? float.PositiveInfinity : duration * loops;
        }

        public float Elapsed(bool includeLoops = true)
        {
            if (includeLoops) return position;
            Split(position, out _, out float local);
            return local;
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && loops >= 0) Goto(Duration());
            killed = true;
        }

        /// <summary>
        /// Advances by dt as given, with no global or per-tween time scale, both of which DOTween
        /// applies.
        /// </summary>
        internal void Update(float dt)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            Goto(position + dt);
        }

        internal void Goto(float to)
        {
            float full = Duration();
            to = Math.Max(0f, Math.Min(to, full));
            if (to == position && renderedLoop >= 0) return;
            if (!started) { started = true; Startup(); }
            Split(position, out int l0, out float a);
            Split(to, out int l1, out float b);
            if (to >= position)
            {
                for (; l0 < l1 && !killed; l0++, a = 0f)
                {
                    RenderLoop(l0, a, duration);
                    if (loopType == LoopType.Restart) OnLoopRestart();
                }
            }
            if (killed) return;
            RenderLoop(l1, a, b);
            position = to;
            if (!completed && !killed && to >= full)
            {
                completed = true;
                if (onComplete != null) onComplete();
                if (!isSequenced) killed = true;
            }
        }

        internal void Rewind()
        {
            Goto(0f);
            completed = false;
            renderedLoop = -1;
        }

        void Split(float p, out int loop, out float local)
        {
            loop = duration > 0f ? (int)(p / duration) : 0;
            if (loops > 0 && loop >= loops) loop = loops - 1;
            local = duration > 0f ? p - loop * duration : 0f;
        }

        void RenderLoop(int loop, float from, float to)
        {
            bool first = loop != renderedLoop;
            renderedLoop = loop;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) Render(duration - from, duration - to, first);
            else Render(from, to, first);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    // A tweener over a value of type T: lerp(start, end, eased time); add makes a relative end value.
    sealed class ValueTween<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        T start, end;

        internal ValueTween(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add = null)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
        }

        internal override void Startup()
        {
            start = getter();
            if (relative) end = add(start, end);
        }

        internal override void Render(float from, float to, bool first)
        {
            float t = duration > 0f
                ? EaseManager.Evaluate(ease, null, to, duration, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod)
                : 1f;
            setter(lerp(start, end, t));
        }
    }

    public sealed class Sequence : Tween
    {
        struct Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastAt;

        internal Sequence() { }

        public Sequence Append(Tween t) { return Insert(duration, t); }

        public Sequence Join(Tween t) { return Insert(lastAt, t); }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            t.isSequenced = true;
            items.Add(new Item { at = atPosition, tween = t });
            lastAt = atPosition;
            duration = Math.Max(duration, atPosition + t.Duration());
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(duration, callback); }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            items.Add(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        /// <summary>
        /// Walks the sequence's time straight, so SetEase on a sequence has no effect here, whereas
        /// DOTween eases a sequence's whole timeline (linear by default).
        /// </summary>
        internal override void Render(float from, float to, bool first)
        {
            if (to >= from)
            {
                for (int i = 0; i < items.Count && !killed; i++)
                {
                    Item it = items[i];
                    if (it.tween != null)
                    {
                        if (to >= it.at) it.tween.Goto(to - it.at);
                    }
                    else if ((it.at > from || first && it.at == from) && it.at <= to)
                    {
                        it.callback();
                    }
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (items[i].tween != null && items[i].tween.started) items[i].tween.Goto(to - items[i].at);
                }
            }
        }

        // A restarting loop first puts every played tween back to its start, last one first.
        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].tween != null && items[i].tween.started) items[i].tween.Rewind();
            }
        }
    }
}

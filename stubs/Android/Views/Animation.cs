// Part of the Android host stand-in: animations run to their end at once on the UI thread (nothing is drawn).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        private IAnimationListener listener;

        public Animation()
        {
        }

        /// <summary>The anim resource it came from (host listings).</summary>
        public string SourceName { get; set; }

        public long Duration { get; set; }

        public long StartOffset { get; set; }

        public bool FillAfter { get; set; }

        public int RepeatCount { get; set; }

        public bool HasStarted { get; private set; }

        public bool HasEnded { get; private set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public void SetAnimationListener(IAnimationListener l) => listener = l;

        /// <summary>
        /// The interpolator is ignored in this stub, and the animation jumps straight from start to
        /// end; on Android it shapes the animation's timing.
        /// </summary>
        public void SetInterpolator(IInterpolator i)
        {
        }

        /// <summary>
        /// Only the flag is set here, so no end callback fires, and a run that is still queued is
        /// skipped entirely. On Android, cancelling an animation that has started fires
        /// onAnimationEnd.
        /// </summary>
        public void Cancel() => HasEnded = true;

        public void Reset()
        {
            HasStarted = false;
            HasEnded = false;
        }

        public void Start() => RunOn(null);

        /// <summary>
        /// Duration, StartOffset, RepeatCount and the view are ignored in this stub. Start and end
        /// fire together in one posted callback, with no repeat events and no change to the view.
        /// Android transforms the view over time.
        /// </summary>
        internal void RunOn(View view)
        {
            Looper.MainLooper?.Post(() =>
            {
                if (HasEnded)
                {
                    return;
                }
                HasStarted = true;
                listener?.OnAnimationStart(this);
                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                HasEnded = true;
                listener?.OnAnimationEnd(this);
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
            });
        }

        public interface IAnimationListener : IJavaObject
        {
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
            void OnAnimationStart(Animation animation);
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            FromAlpha = fromAlpha;
            ToAlpha = toAlpha;
        }

        public float FromAlpha { get; }
        public float ToAlpha { get; }
    }

    public class TranslateAnimation : Animation
    {
        /// <summary>
        /// The deltas are dropped in this stub; Android keeps them to move the view.
        /// </summary>
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
        }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }
    }

    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees)
        {
        }
    }

    public class AnimationSet : Animation
    {
        private readonly List<Animation> animations = new List<Animation>();

        public AnimationSet(bool shareInterpolator)
        {
        }

        /// <summary>
        /// Added animations are stored but never run by this stub; on Android the set runs its
        /// children together.
        /// </summary>
        public void AddAnimation(Animation a) => animations.Add(a);
    }

    public interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
    }

    public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => 1f - (1f - input) * (1f - input);
    }

    public static class AnimationUtils
    {
        /// <summary>Checks the anim resource exists (anim/NAME.xml, or a framework one) and returns an animation that ends at once.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var resources = context?.Resources ?? AndroidHost.Current.Resources;
            var name = resources.GetResourceName(id);
            if (!name.StartsWith("android:") && resources.FindFile(id) == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Animation resource " + name + " has no file");
            }
            // A plain Animation is returned here, whatever the resource holds; Android builds the
            // type the XML describes, such as an AnimationSet or an AlphaAnimation.
            return new Animation { SourceName = name };
        }

        public static long CurrentAnimationTimeMillis() => Java.Lang.JavaSystem.CurrentTimeMillis();
    }
}

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject
    {
        float GetInterpolation(float input);
    }

    public abstract class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        public long Duration { get; set; } = 300;

        public long StartDelay { get; set; }

        public bool IsRunning { get; protected set; }

        public bool IsStarted { get; protected set; }

        public event EventHandler AnimationStart;

        public event EventHandler AnimationEnd;

        public event EventHandler AnimationCancel;

        public void AddListener(IAnimatorListener listener) => listeners.Add(listener);

        public void RemoveAllListeners() => listeners.Clear();

        public virtual Animator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// The interpolator and target are ignored in this stub; on Android they shape the timing
        /// and choose the object being animated.
        /// </summary>
        public void SetInterpolator(ITimeInterpolator value)
        {
        }

        public void SetTarget(Java.Lang.Object target)
        {
        }

        /// <summary>Runs on the UI thread's next turn: start, the frames the subclass gives, end.</summary>
        public virtual void Start()
        {
            IsStarted = true;
            IsRunning = true;
            Looper.MainLooper?.Post(() =>
            {
                if (!IsRunning)
                {
                    return;
                }
                foreach (var l in listeners.ToArray())
                {
                    l.OnAnimationStart(this);
                }
                AnimationStart?.Invoke(this, EventArgs.Empty);
                RunFrames();
                IsRunning = false;
                foreach (var l in listeners.ToArray())
                {
                    l.OnAnimationEnd(this);
                }
                AnimationEnd?.Invoke(this, EventArgs.Empty);
            });
        }

        protected virtual void RunFrames()
        {
        }

        /// <summary>
        /// Only cancel callbacks fire here; on Android, cancel also fires onAnimationEnd
        /// afterwards.
        /// </summary>
        public virtual void Cancel()
        {
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationCancel(this);
            }
            AnimationCancel?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// End acts as Cancel in this stub. On Android it jumps to the final value and fires
        /// onAnimationEnd.
        /// </summary>
        public virtual void End() => Cancel();

        public interface IAnimatorListener : IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ValueAnimator : Animator
    {
        private float[] floatValues = { 0f, 1f };

        public float AnimatedFraction { get; private set; }

        /// <summary>
        /// A Float is always returned, even for OfInt, where Android gives an Integer.
        /// </summary>
        public Java.Lang.Object AnimatedValue => new Java.Lang.Float(floatValues[0] + (floatValues[floatValues.Length - 1] - floatValues[0]) * AnimatedFraction);

        public int RepeatCount { get; set; }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { floatValues = values };

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { floatValues = Array.ConvertAll(values, v => (float)v) };

        public override ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void SetFloatValues(params float[] values) => floatValues = values;

        /// <summary>Frames at fractions 0, 0.25, 0.5, 0.75 and 1.</summary>
        protected override void RunFrames()
        {
            // Five fixed frames run in this stub, whatever the Duration; RepeatCount and
            // StartDelay are ignored.
            for (var i = 0; i <= 4 && IsRunning; i++)
            {
                AnimatedFraction = i / 4f;
                OnFrame();
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            }
        }

        internal virtual void OnFrame()
        {
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }

    public class ObjectAnimator : ValueAnimator
    {
        public Java.Lang.Object Target { get; private set; }

        public string PropertyName { get; private set; }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            // No property on Target is ever set here, because OnFrame does nothing; on Android
            // each frame writes the value to the named property.
            var a = new ObjectAnimator { Target = target, PropertyName = propertyName };
            a.SetFloatValues(values);
            return a;
        }
    }

    public class StateListAnimator : Java.Lang.Object
    {
        private readonly List<(int[] specs, Animator animator)> states = new List<(int[], Animator)>();

        public void AddState(int[] specs, Animator animator) => states.Add((specs, animator));

        public void JumpToCurrentState()
        {
        }
    }

    public class LayoutTransition : Java.Lang.Object
    {
        public void EnableTransitionType(int transitionType)
        {
        }
    }
}

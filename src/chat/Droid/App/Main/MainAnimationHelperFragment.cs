/*
 * Plays fragment transition animations with the fragment's view on a hardware layer. If the base
 * returns no animation, the nextAnim resource is loaded instead. While an animation runs the view
 * uses a hardware layer, and an AnimListener resets the layer when the animation ends.
 * AnimListener wraps one callback and runs it only at the animation's end.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace chat.Droid.App.Main {
    public class MainAnimationHelperFragment : Android.Support.V4.App.Fragment {

        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim) {
            
            Android.Views.Animations.Animation animation = base.OnCreateAnimation(transit, enter, nextAnim);
            // A nextAnim of 0 means no animation resource, so nothing is loaded and null is
            // returned.
            if (animation == null && nextAnim != 0) {
                animation = AnimationUtils.LoadAnimation(Activity, nextAnim);
            }

            if (animation != null) {
                // Set layer type.
                View.SetLayerType(LayerType.Hardware, null);
                // By the time the animation ends the fragment's view can be gone, so the reset
                // uses a null-conditional call.
                animation.SetAnimationListener(new AnimListener(() => {
                    // Remove layer type.
                    View?.SetLayerType(LayerType.None, null);
                }));
            }
            return animation;
        }

    }

    public class AnimListener : Java.Lang.Object, Animation.IAnimationListener {
        private readonly Action action;

        public AnimListener(Action action) {
            this.action = action;
        }

        public void OnAnimationEnd(Animation animation) {
            action();
        }

        public void OnAnimationRepeat(Animation animation) {
        }

        public void OnAnimationStart(Animation animation) {
        }
    }
}

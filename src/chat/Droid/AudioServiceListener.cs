/*
 * Turns Android audio focus changes into two actions given to the constructor. Each of the three
 * loss kinds runs the loss action, including a transient loss where ducking would be allowed. Each
 * of the three gain kinds runs the gain action, and any other value is ignored. Disposing drops
 * both actions before the base object is disposed.
 */
using System;
using Android.Media;
using Android.Runtime;

namespace Chat.Droid
{
    public class AudioServiceListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
    {
        private Action DoOnFocusGain;
        private Action DoOnFocusLoss;

        public void OnAudioFocusChange(AudioFocus focusChange)
        {
            switch (focusChange)
            {
                case AudioFocus.LossTransientCanDuck:
                case AudioFocus.LossTransient:
                case AudioFocus.Loss:
                                        
                    // Both actions are invoked without a null check, so each constructor argument
                    // must be non-null.
                    this.DoOnFocusLoss.Invoke();
                    
                    break;

                case AudioFocus.Gain:
                case AudioFocus.GainTransient:
                case AudioFocus.GainTransientMayDuck:
                    
                    this.DoOnFocusGain.Invoke();
                    break;

                default:
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.DoOnFocusGain = null;
            this.DoOnFocusLoss = null;

            base.Dispose(disposing);
        }

        public AudioServiceListener(Action doOnFocusGain, Action doOnFocusLoss)
        {
            this.DoOnFocusGain = doOnFocusGain;
            this.DoOnFocusLoss = doOnFocusLoss;
        }
    }
}

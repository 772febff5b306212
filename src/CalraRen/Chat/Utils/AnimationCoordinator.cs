/*
 * Plays PNG data into views, one background task per view, and hands each frame to the callback
 * through the synchronization context captured when the coordinator was built. RegisterImage and
 * RegisterSticker turn their source into bytes and call Play. Play cancels the view's earlier
 * task, records a new token in the shared dictionary, and runs Animate. Animate draws a still
 * image once or composes animated PNG frames onto a canvas, honouring blend and dispose operations
 * and frame delays. Stop, through UnregisterSticker or a failed sticker lookup, cancels by
 * removing the view's entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalraRen.Chat.Logging;
using SkiaSharp;

namespace CalraRen.Chat.Utils
{
    /// <summary>
    /// Plays still and animated PNG images into containers (views): each frame goes to the
    /// callback's DrawFrame, in the synchronization context the coordinator was made in. A
    /// callback that also implements AnimationExtentions hears when an image has played out.
    /// </summary>
    public class AnimationCoordinator<T> where T : class
    {
        public interface AnimationCallback
        {
            void DrawFrame(T container, SKBitmap frame);
        }

        public interface AnimationExtentions
        {
            void AnimationComplete(T container, SKBitmap frame);
        }

        /// <summary>
        /// One logger shared by every coordinator of the same T, used for failures other than
        /// cancellation.
        /// </summary>
        private static readonly Logger Log = new Logger(typeof(AnimationCoordinator<T>));

        private readonly AnimationCallback callback;
        /// <summary>
        /// Captured from the constructing thread; when it is null, Post runs callbacks directly on
        /// the animation's pool thread.
        /// </summary>
        private readonly SynchronizationContext context;
        /// <summary>
        /// Maps each view to the token of the task playing into it, so one view never has two live
        /// animations.
        /// </summary>
        private readonly ConcurrentDictionary<T, CancellationTokenSource> running =
            new ConcurrentDictionary<T, CancellationTokenSource>();

        public AnimationCoordinator(AnimationCallback callback)
        {
            this.callback = callback;
            // Read here and not at play time, so the coordinator must be built on the thread whose
            // context should receive frames.
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Plays the image into the container, replacing what played there before.
        /// </summary>
        public void RegisterImage(Stream image, T container)
        {
            // A null stream leaves data null, which Animate reports as completion with a null
            // frame and no drawing.
            byte[] data = null;
            if (image != null)
            {
                using (var ms = new MemoryStream())
                {
                    image.CopyTo(ms);
                    data = ms.ToArray();
                }
            }
            Play(data, container);
        }

        /// <summary>
        /// Plays the sticker of the key from the sticker cache; nothing when it is not cached.
        /// </summary>
        public void RegisterSticker(string key, T container)
        {
            // Cache may be null while the app is still loading, in which case the sticker is
            // treated as not cached.
            var stickers = ChatApp.Instance.Cache?.StickerCache;
            if (key == null || stickers == null || !stickers.TryGetValue(key, out var sticker)
                || string.IsNullOrEmpty(sticker.Path) || !File.Exists(sticker.Path))
            {
                // Stopping here clears whatever played before, but no completion is reported for
                // the missing sticker.
                Stop(container);
                return;
            }
            Play(File.ReadAllBytes(sticker.Path), container);
        }

        public void UnregisterSticker(T container)
        {
            Stop(container);
        }

        private void Stop(T container)
        {
            // A null container has no entry to remove, so the check only avoids a dictionary
            // lookup on null.
            if (container != null && running.TryRemove(container, out var cts))
            {
                cts.Cancel();
            }
        }

        private void Play(byte[] data, T container)
        {
            // Cancels the previous task before the new token is stored, so the old task stops at
            // its next frame or delay.
            Stop(container);
            var cts = new CancellationTokenSource();
            running[container] = cts;
            Task.Run(async () =>
            {
                try
                {
                    await Animate(data, container, cts.Token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                finally
                {
                    // Removes the entry only if it still holds this task's token, so a task that
                    // ends after a newer Play does not drop the newer entry.
                    running.TryRemove(new KeyValuePair<T, CancellationTokenSource>(container, cts));
                }
            });
        }

        private async Task Animate(byte[] data, T container, CancellationToken token)
        {
            if (data == null)
            {
                Complete(container, null);
                return;
            }
            // Data that is not an animated PNG is decoded once, drawn, and then reported complete
            // with the same bitmap.
            if (!AnimatedPNG.IsAnimatedPng(data))
            {
                var still = SKBitmap.Decode(data);
                Draw(container, still);
                Complete(container, still);
                return;
            }

            var png = AnimatedPNG.GetFrames(data);
            // Zero plays means endless looping, approximated by int.MaxValue; for example, Plays 3
            // runs the outer loop three times.
            var plays = png.Plays == 0 ? int.MaxValue : (int) png.Plays;
            SKBitmap last = null;
            for (var play = 0; play < plays; play++)
            {
                // Each play starts from a fresh transparent canvas the size of the whole image, so
                // frames from one loop never show in the next.
                using (var canvasBitmap = new SKBitmap((int) png.Width, (int) png.Height))
                using (var canvas = new SKCanvas(canvasBitmap))
                {
                    canvas.Clear(SKColors.Transparent);
                    foreach (var frame in png.Frames)
                    {
                        // Cancellation is checked before every frame; Task.Delay also throws on
                        // the token while it waits.
                        token.ThrowIfCancellationRequested();
                        var rect = SKRect.Create(frame.OffsetX, frame.OffsetY, frame.Width, frame.Height);
                        // For a restore-to-previous frame, the canvas is copied before this frame
                        // is drawn, so the copy can be put back after its delay.
                        var previous = frame.DisposeOp == DisposeOpEnum.APNG_DISPOSE_OP_PREVIOUS ? canvasBitmap.Copy() : null;
                        using (var part = SKBitmap.Decode(frame.Png))
                        using (var paint = new SKPaint())
                        {
                            // The source blend replaces the frame's rectangle, so that area is
                            // cleared before the frame is drawn over it.
                            if (frame.BlendOp == BlendOpEnum.APNG_BLEND_OP_SOURCE)
                            {
                                canvas.Save();
                                canvas.ClipRect(rect);
                                canvas.Clear(SKColors.Transparent);
                                canvas.Restore();
                            }
                            if (part != null)
                            {
                                canvas.DrawBitmap(part, frame.OffsetX, frame.OffsetY, paint);
                            }
                        }
                        canvas.Flush();
                        // The callback receives a copy, so later frames drawn on the canvas do not
                        // change the bitmap it holds.
                        last = canvasBitmap.Copy();
                        Draw(container, last);

                        // A zero denominator counts as 100, and the result is at least 10 ms; for
                        // example, 5/100 gives 50 ms and 1/0 gives 10 ms.
                        var delayMs = (int) (1000.0 * frame.DelayNum / (frame.DelayDen == 0 ? 100 : frame.DelayDen));
                        await Task.Delay(Math.Max(delayMs, 10), token);

                        // The dispose step runs after the delay, so its effect first appears in
                        // the next frame's copy.
                        if (frame.DisposeOp == DisposeOpEnum.APNG_DISPOSE_OP_BACKGROUND)
                        {
                            canvas.Save();
                            canvas.ClipRect(rect);
                            canvas.Clear(SKColors.Transparent);
                            canvas.Restore();
                        }
                        else if (previous != null)
                        {
                            canvas.Clear(SKColors.Transparent);
                            canvas.DrawBitmap(previous, 0, 0);
                            previous.Dispose();
                        }
                    }
                }
            }
            // Reached only when every play finishes without cancellation; last is the final
            // composed frame, or null if there were no frames.
            Complete(container, last);
        }

        private void Draw(T container, SKBitmap frame)
        {
            Post(() => callback.DrawFrame(container, frame));
        }

        private void Complete(T container, SKBitmap frame)
        {
            // Completion is reported only to callbacks that also implement AnimationExtentions;
            // others hear nothing.
            if (callback is AnimationExtentions extentions)
            {
                Post(() => extentions.AnimationComplete(container, frame));
            }
        }

        private void Post(Action action)
        {
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}

// Stand-in for MvvmCross v3 plugins, portable parts: Messenger (a hub of typed messages with weak subscriptions
// kept alive by their token), File (the IMvxFileStore contract and a System.IO store under a root folder),
// DownloadCache (the image and local image loader contracts) and PictureChooser (the task contract).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong,
    }

    /// <summary>Keeps a weak subscription's action alive; disposing it unsubscribes.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action unsubscribe;
        private readonly object keepAlive;

        public MvxSubscriptionToken(Guid id, Action unsubscribe, object keepAlive)
        {
            Id = id;
            this.unsubscribe = unsubscribe;
            this.keepAlive = keepAlive;
        }

        public Guid Id { get; }

        public void Dispose() => unsubscribe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        int CountSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
    }

    /// <summary>
    /// Delivers a message to the subscriptions for its type: on the publishing thread, the UI thread or the thread
    /// pool, as each subscribed. A weak subscription ends when its token (which holds the action) is collected.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> subscriptions = new Dictionary<Type, Dictionary<Guid, Subscription>>();

        private enum Delivery
        {
            Publisher,
            MainThread,
            ThreadPool,
        }

        private sealed class Subscription
        {
            public object Strong;
            public WeakReference Weak;
            public Delivery Delivery;

            public Delegate Action => (Delegate)(Strong ?? Weak.Target);
        }

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.Publisher);

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.MainThread);

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add(deliveryAction, reference, Delivery.ThreadPool);

        /// <summary>
        /// The tag passed to each Subscribe method is dropped here and never stored; MvvmCross
        /// keeps it with the subscription so that subscriptions can be counted and looked up by
        /// tag.
        /// </summary>
        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> action, MvxReference reference, Delivery delivery)
        {
            var id = Guid.NewGuid();
            var subscription = new Subscription { Delivery = delivery };
            if (reference == MvxReference.Strong)
            {
                subscription.Strong = action;
            }
            else
            {
                subscription.Weak = new WeakReference(action);
            }
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    subscriptions[typeof(TMessage)] = list = new Dictionary<Guid, Subscription>();
                }
                list[id] = subscription;
            }
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), action);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
        {
            if (mvxSubscriptionId != null)
            {
                Remove(typeof(TMessage), mvxSubscriptionId.Id);
            }
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(messageType, out var list))
                {
                    list.Remove(id);
                }
            }
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage => CountSubscriptionsFor<TMessage>() > 0;

        public int CountSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (subscriptions)
            {
                return subscriptions.TryGetValue(typeof(TMessage), out var list) ? list.Values.Count(s => s.Action != null) : 0;
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
            => Publish(message, typeof(TMessage) == typeof(MvxMessage) ? message.GetType() : typeof(TMessage));

        public void Publish(MvxMessage message) => Publish(message, message.GetType());

        private void Publish(MvxMessage message, Type messageType)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            List<KeyValuePair<Guid, Subscription>> targets;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(messageType, out var list))
                {
                    return;
                }
                targets = list.ToList();
            }
            foreach (var pair in targets)
            {
                var action = pair.Value.Action;
                if (action == null)
                {
                    Remove(messageType, pair.Key);
                    continue;
                }
                void Deliver() => action.DynamicInvoke(message);
                switch (pair.Value.Delivery)
                {
                    case Delivery.MainThread when Mvx.TryResolve<IMvxMainThreadDispatcher>(out var dispatcher):
                        dispatcher.RequestMainThreadAction(Deliver);
                        break;
                    case Delivery.ThreadPool:
                        Task.Run(Deliver);
                        break;
                    default:
                        try
                        {
                            Deliver();
                        }
                        catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                        break;
                }
            }
        }
    }

    /// <summary>Registers the messenger hub.</summary>
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
    }
}

namespace Cirrious.MvvmCross.Plugins.File
{
    /// <summary>Files by path relative to the app's storage root.</summary>
    public interface IMvxFileStore
    {
        bool TryReadTextFile(string path, out string contents);
        bool TryReadBinaryFile(string path, out byte[] contents);
        bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod);
        void WriteFile(string path, string contents);
        void WriteFile(string path, IEnumerable<byte> contents);
        void WriteFile(string path, Action<Stream> writeMethod);
        bool TryMove(string from, string to, bool deleteExistingTo);
        bool Exists(string path);
        bool FolderExists(string folderPath);
        string PathCombine(string items0, string items1);
        string NativePath(string path);
        void EnsureFolderExists(string folderPath);
        IEnumerable<string> GetFilesIn(string folderPath);
        void DeleteFile(string path);
        void DeleteFolder(string folderPath, bool recursive);
        Stream OpenRead(string path);
        Stream OpenWrite(string path);
    }

    /// <summary>IMvxFileStore on System.IO; FullPath says where a relative path lies on the device.</summary>
    public abstract class MvxIoFileStoreBase : IMvxFileStore
    {
        protected abstract string FullPath(string path);

        public bool TryReadTextFile(string path, out string contents)
        {
            contents = Exists(path) ? System.IO.File.ReadAllText(FullPath(path)) : null;
            return contents != null;
        }

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            contents = Exists(path) ? System.IO.File.ReadAllBytes(FullPath(path)) : null;
            return contents != null;
        }

        public bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod)
        {
            if (!Exists(path))
            {
                return false;
            }
            using var stream = OpenRead(path);
            return readMethod(stream);
        }

        public void WriteFile(string path, string contents) => WriteFile(path, s =>
        {
            using var writer = new StreamWriter(s);
            writer.Write(contents);
        });

        public void WriteFile(string path, IEnumerable<byte> contents) => WriteFile(path, s =>
        {
            var bytes = contents as byte[] ?? contents.ToArray();
            s.Write(bytes, 0, bytes.Length);
        });

        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            using var stream = OpenWrite(path);
            stream.SetLength(0);
            writeMethod(stream);
        }

        public bool TryMove(string from, string to, bool deleteExistingTo)
        {
            if (!Exists(from) || (Exists(to) && !deleteExistingTo))
            {
                return false;
            }
            System.IO.File.Move(FullPath(from), FullPath(to), true);
            return true;
        }

        public bool Exists(string path) => System.IO.File.Exists(FullPath(path));

        public bool FolderExists(string folderPath) => Directory.Exists(FullPath(folderPath));

        public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);

        public string NativePath(string path) => FullPath(path);

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(FullPath(folderPath));

        public IEnumerable<string> GetFilesIn(string folderPath) => Directory.GetFiles(FullPath(folderPath));

        public void DeleteFile(string path)
        {
            if (Exists(path))
            {
                System.IO.File.Delete(FullPath(path));
            }
        }

        public void DeleteFolder(string folderPath, bool recursive)
        {
            if (FolderExists(folderPath))
            {
                Directory.Delete(FullPath(folderPath), recursive);
            }
        }

        public Stream OpenRead(string path) => System.IO.File.OpenRead(FullPath(path));

        public Stream OpenWrite(string path)
        {
            var full = FullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return new FileStream(full, FileMode.OpenOrCreate, FileAccess.Write);
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.DownloadCache
{
    /// <summary>A loaded image of the platform's type.</summary>
    public abstract class MvxImage<T>
    {
        protected MvxImage(T rawImage)
        {
            RawImage = rawImage;
        }

        public T RawImage { get; private set; }

        public abstract int GetSizeInMemory();
    }

    /// <summary>Loads an image from a local file path (or "res:name" for a drawable).</summary>
    public interface IMvxLocalFileImageLoader<T>
    {
        Task<MvxImage<T>> Load(string localPath, bool shouldCache, int maxWidth, int maxHeight);
    }
}

namespace Cirrious.MvvmCross.Plugins.PictureChooser
{
    /// <summary>One use per instance: resolve a new task for each picture.</summary>
    public interface IMvxPictureChooserTask
    {
        void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
        void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
    }
}

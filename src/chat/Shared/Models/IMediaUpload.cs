using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;

namespace chat.Shared.Models
{
    /// <summary>
    /// The queue of files being uploaded to the user's gallery.
    /// </summary>
    public interface IMediaUpload
    {
        ObservableCollection<IMediaUploadItem> Uploads { get; }
        IObservable<Unit> WhenUploadsChanged { get; }
        Task Upload(string fileName, Stream body, Stream thumbnail);
    }

    /// <summary>
    /// The uploads of this session, in the order they were started.
    /// </summary>
    public class MediaUpload : IMediaUpload
    {
        private readonly System.Reactive.Subjects.Subject<Unit> whenUploadsChanged = new System.Reactive.Subjects.Subject<Unit>();

        public ObservableCollection<IMediaUploadItem> Uploads { get; } = new ObservableCollection<IMediaUploadItem>();
        public IObservable<Unit> WhenUploadsChanged => whenUploadsChanged;

        public Task Upload(string fileName, Stream body, Stream thumbnail)
        {
            throw new NotImplementedException();
        }
    }
}

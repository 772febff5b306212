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
}

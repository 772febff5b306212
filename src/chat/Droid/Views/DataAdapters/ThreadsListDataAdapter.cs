/*
 * Binds the rows of a thread list, choosing each row's layout from the thread's type rather than
 * from the adapter's template.
 */
using Android.Content;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Chat.Droid;
using Android.Widget;
using Chat.Core.Model;

namespace Chat.Droid.Views.DataAdapters
{
    public class ThreadsListDataAdapter : MvxAdapter
    {
        public ThreadsListDataAdapter(Context context,
            IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            var item = this.GetRawItem(position);

            return this.GetBindableView(convertView, item, templateId);
        }

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            // Private groups get their own row layout, and every other ThreadType uses
            // ChatsListItem. The templateId passed in is overwritten, so the layout depends only
            // on the source, which must be a LastThread.
            if (((LastThread)source).ThreadType == ThreadType.PrivateGroup)
            {
                templateId = Resource.Layout.ChatsListItemPrivateGroup;
            }
            else
            {
                templateId = Resource.Layout.ChatsListItem;
            }

            var bindableView = base.GetBindableView(convertView, source, templateId);
            return bindableView;
        }
    }
}

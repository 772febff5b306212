// Part of the Android host stand-in: the platform dialog fragment (Android.App.DialogFragment). It shows the dialog it
// creates while it is started and leaves its activity when the dialog is dismissed.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        private bool dismissed;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(0, this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            Dialog?.Dismiss();
            Activity?.FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog == null)
            {
                // The dialog is made at the first start here, with no saved state passed in; the
                // platform class creates it earlier, while the fragment's view is being built.
                Dialog = OnCreateDialog(null);
                Dialog.SetCancelable(Cancelable);
                Dialog.SetOnDismissListener(this);
            }
            Dialog.Show();
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroy()
        {
            dismissed = true;
            Dialog?.Dismiss();
            base.OnDestroy();
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!dismissed)
            {
                Dismiss();
            }
        }
    }
}

/*
 * Shows the view model's security question and copies the typed answer back to it when CommitEdit
 * is called. A null view model leaves the question blank and makes CommitEdit do nothing.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.UI.Login;

namespace chat.Droid.App.Login.Fragments {

    public class SecurityAnswerFragment : LoginFragment<ILoginAnswerSecurityQuestion>
    {
        public SecurityAnswerFragment() { }

        EditText etAnswer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LoginSecurityAnswerFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var tvQuestion = view.FindViewById<TextView>(Resource.Id.tvQuestion);

            etAnswer = view.FindViewById<EditText>(Resource.Id.etAnswer);

            // The question is read once, when the view is created.
            tvQuestion.Text = Vm?.SecurityQuestion;
        }

        public override void CommitEdit()
        {
            if (Vm != null)
            {
                // The answer is copied only here, not on each keystroke, so the view model sees it
                // only after CommitEdit runs.
                Vm.SecurityAnswer = etAnswer.Text;
            }
        }
    }
}

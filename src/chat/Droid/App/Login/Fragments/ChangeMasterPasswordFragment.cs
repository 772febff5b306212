/*
 * Collects a new master password and its confirmation for a login step, with a live strength bar.
 * Each edit of the password field feeds the text into one shared EvdavanPassword instance; its
 * Score sets the bar's progress and its ScoreColor tints the bar. An empty field resets the bar to
 * score 0 with a fixed default color. CommitEdit copies both fields to the view model only when it
 * is called, not on every keystroke.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Common;
using CalraRen.Chat;

namespace chat.Droid.App.Login.Fragments {
    public class ChangeMasterPasswordFragment : LoginFragment<CalraRen.Chat.UI.Login.ILoginChangeMasterPassword>
    {
        public ChangeMasterPasswordFragment()
        {
        }

        EditText password;
        EditText confirmPassword;
        ProgressBar passwordStrength;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LoginChangeMasterPasswordFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            password = view.FindViewById<EditText>(Resource.Id.etPassword);

            confirmPassword = view.FindViewById<EditText>(Resource.Id.etConfirmPassword);

            passwordStrength = view.FindViewById<ProgressBar>(Resource.Id.password_strength);

            password.TextChanged += (sender, e) => {
                var pass = password.Text;
                var score = 0;
                // These are the values shown when the field is empty.
                var color = new CalraRen.Chat.Model.ThemeColor("555555");
                if (!string.IsNullOrEmpty(pass))
                {
                    // The same instance is reused for every keystroke, and Value must be set
                    // before Score and ScoreColor are read.
                    evdavanPassword.Value = pass;
                    score = evdavanPassword.Score;
                    color = evdavanPassword.ScoreColor;
                }

                passwordStrength.Progress = score;

                // Builds the Android color from the model's R, G, B and A parts so the bar can be
                // tinted with it.
                Android.Graphics.Color barColor = new Android.Graphics.Color(color.R, color.G, color.B, color.A);
                passwordStrength.ProgressTintList = ColorStateList.ValueOf(barColor);
            };
        }

        /// <summary>
        /// Created when the fragment is constructed, so it already exists when the text handler
        /// first fires.
        /// </summary>
        readonly CalraRen.Chat.Model.EvdavanPassword evdavanPassword = new CalraRen.Chat.Model.EvdavanPassword();

        public override void CommitEdit()
        {
            if (Vm != null)
            {
                Vm.Password = password.Text;
                Vm.ConfirmPassword = confirmPassword.Text;
            }
        }
    }
}

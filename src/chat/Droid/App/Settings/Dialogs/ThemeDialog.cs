/*
 * Lets the user pick a colour theme from a grid and previews each choice by applying it as soon as
 * it is clicked. The theme in use when the dialog opens is kept, and the Cancel button or
 * cancelling the dialog puts it back. OK does not apply a theme again; it saves the name of the
 * picked theme, or of the original one if none was picked, under ThemeFileName in common storage.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using chat.Droid.App.Settings.Adapters;
using chat.Droid.Framework;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.Storage;

namespace chat.Droid.App.Settings.Dialogs
{
    class ThemeDialog : Android.Support.V4.App.DialogFragment
    {
        private ITheme originalTheme;
        private ITheme newTheme;
        private ThemesAdapter themesAdapter;
        private ITheme[] themes;
        
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);
            originalTheme = ChatApp.Instance.ThemeManager.CurrentTheme;
            var builder = new AlertDialog.Builder(Activity);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.ThemeDialogLayout, null);

            // The theme named "Blue" is left out of the grid.
            themes = ChatApp.Instance.ThemeManager.Themes.Where(x => x.Name != "Blue").ToArray();
            themesAdapter = new ThemesAdapter(Activity, themes);
            view.FindViewById<GridView>(Resource.Id.gv_themes_dialog).Adapter = themesAdapter;
            view.FindViewById<GridView>(Resource.Id.gv_themes_dialog).ItemClick += ThemeSelected;

            builder.SetNegativeButton(TranslationExtensions.Tr("Cancel"), ((senderAlert, args) =>
            {
                ChatApp.Instance.ThemeManager.SetTheme(originalTheme);
            }));

            builder.SetPositiveButton(TranslationExtensions.Tr("Ok"), ((senderAlert, args) =>
            {
                // The preview has already applied the theme, so only its name is stored here; with
                // no pick the original name is written back.
                ChatApp.Instance.CommonStorage.Strings["ThemeFileName"] = newTheme?.Name ?? originalTheme.Name;
            }));

            builder.SetView(view);
            
            return builder.Create();
        }

        /// <summary>
        /// Cancelling by back or a tap outside restores the original theme, as the Cancel button
        /// does.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            ChatApp.Instance.ThemeManager.SetTheme(originalTheme);
        }

        private void ThemeSelected(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The grid position indexes the same filtered array the adapter was given.
            newTheme = themes[e.Position];
            ChatApp.Instance.ThemeManager.SetTheme(newTheme);
            // Redraws the grid after the theme change so its cells are drawn again under the new
            // theme.
            themesAdapter.NotifyDataSetChanged();
        }
    }
}

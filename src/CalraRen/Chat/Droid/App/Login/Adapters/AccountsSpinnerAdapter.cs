/*
 * Binds an array of accounts to a spinner. The closed spinner shows each account's enterprise
 * domain, or its email if there is no domain. The open list also shows an icon per row, and treats
 * an entry whose email equals the translated "add_new" text as an add-account row. Both views
 * reuse a recycled view when one is passed in and otherwise inflate their own layouts.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using CalraRen.Chat.Model;
using chat.Droid;

namespace CalraRen.Chat.Droid.App.Login.Adapters
{
    class AccountsSpinnerAdapter : BaseAdapter<IAccountId>
    {
        /// <summary>
        /// Never null after construction, because a null argument is replaced by an empty array, so
        /// Count is 0 and the spinner shows no rows.
        /// </summary>
        public readonly IAccountId[] Accounts;
        public AccountsSpinnerAdapter(IAccountId[] accounts)
        {
            this.Accounts = accounts ?? new IAccountId[] {};
        }

        public override IAccountId this[int position] => this.Accounts[position];

        public override int Count => this.Accounts.Count();

        /// <summary>
        /// The id is simply the row index, so ids change if the array order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// For the collapsed spinner, a non-empty EnterpriseDomain wins over Email; for example, a
        /// domain of "corp" shows "corp" even when an email is set.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ??
                   ((LayoutInflater) parent.Context.GetSystemService("layout_inflater")).Inflate(
                       Resource.Layout.view_login_spinner_item, null);

            var item = this[position];
            var textView = view.FindViewById<TextView>(Resource.Id.title);
            if (String.IsNullOrEmpty(item.EnterpriseDomain))
            {
                textView.Text = item.Email;
            }
            else
            {
                textView.Text = item.EnterpriseDomain;
            }
            return view;
        }

        /// <summary>
        /// Both branches set the image explicitly, so a recycled view never keeps the icon of the
        /// row it last showed.
        /// </summary>
        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ??
                   ((LayoutInflater)parent.Context.GetSystemService("layout_inflater")).Inflate(
                       Resource.Layout.activity_spinner_item, null);
            
            var item = this[position];
            var textView = view.FindViewById<TextView>(Resource.Id.title);
            // The add-account entry is recognised only by comparing its Email with the translated
            // text, so any account whose email equals that text would also get the plus icon.
            if (item.Email == TranslationExtensions.Tr("add_new"))
            {
                view.FindViewById<ImageView>(Resource.Id.accountImageView).SetImageResource(Resource.Drawable.plus_12);
                textView.Text = item.Email;
            }
            else
            {
                // The default icon is for email-only accounts; it is replaced by the branding icon
                // when an enterprise domain is shown.
                var resource = Resource.Drawable.at_12;
                if (String.IsNullOrEmpty(item.EnterpriseDomain))
                {
                    textView.Text = item.Email;
                }
                else
                {
                    textView.Text = item.EnterpriseDomain;
                    resource = Resource.Drawable.branding_12;
                }

                view.FindViewById<ImageView>(Resource.Id.accountImageView).SetImageResource(resource);
            }

            return view;
        }
    }
}

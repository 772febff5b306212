// Stand-in for Xamarin.Mobile's contacts (Xamarin.Contacts): the address book is the phone book that the host keeps
// (contacts.json, read through the contacts provider); reading it needs the contacts permission, which the host grants.
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;

namespace Xamarin.Contacts
{
    public class AddressBook
    {
        private readonly Context context;

        public AddressBook(Context context)
        {
            this.context = context;
        }

        public Task<bool> RequestPermission() => Task.FromResult(context.CheckSelfPermission(Android.Manifest.Permission.ReadContacts) == Permission.Granted);
    }
}

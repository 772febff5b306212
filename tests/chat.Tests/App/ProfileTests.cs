/*
 * Tests Ann's own account screen, which is reached from the drawer. The constructor only creates
 * the account. Each test first does its own setup, such as adding a contact or changing the
 * account through Admin, and then calls OpenAccount. OpenAccount signs in, opens the drawer, picks
 * the account entry, and waits until the name field holds the name given at creation. The tests
 * then edit fields, hand the camera a generated picture, or verify the email with codes read from
 * the server's Outbox, and check the screens that follow.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Server;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann is signed in and opens her account from the drawer.
    /// </summary>
    [Collection("Device")]
    public class ProfileTests : ServerTest
    {
        private const string Password = "correct horse 42";

        /// <summary>
        /// This field is kept so a test can make another account a contact of Ann after the
        /// constructor has run.
        /// </summary>
        private readonly CalraRen.Chat.Model.Account ann;

        public ProfileTests()
        {
            ann = CreateAccount("ann@example.com", Password);
        }

        private void OpenAccount()
        {
            SignIn("ann@example.com", Password);
            Host.SelectMenuItem("home");
            // Waiting for "drawer-open" in the screen text makes sure the drawer is shown before
            // one of its items is selected.
            WaitFor("drawer-open");
            Host.SelectMenuItem("nav_account");
            WaitFor("EditText #etUsername \"Ann Lee\"");
        }

        [Fact]
        public void ANameAndStatusSavedShowInTheDrawerAndOnAContactsProfile()
        {
            // The contact is made before OpenAccount signs in, so Ann's session starts with Bob
            // already in her contacts.
            MakeContacts(ann, CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed"));
            OpenAccount();
            Host.TypeText("etUsername", "Ann Brook");
            Host.TypeText("etStatusMessage", "On leave");
            Host.SelectMenuItem("save");
            WaitFor("activity chat.Droid.App.Main.MainActivity");
            Host.SelectMenuItem("home");
            // The wait targets the drawer header's name field, and the same screen must also carry
            // the saved status.
            Assert.Contains("\"On leave\"", WaitFor("EditText #all_uis_full_name \"Ann Brook\""));

            Host.SelectMenuItem("nav_logout");
            // Signing in as Bob shows the change from the other side, through Bob's contact list
            // and Ann's profile.
            SignIn("bob@example.com", Password);
            Host.SelectItem("vpMainContent", 1);
            WaitFor("\"Ann Brook\"");
            Host.Tap("iv_more");
            Host.PressDialogButton("View Profile");
            // The doubled quotes show that the profile wraps the status text in quotation marks.
            Assert.Contains("TextView #tv_status \"\"On leave\"\"", WaitFor("ViewProfileActivity"));
        }

        [Fact]
        public void APhotoFromTheCameraIsCroppedAndBecomesTheAvatar()
        {
            OpenAccount();
            Host.Tap("ivAvatar");
            Host.PressDialogButton("Take Photo");
            // Pick hands the camera request the PNG file that Photo writes.
            Host.Pick(Photo());
            WaitFor("activity chat.Droid.App.EditProfile.Crop.CropActivity");
            // Cropping returns to the profile screen. The whole source picture is one colour, so
            // any crop of it keeps that colour.
            Host.SelectMenuItem("itemCrop");
            WaitFor("ProfileActivity");
            Host.Back();
            Host.SelectMenuItem("home");
            WaitFor("drawer-open");
            // The avatar updates in the background, so the loop polls up to 50 times, 100 ms apart
            // (about 5 s). The assertion that follows reports the failure if the avatar never
            // turns teal.
            for (var i = 0; i < 50 && Middle("all_uis_avatar") != SkiaSharp.SKColors.Teal; i++)
            {
                Host.Wait(100);
            }
            Assert.Equal(SkiaSharp.SKColors.Teal, Middle("all_uis_avatar"));
        }

        /// <summary>
        /// The colour in the middle of the picture the view shows.
        /// </summary>
        private SkiaSharp.SKColor Middle(string id)
        {
            // The casts expect an ImageView that holds a BitmapDrawable; any other drawable throws
            // InvalidCastException.
            var bitmap = ((Android.Graphics.Drawables.BitmapDrawable) ((Android.Widget.ImageView) Host.FindView(id)).Drawable).Bitmap;
            // GetPixel returns a packed ARGB int, which is turned through uint into SKColor's own
            // packed form. Opaque teal, for example, is 0xFF008080.
            return (SkiaSharp.SKColor) (uint) bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        }

        [Fact]
        public void TheEmailIsVerifiedWithTheCodeAfterAWrongOneIsRefused()
        {
            OpenAccount();
            Host.Tap("Verify*");
            WaitFor("VerifyEmailActivity");
            // A made-up code that the server must refuse.
            Host.TypeText("etCode", "12345");
            Host.Tap("tvNext");
            WaitFor("The code is not correct.");
            Host.PressDialogButton("positive");
            Host.Tap("tvResendCode");
            var outbox = Server.Services.GetRequiredService<Outbox>();
            // The loop waits until a second message to the address is in the Outbox, so that
            // LastCode returns the resent code rather than the one sent earlier.
            for (var i = 0; i < 50 && outbox.Messages.Count(m => m.Address == "ann@example.com") < 2; i++)
            {
                Host.Wait(100);
            }
            Host.TypeText("etCode", LastCode("ann@example.com"));
            Host.Tap("tvNext");
            Assert.Contains("\"Verified\"", WaitFor("activity chat.Droid.App.EditProfile.ProfileActivity"));
        }

        [Fact]
        public void TheAccountRowsShowThePhoneTheStorageAndTheExpiredTrial()
        {
            // The trial is ended on the server before sign-in, so the app loads the expired state
            // when it opens the account.
            Admin("end-trial", new {email = "ann@example.com"});
            OpenAccount();
            var screen = WaitFor("(Expired)");
            // The phone is CreateAccount's default number, nothing has been uploaded, so usage
            // reads 0 B, and the quota shown is 1 GB.
            Assert.Contains("\"+15550001111\"", screen);
            Assert.Contains("\"Used 0 B\"", screen);
            Assert.Contains("\"1 GB\"", screen);
        }

        /// <summary>
        /// A picture in the device's folder, for the camera to hand over.
        /// </summary>
        private string Photo()
        {
            // Writing into the device folder means DeviceTest's Dispose deletes the file along
            // with that folder.
            var path = System.IO.Path.Combine(DeviceDir, "face.png");
            using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
            {
                bitmap.Erase(SkiaSharp.SKColors.Teal);
                using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                {
                    System.IO.File.WriteAllBytes(path, data.ToArray());
                }
            }
            return path;
        }
    }
}

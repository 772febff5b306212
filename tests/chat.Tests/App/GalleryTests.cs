/*
 * Runs the gallery tab end to end against a live server. Each test uploads generated files from
 * the device folder through the floating button and the picker, then checks the screen description
 * that WaitFor returns along with the app's synced storage. Photo and Video write the input files,
 * and UploadTwo and OpenPreview are the steps the tests share. The constructor leaves every test
 * on the gallery with two linked accounts and a small storage plan. Tests that use a second phone
 * call NewDevice and sign in again, so what they check there has come back from the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using SkiaSharp;
using Xunit;

namespace chat.Tests.App
{
    /// <summary>
    /// Ann and Bob are contacts of each other; Ann is signed in, on the Gallery tab. Each plan
    /// holds 50 kB of blobs.
    /// </summary>
    [Collection("Device")]
    public class GalleryTests : ServerTest
    {
        private const string Password = "correct horse 42";

        /// <summary>
        /// The storage argument sets the plan size. The 400-pixel noise photos overrun it, and the
        /// 64-pixel single-colour ones stay under it.
        /// </summary>
        public GalleryTests() : base("--storage", "50000")
        {
            var ann = CreateAccount("ann@example.com", Password);
            var bob = CreateAccount("bob@example.com", Password, "+15550002222", "Bob Reed");
            MakeContacts(ann, bob);
            SignIn("ann@example.com", Password);
            // Index 2 picks the third tab of the main pager. Waiting for the tab's empty-state
            // text confirms it has loaded before any test acts.
            Host.SelectItem("vpMainContent", 2);
            WaitFor("Your images will be securely stored here.");
        }

        /// <summary>
        /// A picture in the device's folder, of one colour, or of noise (which stays large as JPEG).
        /// </summary>
        private string Photo(string name, SKColor color, int side = 64)
        {
            var path = Path.Combine(DeviceDir, name);
            // The fixed seed makes the noise, and so the file size, the same on every run.
            var random = new Random(1);
            using (var bitmap = new SKBitmap(side, side))
            {
                bitmap.Erase(color);
                // The side > 64 test sits in the loop condition, so a default 64-pixel picture
                // stays one colour. Only larger pictures get noise, and a side of 400 rewrites all
                // 160,000 pixels.
                for (var i = 0; side > 64 && i < side * side; i++)
                {
                    // Pixel i goes to column i % side and row i / side. For example, with side
                    // 400, i = 401 lands at column 1 of row 1.
                    bitmap.SetPixel(i % side, i / side, new SKColor((uint) random.Next()));
                }
                using (var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                {
                    File.WriteAllBytes(path, png.ToArray());
                }
            }
            return path;
        }

        /// <summary>
        /// A video in the device's folder: the MP4 boxes of one second of 64x64.
        /// </summary>
        private string Video(string name)
        {
            // Writes v as four big-endian bytes, the byte order MP4 box headers use.
            static byte[] Be(int v) => new[] {(byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v};
            // Builds an MP4 box: a 4-byte size that counts the 8 header bytes plus all bodies,
            // then the 4-letter type. For example, the hdlr box below is 8 + 8 + 4 + 12 = 32
            // bytes.
            static byte[] Box(string type, params byte[][] body) =>
                Be(8 + body.Sum(b => b.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(body.SelectMany(b => b)).ToArray();
            var path = Path.Combine(DeviceDir, name);
            // In mvhd, 12 zero bytes come before a timescale of 1000 and a duration of 1000, which
            // gives one second. tkhd ends with width and height in 16.16 fixed point, where 64 <<
            // 16 means 64.0. hdlr's "vide" handler marks the track as video. The file is only this
            // header tree, with no media data box.
            File.WriteAllBytes(path, Box("moov", Box("mvhd", new byte[12], Be(1000), Be(1000), new byte[80]),
                Box("trak", Box("tkhd", new byte[76], Be(64 << 16), Be(64 << 16)), Box("mdia", Box("hdlr", new byte[8], Encoding.ASCII.GetBytes("vide"), new byte[12])))));
            return path;
        }

        /// <summary>
        /// Uploads two photos from the Gallery tab's button and waits for the grid.
        /// </summary>
        private string UploadTwo()
        {
            Host.Tap("new_fab_main");
            Host.Pick(Photo("beach.png", SKColors.Teal), Photo("hill.png", SKColors.Green));
            // The snackbar confirms both uploads. The second wait returns the screen once the grid
            // lists an entry [2], and the callers search that text.
            WaitFor("snackbar: Files Uploaded");
            return WaitFor("      [2]\n");
        }

        private void OpenPreview()
        {
            // Opens grid item 1 in the full-screen preview.
            Host.SelectItem("rvGallery", 1);
            WaitFor("ImagePreviewActivity");
        }

        [Fact]
        public void TwoPhotosUploadedAreInTheGridAndThePreview()
        {
            Assert.Contains("#iv_gallery image", UploadTwo());
            var items = ChatApp.Instance.Sync.Storage.GetAllGalleryItems();
            Assert.Equal(2, items.Length);
            // The bytes the external storage returns for the first item do not decode as an image,
            // so the server does not hold the plain PNG.
            Assert.Null(SKCodec.Create(new MemoryStream(ChatApp.Instance.ExternalStorage.Download(items[0].Id).Result)));

            OpenPreview();
            var preview = WaitFor("#rv_preview");
            // Swiping moves the preview to the other photo. Together, the two screen descriptions
            // must mention every item's id.
            Host.Swipe("rv_preview", true);
            var swiped = WaitFor("[1]\n");
            Assert.All(items, x => Assert.Contains(x.Id, preview + swiped));
            Host.SelectMenuItem("action_toggle_favorite");
            // Exactly one item is a favourite after the toggle, and it is the one shown after the
            // swipe.
            var second = ChatApp.Instance.Sync.Storage.GetAllGalleryItems().Single(x => x.IsFavorite);
            Assert.Contains(second.Id, swiped);
            Host.Back();

            // Ann's other phone has the same gallery, from the server.
            NewDevice();
            Step("Welcome Back", ("etEmail", "ann@example.com"));
            Step("Verification", ("etPassword", Password));
            // The third step needs the code last sent to the account's phone, because the second
            // device goes through verification.
            Step("MainActivity", ("etVerificationCode", LastCode("+15550001111")));
            Host.SelectItem("vpMainContent", 2);
            Assert.Contains("#iv_gallery image", WaitFor("      [2]\n"));
            // The favourite flag set on the first device arrives with the items synced to the
            // second.
            Assert.Equal(second.Id, ChatApp.Instance.Sync.Storage.GetAllGalleryItems().Single(x => x.IsFavorite).Id);
        }

        [Fact]
        public void APhotoDeletedInThePreviewLeavesTheGrid()
        {
            UploadTwo();
            OpenPreview();
            Host.SelectMenuItem("action_delete");
            Host.PressDialogButton("positive");
            Host.Back();
            // A main screen without an entry [2] means the grid shrank to one item after the
            // delete was confirmed.
            Assert.DoesNotContain("      [2]\n", WaitFor("MainActivity"));
            var left = ChatApp.Instance.Sync.Storage.GetAllGalleryItems().Single();
            // The usage text must begin with the remaining item's stored size as FormatBytes
            // prints it, so the deleted blob no longer counts toward the plan.
            WaitFor($"\"{CalraRen.Chat.Model.ChatLicense.FormatBytes(ChatApp.Instance.ExternalStorage.Download(left.Id).Result.Length)} of ");
        }

        [Fact]
        public void AFavouriteIsStarredAndFiltered()
        {
            UploadTwo();
            // tvSelect switches the grid into selection mode. The pause lets the selection of item
            // 2 settle before the action button is tapped.
            Host.Tap("tvSelect");
            Host.SelectItem("rvGallery", 2);
            Host.Wait(500);
            Host.Tap("ivFavorite");
            WaitFor("CheckBox #cb_select");
            // Filter entry 2 shows favourites. With one starred photo, the grid has an entry [1]
            // and none at [2].
            Host.SelectItem("spFilter", 2);
            var screen = WaitFor("\"Favorites\"");
            Assert.Contains("      [1]\n", screen);
            Assert.DoesNotContain("      [2]\n", screen);
        }

        [Fact]
        public void APhotoSharedFromThePreviewIsSentToTheContact()
        {
            UploadTwo();
            OpenPreview();
            Host.SelectMenuItem("action_share");
            WaitFor("\"Select Contact\"");
            Host.Tap("Bob Reed");
            WaitFor("ConversationActivity");
            // Both sharing tests end once the conversation screen shows this canvas view after the
            // contact is picked.
            WaitFor("SKCanvasView #skcvAnimation");
        }

        [Fact]
        public void APhotoSharedFromTheGridIsSentToTheContact()
        {
            UploadTwo();
            Host.Tap("tvSelect");
            Host.SelectItem("rvGallery", 2);
            Host.Wait(500);
            Host.Tap("ivShare");
            WaitFor("\"Select Contact\"");
            Host.Tap("Bob Reed");
            WaitFor("ConversationActivity");
            WaitFor("SKCanvasView #skcvAnimation");
        }

        [Fact]
        public void AVideoPickedFromOutsideThePhonesMediaIsUploadedAsAVideo()
        {
            Host.Tap("new_fab_main");
            // The clip comes from the device folder rather than the phone's media library. The
            // stored item must still have the video attachment type.
            Host.Pick(Video("clip.mp4"));
            WaitFor("snackbar: Files Uploaded");
            Assert.Equal(ChatAttachmentType.Video, ChatApp.Instance.Sync.Storage.GetAllGalleryItems().Single().AttachmentType());
        }

        /// <summary>
        /// The sheet offers it again; "cancel all" takes it away, without "Files Uploaded". The
        /// uploads after it have rows of their own.
        /// </summary>
        [Fact]
        public void AnUploadPastThePlansStorageIsOfferedAgain()
        {
            Host.Tap("new_fab_main");
            // A 400-pixel noise photo is refused against the plan, and nothing reaches storage.
            Host.Pick(Photo("noise.png", SKColors.Black, 400));
            WaitFor("Upload failed. Tap to retry.");
            Assert.Empty(ChatApp.Instance.Sync.Storage.GetAllGalleryItems());

            // After cancelling from the sheet, the uploads list is gone and no success snackbar
            // has appeared.
            Host.Tap("tv_cancel");
            var screen = WaitFor("MainActivity");
            Assert.DoesNotContain("#uploads_recycler", screen);
            Assert.DoesNotContain("Files Uploaded", screen);

            Host.Tap("new_fab_main");
            Host.Pick(Photo("hill.png", SKColors.Green));
            WaitFor("snackbar: Files Uploaded");
            Host.Tap("new_fab_main");
            Host.Pick(Photo("rock.png", SKColors.Black, 400));
            // The failed row is named after the converted file, which is the picked name with .jpg
            // appended. This shows that a later upload gets a row of its own.
            Assert.Contains("\"rock.png.jpg\"", WaitFor("Upload failed. Tap to retry."));
        }

        /// <summary>
        /// A refused upload's row keeps its retry, once, while a later upload is stored.
        /// </summary>
        [Fact]
        public void ARefusedUploadKeepsItsRetryAfterALaterOneIsStored()
        {
            Host.Tap("new_fab_main");
            Host.Pick(Photo("noise.png", SKColors.Black, 400));
            WaitFor("Upload failed. Tap to retry.");
            Host.Tap("new_fab_main");
            Host.Pick(Photo("hill.png", SKColors.Green));
            // The later upload reaches the grid first. The refused row must still show its retry,
            // with no UPLOADING status and exactly one refresh icon on the screen.
            WaitFor("#iv_gallery image");
            var screen = WaitFor("Upload failed. Tap to retry.");
            Assert.DoesNotContain("UPLOADING", screen);
            Assert.Single(Regex.Matches(screen, "src=ic_refresh"));
        }
    }
}

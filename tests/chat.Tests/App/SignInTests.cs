using Xunit;

namespace chat.Tests.App
{
    [Collection("Device")]
    public class SignUpTests : DeviceTest
    {
        public SignUpTests() : base(true)
        {
        }

        [Fact]
        public void ANewEmailSignsUpThroughEveryStepToTheMainScreen()
        {
            Step("Super Fast Signup", ("etEmail", "ann@example.com"));
            Step("Verification", ("etFullName", "Ann Lee"), ("etMasterPassword", "correct horse 42"), ("etPhoneNumber", "555 000 1234"));
            Step("Security Question", ("etVerificationCode", LastCode("+15550001234")));
            Step("activity chat.Droid.App.Main.MainActivity", ("etCreateSecurityQuestion", "First pet?"), ("etSecurityAnswer", "Rex"),
                ("etConfirmSecurityAnswer", "rex"));
            WaitFor("\"Start a conversation.\"");
        }
    }
}

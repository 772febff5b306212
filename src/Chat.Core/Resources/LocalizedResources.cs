/*
 * Fixed English texts the core's screens show. Being constants, each value is copied by the
 * compiler into the code that reads it, so changing one needs that code rebuilt.
 */
namespace Chat.Core.Resources
{
    /// <summary>The core's texts that the screens show.</summary>
    public static class LocalizedResources
    {
        public const string Attachments_Audio_FailedToPlay = "This audio file could not be played.";
        public const string Away_Screen_Title = "Away message";
        public const string Away_TimeFrame_Label = "Time frame";
        public const string Away_Label_Placeholder = "Write your away message";
        /// <summary>
        /// Away_Label_EscalateTo heads the contact field; Away_Label_EscalateSwitch labels the
        /// switch that turns escalation on.
        /// </summary>
        public const string Away_Label_EscalateTo = "Escalate to";
        public const string Away_Label_EscalateSwitch = "Escalate urgent messages";
        public const string ContactsPicker_AddContactsPrompt = "Add contacts";
        public const string Passcode_Label = "Passcode";
        public const string Passcode_Requirement_Enable = "Your organization requires a passcode. Please set one up.";
        public const string Settings_LogView_Label = "Log token:";
        public const string Settings_LogView_PreLabel = "Upload the log to get its token.";
        public const string SlideCancelHint_Slide = "Slide to cancel";
        public const string SlideCancelHint_Release = "Release to cancel";
    }
}

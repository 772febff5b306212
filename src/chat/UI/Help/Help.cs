/*
 * HelpVM holds the help screen's three entries, each pairing a caption translated through Tr with
 * a HelpItemType that names its kind.
 */
using System.Collections.Generic;
using CalraRen.Chat;

namespace chat.UI.Help
{
    public enum HelpItemType
    {
        Terms,
        PrivacyPolicy,
        Support
    }

    public class HelpItem
    {
        public HelpItem(string caption, HelpItemType type)
        {
            Caption = caption;
            Type = type;
        }

        public string Caption { get; }
        public HelpItemType Type { get; }
    }

    /// <summary>
    /// The entries of the help screen.
    /// </summary>
    public class HelpVM
    {
        /// <summary>
        /// The captions are computed by Tr when the HelpVM is constructed and are not recomputed
        /// after that.
        /// </summary>
        public IEnumerable<HelpItem> HelpItems { get; } = new[]
        {
            new HelpItem("footer.new_terms".Tr("Terms of Use"), HelpItemType.Terms),
            new HelpItem("footer.new_privacy".Tr("Privacy Policy"), HelpItemType.PrivacyPolicy),
            new HelpItem("help_support".Tr("Support"), HelpItemType.Support)
        };
    }
}

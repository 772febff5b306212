using System;
using System.Collections.Generic;

namespace CalraRen.Chat.UI.Dna
{
    public enum DnaItemTypes
    {
        Fingerprint,
        SmartWatch,
        TwoFactor
    }

    /// <summary>
    /// One way of proving it is the user: fingerprint, two-factor codes, ...
    /// </summary>
    public class DnaItem
    {
        public DnaItem(string title, string description, DnaItemTypes type)
        {
            Title = title;
            Description = description;
            Type = type;
        }

        public string Title { get; }
        public string Description { get; }
        public DnaItemTypes Type { get; }
    }

    /// <summary>
    /// The user's security settings ("DNA").
    /// </summary>
    public interface IDna
    {
        IEnumerable<DnaItem> DnaItems { get; }
        bool IsFingerprintEnabled { get; }
        void FingerprintAuthenticationClicked();
    }

    public class DnaVM : IDna
    {
        private readonly IGenericPlatform<IBiometrics, IKeyStore> platform;
        private readonly AccountManager accountManager;

        public DnaVM(IGenericPlatform<IBiometrics, IKeyStore> platform, AccountManager accountManager)
        {
            this.platform = platform;
            this.accountManager = accountManager;
        }

        public IEnumerable<DnaItem> DnaItems { get; } = new[]
        {
            new DnaItem("dna_fingerprint".Tr("Fingerprint"), "dna_fingerprint_desc".Tr("Sign in with your fingerprint instead of your master password."),
                DnaItemTypes.Fingerprint),
            new DnaItem("dna_two_factor".Tr("Two-Factor Authentication"), "otp_oneline_desc".Tr("Use a one-time code as a second step when you sign in."),
                DnaItemTypes.TwoFactor)
        };

        public bool IsFingerprintEnabled => accountManager.IsFingerprintEnabledFor(accountManager.CurrentAccount?.Email);

        public void FingerprintAuthenticationClicked()
        {
            throw new NotImplementedException();
        }
    }
}

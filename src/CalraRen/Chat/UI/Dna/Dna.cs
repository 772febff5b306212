/*
 * DnaVM lists the sign-in methods the user can manage and toggles fingerprint sign-in for the
 * current account. The enabled state is read from AccountManager by the account's email each time
 * it is asked for. The click handler goes one of two ways. Turning fingerprint sign-in off deletes
 * the key-store entry and clears the flag. Turning it on first asks the platform's biometrics to
 * authenticate. Only on a match does it store the decrypted master password under
 * BiometricPasswordKey and set the flag.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text;

namespace CalraRen.Chat.UI.Dna
{
    /// <summary>
    /// Tags each DnaItem with the kind of method it offers.
    /// </summary>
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

        /// <summary>
        /// Built once per instance with two entries, Fingerprint and TwoFactor; no item uses
        /// SmartWatch.
        /// </summary>
        public IEnumerable<DnaItem> DnaItems { get; } = new[]
        {
            new DnaItem("dna_fingerprint".Tr("Fingerprint"), "dna_fingerprint_desc".Tr("Sign in with your fingerprint instead of your master password."),
                DnaItemTypes.Fingerprint),
            new DnaItem("dna_two_factor".Tr("Two-Factor Authentication"), "otp_oneline_desc".Tr("Use a one-time code as a second step when you sign in."),
                DnaItemTypes.TwoFactor)
        };

        /// <summary>
        /// Not cached: each read asks AccountManager again, and with no current account the email
        /// it passes is null.
        /// </summary>
        public bool IsFingerprintEnabled => accountManager.IsFingerprintEnabledFor(accountManager.CurrentAccount?.Email);

        /// <summary>
        /// The key-store entry that keeps the master password for fingerprint sign-in.
        /// </summary>
        public static string BiometricPasswordKey(string email) => "biometric:" + email;

        /// <summary>
        /// Turns fingerprint sign-in off, or on once a matching finger touches the sensor: the master
        /// password then goes to the device's key store.
        /// </summary>
        public void FingerprintAuthenticationClicked()
        {
            // The account is captured once, so the biometric callback below stores the password
            // for this account even if the current account changes meanwhile.
            var account = accountManager.CurrentAccount;
            if (account == null)
            {
                return;
            }
            // Turning off needs no biometric check: the stored password is removed before the flag
            // is cleared.
            if (IsFingerprintEnabled)
            {
                platform.KeyStore.DeleteKey(BiometricPasswordKey(account.Email));
                accountManager.SetFingerprintEnabled(account.Email, false);
                return;
            }
            // The callback runs wherever Authenticate emits, so the failure dialog is posted to
            // the main thread.
            platform.Biometrics.Authenticate("dna_fingerprint_reason".Tr("Touch the sensor to turn on fingerprint sign-in."))
                .Subscribe(matched =>
                {
                    if (!matched)
                    {
                        platform.BeginInvokeOnMainThread(() => platform.Dialogs.MessageDialog("dna_fingerprint".Tr("Fingerprint"),
                            "dna_fingerprint_not_recognized".Tr("The fingerprint was not recognized. Fingerprint sign-in stays off.")).Subscribe());
                        return;
                    }
                    // The entry name comes from BiometricPasswordKey, the same name the turn-off
                    // branch deletes; the flag is set only after StoreKey returns.
                    platform.KeyStore.StoreKey(BiometricPasswordKey(account.Email), Encoding.UTF8.GetBytes(account.DecryptMasterPassword()));
                    accountManager.SetFingerprintEnabled(account.Email, true);
                });
        }
    }
}

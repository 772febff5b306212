/*
 * Bundles what comes back from the vault's public-key request: the request code, the Android
 * result code and the parsed reply data. ProcessVaultPublicKeyUseCase checks IsSuccess first,
 * which is true only for Result.Ok, and only then reads the key from VaultPublicKeyResponseData.
 */
using Android.App;
using Android.Content;

namespace chat.Droid.App.Vault.Data
{
    public class VaultPublicKeyResponse
    {
        private readonly int requestCode;
        private readonly Result resultCode;
        public VaultPublicKeyResponseData VaultPublicKeyResponseData { get; }

        public VaultPublicKeyResponse(int requestCode, Result resultCode, VaultPublicKeyResponseData vaultPublicKeyResponseData)
        {
            this.requestCode = requestCode;
            this.resultCode = resultCode;
            this.VaultPublicKeyResponseData = vaultPublicKeyResponseData;
        }

        public bool IsSuccess()
        {
            return resultCode == Result.Ok;
        }

        public override string ToString()
        {
            return $"{nameof(VaultPublicKeyResponse)}{{" +
                   $"{nameof(requestCode)}={requestCode}" +
                   $", {nameof(resultCode)}={resultCode}" +
                   $", {nameof(VaultPublicKeyResponseData)}={VaultPublicKeyResponseData}}}";
        }
    }
}

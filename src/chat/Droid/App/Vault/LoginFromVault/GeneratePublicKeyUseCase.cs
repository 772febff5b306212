/*
 * Replaces any stored key pair with a freshly generated one and hands back its public key.
 * GenerateKeyPair clears storage first, then generates, then saves. If generation or saving
 * throws, the old pair is already gone and the result is Error with a null public key. Any
 * exception is caught and logged rather than passed up.
 */
using System;
using CalraRen.Chat.Crypto;
using CalraRen.Chat.Logging;
using chat.Droid.App.Vault.Data;

namespace chat.Droid.App.Vault.LoginFromVault
{
    public class GeneratePublicKeyUseCase
    {
        private static readonly Logger Log = new Logger(typeof(GeneratePublicKeyUseCase));
        
        private readonly IKeyPairStorageProvider keyPairStorageProvider;

        public GeneratePublicKeyUseCase(IKeyPairStorageProvider keyPairStorageProvider)
        {
            this.keyPairStorageProvider = keyPairStorageProvider;
        }

        public GenerateKeyPairUseCaseResult GenerateKeyPair()
        {
            try
            {
                ClearSavedKeyPair();

                Log.Debug("GenerateKeyPair: generating key-pair...");
                var keyPair = GeneratePublicPrivateKeyPair();
                Log.Debug("GenerateKeyPair: key-pair generated");

                SaveKeyPair(keyPair);
                
                return new GenerateKeyPairUseCaseResult(GenerateKeyPairUseCaseResult.Outcome.Success, keyPair.PublicKey);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return new GenerateKeyPairUseCaseResult(GenerateKeyPairUseCaseResult.Outcome.Error, null);
        }

        private KeyBytesPair GeneratePublicPrivateKeyPair()
        {
            var raw = EvdavanCrypto.GenerateKeyPair();
            // EvdavanCrypto.GenerateKeyPair returns a tuple; its first item is kept as the public
            // key and its second as the private key.
            return new KeyBytesPair(raw.Item1, raw.Item2);
        }

        private void SaveKeyPair(KeyBytesPair keyPair)
        {
            keyPairStorageProvider.SaveKeyPair(keyPair);
        }
        
        private void ClearSavedKeyPair()
        {
            keyPairStorageProvider.ClearSavedKeyPair();
        }
    }
}

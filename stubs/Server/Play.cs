// Stand-in for Google Play's check of a purchase (stubs/Server): a purchase is good when the store's signature of its JSON holds under the store's public key.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>
    /// Holds the store's public key given with --play-key (base64 SubjectPublicKeyInfo, as the Play Console shows it);
    /// with none, no purchase checks out.
    /// </summary>
    public sealed class Play
    {
        private readonly string publicKey;

        public Play(string publicKey)
        {
            this.publicKey = publicKey;
        }

        /// <summary>
        /// The purchase's JSON when the signature over it is the store's and it names this product and token; else null.
        /// </summary>
        internal JsonObject Check(string data, string signature, string sku, string token)
        {
            if (publicKey == null || data == null || signature == null)
            {
                return null;
            }

            using (var rsa = RSA.Create())
            {
                try
                {
                    rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        return null;
                    }
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            var purchase = JsonNode.Parse(data) as JsonObject;
            return purchase?["productId"]?.GetValue<string>() == sku && purchase["purchaseToken"]?.GetValue<string>() == token
                   && purchase["purchaseState"]?.GetValue<int>() == 0 ? purchase : null;
        }
    }
}

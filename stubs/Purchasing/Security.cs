// Plain stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security), not its code. The store keys
// come from the game's obfuscated "tangle" classes, which Unity IAP generates from the developer's Google Play key
// and Apple root certificate; those keys are not here, so the tangles hold none and validation throws
// IAPSecurityException. With a Google Play key, a Google Play receipt's signature is checked (RSA, SHA-1).
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
    }

    internal sealed class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string transactionID)
        {
            this.transactionID = transactionID;
        }

        public string transactionID { get; private set; }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class CrossPlatformValidator
    {
        private readonly byte[] _googlePublicKey;
        private readonly byte[] _appleRootCert;

        /// <summary>
        /// The appBundleId argument is ignored in this stub. Unity IAP compares it with the package
        /// name or bundle ID in the receipt and throws on a mismatch.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            _googlePublicKey = googlePublicKey;
            _appleRootCert = appleRootCert;
        }

        // unityReceipt: {"Store", "TransactionID", "Payload"}; a Google Play payload is {"json", "signature"}.
        public IPurchaseReceipt[] Validate(string unityReceipt)
        {
            JsonElement envelope = Parse(unityReceipt);
            string store = GetString(envelope, "Store");
            string payload = GetString(envelope, "Payload");
            switch (store)
            {
                case "GooglePlay":
                    if (_googlePublicKey == null || _googlePublicKey.Length == 0)
                    {
                        throw new IAPSecurityException("No Google Play public key");
                    }
                    return new IPurchaseReceipt[] { ValidateGooglePlay(payload) };
                case "AppleAppStore":
                    if (_appleRootCert == null || _appleRootCert.Length == 0)
                    {
                        throw new IAPSecurityException("No Apple root certificate");
                    }
                    // Apple receipts always fail in this stub. Unity IAP parses them and returns
                    // one receipt for each in-app purchase.
                    throw new IAPSecurityException("Apple receipts are not checked by the stand-in");
                default:
                    throw new IAPSecurityException("Store not supported: " + store);
            }
        }

        private GooglePlayReceipt ValidateGooglePlay(string payload)
        {
            JsonElement wrapper = Parse(payload);
            string json = GetString(wrapper, "json");
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(GetString(wrapper, "signature"));
            }
            catch (FormatException)
            {
                throw new IAPSecurityException("Invalid signature");
            }
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(_googlePublicKey, out _);
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                {
                    throw new IAPSecurityException("Invalid signature");
                }
            }
            // Only the order ID is kept, as transactionID. Unity IAP's GooglePlayReceipt also
            // carries the product ID, package name, purchase date, purchase token and purchase
            // state.
            return new GooglePlayReceipt(GetString(Parse(json), "orderId"));
        }

        private static JsonElement Parse(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json ?? string.Empty))
                {
                    return doc.RootElement.Clone();
                }
            }
            catch (JsonException)
            {
                throw new IAPSecurityException("Malformed receipt");
            }
        }

        private static string GetString(JsonElement e, string name)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String
                ? v.GetString()
                : null;
        }
    }
}

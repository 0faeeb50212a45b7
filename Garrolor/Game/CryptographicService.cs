/*
 * Turns strings into the encodings the server checks: the UTF-8 bytes as Base64, or the SHA-1 of
 * the UTF-8 bytes as 40 lowercase hex characters. The feedback, purchase and ads hashes all use
 * the SHA-1 form.
 */
namespace Garrolor.Game
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    // Hashes and encodes the strings the server checks.
    public class CryptographicService : ICryptographicService
    {
        public string EncryptStringToBase64(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public string EncryptStringToSHA1(string value)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
        }

        public string GetFeedbackHashString(string jsonData)
        {
            return EncryptStringToSHA1(jsonData);
        }

        public string GetPurchaseHash(string receipt)
        {
            return EncryptStringToSHA1(receipt);
        }

        public string GetAdsHash(string transactionId, string productId, int userId, StoreId platformId)
        {
            // The parts are joined with no separator, the user id as its decimal text and the
            // platform as its enum ToString text.
            return EncryptStringToSHA1(transactionId + productId + userId + platformId);
        }
    }
}

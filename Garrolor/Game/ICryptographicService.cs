/*
 * Declares five string-producing operations, which ServerApiRoot hands to the server API, for
 * encrypting values and hashing feedback, purchase and ad data.
 */
namespace Garrolor.Game
{
    public interface ICryptographicService
    {
        string EncryptStringToBase64(string value);
        string EncryptStringToSHA1(string value);
        string GetFeedbackHashString(string jsonData);
        string GetPurchaseHash(string receipt);
        string GetAdsHash(string transactionId, string productId, int userId, StoreId platformId);
    }
}

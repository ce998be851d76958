/*
 * Turns the JSON strings carried on charge items, pay items, requests and responses into model
 * objects through one shared Deserialize helper. A null item gives null through the
 * null-conditional access.
 */
using jalrobex.Exports.Common.Models;
using jalrobex.ifPOS.v1;
using Newtonsoft.Json;

namespace jalrobex.Exports.Common.Helpers
{
    /// <summary>
    /// Reads the JSON that requests and responses carry in their case data, customer and state
    /// fields. Missing or unreadable JSON gives null.
    /// </summary>
    public static class SerializationHelper
    {
        public static ChargeItemCaseData GetChargeItemCaseData(ChargeItem chargeItem) => Deserialize<ChargeItemCaseData>(chargeItem?.ftChargeItemCaseData);

        public static PayItemCaseData GetPayItemCaseData(PayItem payItem) => Deserialize<PayItemCaseData>(payItem?.ftPayItemCaseData);

        public static Customer GetCustomer(ReceiptRequest request) => Deserialize<Customer>(request?.cbCustomer);

        public static ReceiptCaseData GetReceiptCaseData(ReceiptRequest request) => Deserialize<ReceiptCaseData>(request?.ftReceiptCaseData);

        public static StateData GetStateData(ReceiptResponse response) => Deserialize<StateData>(response?.ftStateData);

        private static T Deserialize<T>(string json) where T : class
        {
            // Whitespace-only text counts as missing, just like null or empty text.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            // Only JsonException is caught, which covers malformed JSON and values that do not fit
            // the model type.
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

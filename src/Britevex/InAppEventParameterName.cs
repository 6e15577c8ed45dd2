/*
 * Parameter names of the purchase event sent to AppsFlyer (its standard "af_" keys).
 */
namespace Britevex
{
    public static class InAppEventParameterName
    {
        public const string REVENUE = "af_revenue";
        public const string CONTENT_ID = "af_content_id";
        public const string CURRENCY = "af_currency";
        public const string QUANTITY = "af_quantity";
        public const string RECEIPT_ID = "af_receipt_id";
    }
}

/*
 * Holds the customer fields read from a receipt request's customer JSON; all are strings, so any
 * field missing from the JSON stays null.
 */
namespace jalrobex.Exports.Common.Models
{
    /// <summary>
    /// Read from ReceiptRequest.cbCustomer.
    /// </summary>
    public class Customer
    {
        public string CustomerName { get; set; }
        public string CustomerId { get; set; }
        public string CustomerType { get; set; }
        public string CustomerStreet { get; set; }
        public string CustomerZip { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerCountry { get; set; }
        public string CustomerVATId { get; set; }
    }
}

/*
 * Stores a received purchase order as raw JSON with team details and export tracking. Both
 * constructors stamp ReceivedDateTime with the current UTC time and start unexported.
 */
using System;

namespace PconSrv.Shared.Models
{
    public class TcPurchaseOrder
    {
        public TcPurchaseOrder() {
            ReceivedDateTime = DateTime.UtcNow;
            IsExported = false;
        }

        public TcPurchaseOrder(string sellerTeamUuid, string orderJSON)
        {
            SellerTeamUuid = sellerTeamUuid;
            ReceivedDateTime = DateTime.UtcNow;
            IsExported = false;
            OrderJSON = orderJSON;
        }

        /// <summary>
        /// Left at 0 by both constructors.
        /// </summary>
        public int Id { get; set; }
        public string OrderUuid { get; set; }
        public string SellerTeamUuid { get; set; }
        public string SellerTeamName { get; set; }
        public string BuyerTeamUuid { get; set; }
        public string BuyerTeamName { get; set; }
        public string BuyerOnBehalfOf { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        /// <summary>
        /// Not set by either constructor; it reads DateTime.MinValue until an export time is
        /// assigned.
        /// </summary>
        public DateTime ExportedDateTime { get; set; }
        public bool IsExported { get; set; }

        public string OrderJSON { get; set; }
    }
}

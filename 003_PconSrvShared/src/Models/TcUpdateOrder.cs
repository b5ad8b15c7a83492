/*
 * Carries an order update: buyer and seller identifiers, courier, status code and reference, plus
 * the update itself as raw JSON.
 */
namespace PconSrv.Shared.Models
{
   public class TcUpdateOrder
    {
        public TcUpdateOrder() { }

        public string buyerUserUuid { get; set; }
        public string buyerTeamUuid { get; set; }
        public string courierUuid { get; set; }
        public string behalfOf { get; set; }

        /// <summary>
        /// An int, like Order.OrderProcessingStatus.
        /// </summary>
        public int orderProcessingStatus { get; set; }

        public string orderRef { get; set; }
        public string orderUuid { get; set; }

        public string sellerTeamUuid { get; set; }
        public string sellerUserUuid { get; set; }
        public string sellerTeamName { get; set; }

        public string orderUpdateJSON { get; set; }
    }
}

/*
 * A plain property bag for one message: its uuid, send time, numeric type, buyer and seller team
 * and user identifiers, an order uuid and a tag.
 */
using System;

namespace PconSrv.Shared.Models.Cylara
{
    public class CylaraMessage
    {
        public string MessageUuid { get; set; }
        public DateTime SentDateTime { get; set; }
        /// <summary>
        /// SD defines MESSAGETYPE_FMBUYER = 1 and MESSAGETYPE_FMSELLER = 2 as int constants of this
        /// same type.
        /// </summary>
        public int MessageType { get; set; }
        public string BuyerTeamUuid { get; set; }
        public string BuyerUserUuid { get; set; }
        public string SellerTeamUuid { get; set; }
        public string BuyerUserRef { get; set; }
        public string SellerUserRef { get; set; }
        public string OrderUuid { get; set; }
        public string Tag { get; set; }
    }
}

/*
 * TcMessage stores one message as raw JSON with identifiers, send time and an export flag.
 * TcMessageWithRoom is a flat string-only form with extra refs, text and a room uuid. The
 * constructors differ in where the uuid and time come from: generated, taken from the caller, or a
 * mix.
 */
using System;

namespace PconSrv.Shared.Models
{
    public class TcMessage
    {
        /// <summary>
        /// Generates a fresh Guid string as the uuid, so each instance made this way gets a
        /// distinct id.
        /// </summary>
        public TcMessage() {
            MessageUuid = Guid.NewGuid().ToString();
            SentDateTime = DateTime.UtcNow;
            IsExported = false;
        }

        /// <summary>
        /// Keeps the given messageUuid; messageType is unused.
        /// </summary>
        public TcMessage(string messageUuid, int messageType, string messageJSON)
        {
            MessageUuid = messageUuid;
            MessageJSON = messageJSON;
            SentDateTime = DateTime.UtcNow;
            IsExported = false;
        }
        /// <summary>
        /// Uses the caller's sentDateTime instead of the current time; messageType is not stored
        /// here either.
        /// </summary>
        public TcMessage(string messageUuid, DateTime sentDateTime, int messageType, string buyerTeamUuid, string sellerTeamUuid, string messageJSON)
        {
            MessageUuid = messageUuid;
            SentDateTime = sentDateTime;
            BuyerTeamUuid = buyerTeamUuid;
            SellerTeamUuid = sellerTeamUuid;
            IsExported = false;
            MessageJSON = messageJSON;
        }

        public int Id { get; set; }
        public string MessageUuid { get; set; }
        public DateTime SentDateTime { get; set; }
        public string BuyerTeamUuid { get; set; }
        /// <summary>
        /// Set by no constructor; it must be assigned directly.
        /// </summary>
        public string BuyerUserUuid { get; set; }
        public string SellerTeamUuid { get; set; }

        public bool IsExported { get; set; }

        public string MessageJSON { get; set; }
    }

    /// <summary>
    /// Every property is a string, including sentDateTime, so dates are kept as text in whatever
    /// format a producer writes.
    /// </summary>
    public class TcMessageWithRoom
    {
        public TcMessageWithRoom()
        {
        }

        public TcMessageWithRoom(TcMessage m)
        {
        }

        public string messageUuid { set; get; }
        public string sentDateTime { set; get; }
        public string buyerTeamUuid { set; get; }
        public string buyerUserUuid { set; get; }
        public string sellerTeamUuid { set; get; }
        public string buyerUserRef { set; get; }
        public string sellerUserRef { set; get; }
        public string orderUuid { set; get; }
        public string messageText { set; get; }
        public string roomUuid { set; get; }
    }
}

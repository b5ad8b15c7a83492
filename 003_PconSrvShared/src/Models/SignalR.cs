/*
 * Defines two signal payloads that each pair a seller team uuid with a value; SignalRClasses is
 * empty and internal.
 */
namespace PconSrv.Shared.Models
{
    class SignalRClasses
    {
    }
    /// <summary>
    /// Both values are public properties, so a serializer sends them to the clients.
    /// </summary>
    public class NewPurchaseOrderSignal
    {
        public NewPurchaseOrderSignal(string _sellerTeamUuid, string _purchaseOrderUuid)
        {
            sellerTeamUuid = _sellerTeamUuid;
            purchaseOrderUuid = _purchaseOrderUuid;
        }

        public string sellerTeamUuid { get; set; }
        public string purchaseOrderUuid { get; set; }
    }

    /// <summary>
    /// Carries the message as a JSON string rather than an object, so receivers parse messageJSON
    /// themselves.
    /// </summary>
    public class NewMessageSignal
    {
        public NewMessageSignal(string _sellerTeamUuid, string _messageJSON)
        {
            sellerTeamUuid = _sellerTeamUuid;
            messageJSON = _messageJSON;
        }

        public string sellerTeamUuid { get; set; }
        public string messageJSON { get; set; }
    }
}

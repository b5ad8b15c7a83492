namespace PconSrv.Shared.Models
{
    /// <summary>
    /// Empty and internal, so nothing outside this assembly can see it.
    /// </summary>
    class SignalRClasses
    {
    }
    /// <summary>
    /// Both fields are private with no accessors, so a serializer that only reads public members
    /// will send an empty object.
    /// </summary>
    public class NewPurchaseOrderSignal
    {
        public NewPurchaseOrderSignal(string _sellerTeamUuid, string _purchaseOrderUuid)
        {
            sellerTeamUuid = _sellerTeamUuid;
            purchaseOrderUuid = _purchaseOrderUuid;
        }

        string sellerTeamUuid;
        string purchaseOrderUuid;
    }

    public class NewMessageSignal
    {
        public NewMessageSignal(string _sellerTeamUuid, string _messageJSON)
        {
            sellerTeamUuid = _sellerTeamUuid;
            messageJSON = _messageJSON;
        }

        string sellerTeamUuid;
        string messageJSON;
    }
}

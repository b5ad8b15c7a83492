/*
 * Builds sample order and buyer-message JSON for testing. Each call makes a fresh GUID, returns it
 * through an out parameter, and embeds it along with the caller's team id. Nothing here calls a
 * server, and every other value is fixed text.
 */
using System;
using System.Text.Json;
using PconSrv.Shared;
using PconSrv.Shared.Models;
using PconSrv.Shared.Models.Cylara;

namespace Pconnect
{
    class MockData
    {


     

        /// <summary>
        /// Returns the JSON text, and msgGuid equals its messageUuid. The text is also parsed,
        /// deserialized to the message model and copied into a TcMessage, so malformed JSON throws
        /// here. SellerTeamUuid is joined in unescaped, so it must not contain quotes or
        /// backslashes.
        /// </summary>
        public static string GetMessage(string SellerTeamUuid, out Guid msgGuid)
        {

            msgGuid = Guid.NewGuid();

            string json = @"  { ""messageUuid"":""" + msgGuid
                + @""",""sentDateTime"": ""2021-05-05T16:57:15.000Z"",""messageType"":1, ""buyerTeamUuid"": ""f852c0c4-8d8f-4ebe-99e2-8eb3563eebef"","
                + @"   ""buyerUserUuid"": ""604f629941ec55006a48b5ab"", ""sellerTeamUuid"": """ + SellerTeamUuid + @""","
                + @" ""buyerUserRef"": ""sam B"",   ""sellerUserRef"": ""lee"",    ""orderUuid"": ""9abc5a0-8fdc-4b57-986f-6dbb2d7a1c2c"",   ""messageText"":""" +
                  @"please be careful with the shade take, customer very picky!"""+ @", ""tag"":""""  }";


            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement root = doc.RootElement;

                CylaraMessage cylaraMessage = JsonSerializer.Deserialize<CylaraMessage>(json);
                TcMessage tcMessage = new TcMessage(SellerTeamUuid, SD.MESSAGETYPE_FMBUYER, json);
                tcMessage.MessageUuid = cylaraMessage.MessageUuid;
                tcMessage.SentDateTime = cylaraMessage.SentDateTime;
                tcMessage.BuyerTeamUuid = cylaraMessage.BuyerTeamUuid;
                return json ;
            }

        }








        /// <summary>
        /// Follows the same pattern for an order: orderGuid becomes orderUuid, and sellerTeamUuid
        /// is inserted unescaped. The string is returned without being parsed.
        /// </summary>
        public static string GetOrder(string sellerTeamUuid, out Guid orderGuid)
        {

            string sentDateTime = MakeDateTimeString();

            orderGuid = Guid.NewGuid();


            string json = @" {  ""buyerUserUuid"": ""604f629941ec55006a48b5ab"",  ""buyerTeamUuid"": ""f852c0c4-8d8f-4ebe-99e2-8eb3563eebef"","
                      + @" ""courierUuid"": ""54668c6e-5c56-11eb-ae93-0242ac130002"", ""authorization"": false, ""behalfOf"": ""Dr Sam Sample BDS"", ""files"": null, ""acceptEstimate"": true,"
                      + @" ""acceptPricing"": true, ""dispatchDueDateTime"": ""2021-05-05T14:49:11.000Z"", ""createdAt"": ""2021-05-05T06:43:11.000Z"", ""orderProcessingStatus"": 2,""orderRef"": ""samplelab 123"",  "
                      + @" ""orderType"": ""1"",""orderUuid"": """ + orderGuid
                      + @""", ""priority"": 2, ""sellerTeamUuid"": """ + sellerTeamUuid + @""", "
                      + @" ""sellerUserUuid"": ""54668c6e-5c56-11eb-ae93-0242ac130002"", ""sellerTeamName"": ""(Mock up may not match) Dental Laboratory"", ""shippingAddress"":"
                      + @" { ""name"": ""Sample Dental Practice"",  ""street"": ""1 Example Road"",   ""city"": ""Sampletown"",  ""postalCode"": ""AB1 2CD"",""country"": ""Uk"" }  }";

            return json;

        }

              
        /// <summary>
        /// Formats the local clock with millisecond precision.
        /// </summary>
        private static string MakeDateTimeString()
        {
            string sentDateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            return sentDateTime;
        }




    }
}

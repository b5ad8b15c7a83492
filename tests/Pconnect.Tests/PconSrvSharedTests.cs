/*
 * Tests of the shared models: validation attributes checked through the DataAnnotations Validator,
 * marketplace and team JSON read into the model types, and hub signal records written back to
 * JSON. The Errors helper returns the validation messages in the order they are reported, so
 * assertions compare them as ordered sequences.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using PconSrv.Shared.Models;
using PconSrv.Shared.Models.Cylara;

namespace Pconnect.Tests;

public class PconSrvSharedTests
{
    /// <summary>
    /// Passing true validates every attribute, not just Required, so format and comparison rules
    /// such as the email check are run too.
    /// </summary>
    static List<string> Errors(object form)
    {
        var results = new List<ValidationResult>();
        Validator.TryValidateObject(form, new ValidationContext(form), results, true);
        return results.Select(r => r.ErrorMessage).ToList();
    }

    [Fact]
    public void Forms_AreCheckedByTheirAttributes()
    {
        Assert.Empty(Errors(new LoginModel { email = "lab@example.test", password = "pw", sellerTeamUuid = "TEAM" }));
        // Both faults come back together, the bad email first, and Assert.Equal needs them in
        // exactly this order.
        Assert.Equal(new[] { "Invalid email address", "SellerTeamUuid is required" }, Errors(new LoginModel { email = "lab.example.test", password = "pw" }));

        // Only the password mismatch is reported while everything else is valid; setting
        // ConfirmPassword equal to Password then clears it.
        var form = new UserRequestDTO { Name = "Sam", Email = "sam@example.test", Password = "a1", ConfirmPassword = "a2" };
        Assert.Equal(new[] { "Password and confirm password is not matched" }, Errors(form));
        form.ConfirmPassword = "a1";
        Assert.Empty(Errors(form));
    }

    [Fact]
    public void MarketplaceJson_IsReadIntoTheModels()
    {
        // Web defaults read camelCase names case-insensitively and allow numbers in strings, so
        // "orderType":"1" becomes OrderType 1.
        var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var order = JsonSerializer.Deserialize<Order>("""{"orderUuid":"o-1","behalfOf":"Dr Sample","orderType":"1","priority":2,"items":[{"productName":"Crown","quantity":"2"}],"shippingAddress":{"name":"Practice","street":"1 Road","city":"Town","postalCode":"AB1 2CD","country":"UK"}}""", web);

        Assert.Equal(("o-1", "Dr Sample", 1, 2), (order.OrderUuid, order.BehalfOf, order.OrderType, order.Priority));
        Assert.Equal("Crown", Assert.Single(order.Items).ProductName);
        Assert.Equal(("Practice", "1 Road", "Town", "AB1 2CD", "UK"), (order.ShippingAddress.Name, order.ShippingAddress.Street, order.ShippingAddress.City, order.ShippingAddress.PostalCode, order.ShippingAddress.Country));

        var message = JsonSerializer.Deserialize<CylaraMessage>("""{"messageUuid":"m-1","messageType":1,"sellerTeamUuid":"TEAM","buyerUserRef":"sam"}""", web);
        Assert.Equal(("m-1", 1, "TEAM", "sam"), (message.MessageUuid, message.MessageType, message.SellerTeamUuid, message.BuyerUserRef));

        // No options are passed here, so the JSON names must match the property names exactly
        // ("_id", "__v"), and "ok":"true" stays the string "true".
        var root = JsonSerializer.Deserialize<Root>("""{"ok":"true","data":[{"_id":"t-1","members":["u1"],"teamInfo":{"teamName":"Sample Lab","addresses":[{}]},"__v":3}]}""");
        var team = Assert.Single(root.data);
        Assert.Equal(("true", "t-1", "Sample Lab", 1, 3), (root.ok, team._id, team.teamInfo.teamName, team.teamInfo.addresses.Count, team.__v));
    }

    [Fact]
    public void HubSignals_CarryTheirValues()
    {
        // No options are passed, so the camelCase names asserted must come from the signal types
        // themselves.
        Assert.Equal("""{"sellerTeamUuid":"TEAM","purchaseOrderUuid":"o-1"}""", JsonSerializer.Serialize(new NewPurchaseOrderSignal("TEAM", "o-1")));
        Assert.Equal("""{"sellerTeamUuid":"TEAM","messageJSON":"hi"}""", JsonSerializer.Serialize(new NewMessageSignal("TEAM", "hi")));
    }
}

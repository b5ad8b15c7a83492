// Example of PconSrv.Shared: checks a login or registration form against its attributes, or reads a
// marketplace order or team reply into its models.
//   dotnet run --project examples/PconSrvSharedExample -- login|register|order|team <file.json>
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using PconSrv.Shared.Models;
using PconSrv.Shared.Models.Cylara;

if (args.Length != 2)
{
    Console.WriteLine("usage: PconSrvSharedExample login|register|order|team <file.json>");
    return 2;
}
string json = File.ReadAllText(args[1]);
// The web defaults match JSON keys to properties without regard to case. The team case below
// deserializes without these options, so its keys must match Root's property names exactly, case
// included.
var web = new JsonSerializerOptions(JsonSerializerDefaults.Web);

switch (args[0])
{
    case "login":
        return Check(JsonSerializer.Deserialize<LoginModel>(json, web));
    case "register":
        return Check(JsonSerializer.Deserialize<UserRequestDTO>(json, web));
    case "order":
        var order = JsonSerializer.Deserialize<Order>(json, web);
        Console.WriteLine($"Order {order.OrderUuid} ref {order.OrderRef} for {order.BehalfOf}, priority {order.Priority}, due {order.DispatchDueDateTime:yyyy-MM-dd HH:mm}");
        Console.WriteLine($"Buyer team {order.BuyerTeamUuid}, seller team {order.SellerTeamUuid}");
        // If Items is null, an empty list stands in, so the loop prints nothing instead of
        // throwing.
        foreach (var item in order.Items ?? new List<Item>())
            Console.WriteLine($"  item {item.ProductName} x{item.Quantity} net {item.Net} tax {item.Tax}");
        var to = order.ShippingAddress;
        if (to != null)
            Console.WriteLine($"Ship to {to.Name}, {to.Street}, {to.City} {to.PostalCode}, {to.Country}");
        return 0;
    case "team":
        var root = JsonSerializer.Deserialize<Root>(json);
        Console.WriteLine($"ok {root.ok} error {root.error}");
        foreach (var team in root.data ?? new List<DataItem>())
            Console.WriteLine($"  team {team._id} {team.teamInfo?.teamName} ({team.teamInitials}), {team.members?.Count ?? 0} members, {team.teamInfo?.addresses?.Count ?? 0} addresses, {team.teamInfo?.phoneNumber}");
        return 0;
    default:
        Console.WriteLine($"unknown kind {args[0]}: login, register, order or team");
        return 2;
}

// Check passes true for validateAllProperties, so every DataAnnotations attribute on the form's
// own properties runs, not only [Required]. It returns 0 when all pass. Otherwise it prints each
// failure as its member names and message and returns 1.
static int Check(object form)
{
    var errors = new List<ValidationResult>();
    if (Validator.TryValidateObject(form, new ValidationContext(form), errors, true))
    {
        Console.WriteLine($"{form.GetType().Name} is valid");
        return 0;
    }
    foreach (var error in errors)
        Console.WriteLine($"{string.Join(",", error.MemberNames)}: {error.ErrorMessage}");
    return 1;
}

// Example of LmHub.Shared: parses a registration file and prints what the library derives from it.
//   dotnet run --project examples/LmHubExample -- request|woo|response <file.json> <signing key>
using System.Text.Json;
using LmHub.Shared.Classes;
using LmHub.Shared.Models;
using LmHub.Shared.Services;

// Any argument count other than three exits with code 2, the same code as an unknown kind, while a
// failed parse exits with 1.
if (args.Length != 3)
{
    Console.WriteLine("usage: LmHubExample request|woo|response <file.json> <signing key>");
    return 2;
}
string json = File.ReadAllText(args[1]);
string key = args[2];
var service = new LmRegService();
var res = new ResultPack();
var show = new JsonSerializerOptions { WriteIndented = true };

object record;
// regCode starts empty because the woo case sets no code. The uses further down still guard both
// strings with ?? "" in case a parsed record carries null.
string regType, regCode = "", companyName;
LmReg lmReg = null;
switch (args[0])
{
    case "request":
        // The parser reports its outcome through res, so the fields are copied here and res.isOk
        // is checked only after the switch.
        var request = await service.ParseRegRequestJSON(json, res);
        (record, regType, regCode, companyName) = (request, request.RegType, request.RegCode, request.CompanyName);
        // Only a request that parsed cleanly gets an LmReg, with an expiry taken from its type.
        // For the other kinds lmReg stays null, which skips the LmReg and LmRegDTO output at the
        // end.
        if (res.isOk)
            lmReg = new LmReg(request) { ExpiryDate = service.GetNextExpiryDateFromRegType(request.RegType) };
        break;
    case "woo":
        var order = await service.ParseWooRegRequestJSON(json, res);
        (record, regType, companyName) = (order, order.RegType, order.CompanyName);
        break;
    case "response":
        var response = await service.ParseRegResponseJSON(json, res);
        (record, regType, regCode, companyName) = (response, response.RegType, response.RegCode, response.CompanyName);
        break;
    default:
        Console.WriteLine($"unknown kind {args[0]}: request, woo or response");
        return 2;
}
if (!res.isOk)
{
    Console.WriteLine($"Parse failed: {res.message} Tag:{res.tag}");
    return 1;
}

Console.WriteLine($"Parsed {record.GetType().Name}: {JsonSerializer.Serialize(record, record.GetType(), show)}");
Console.WriteLine($"Next expiry date ({regType}): {service.GetNextExpiryDateFromRegType(regType):yyyy-MM-dd}");
// The signature is computed over the raw file text rather than over the parsed record, so any
// change to the file's whitespace changes it.
Console.WriteLine($"Signature (HMAC-SHA1): {service.CalcHashHMACSHA1P(key, json)}");
Console.WriteLine($"Cleaned company name: {service.CleanCompanyName(companyName ?? "")}");
// The token is built from the registration code and the signing key. For the woo kind the code is
// empty.
Console.WriteLine($"Registration token: {new LmRegCrypto(regCode ?? "", key).token}");
if (lmReg != null)
{
    Console.WriteLine($"LmReg: {JsonSerializer.Serialize(lmReg, show)}");
    Console.WriteLine($"LmRegDTO: {JsonSerializer.Serialize(new LmRegDTO(lmReg), show)}");
}
var log = new MyLog($"{args[0]} parsed for {companyName}");
Console.WriteLine($"MyLogDto: {JsonSerializer.Serialize(new MyLogDto(log), show)}");
return 0;

// Stand-in for the two outside servers that Pconnect talks to, which cannot be had here: the relay
// server (api/Login, api/Logout, the marketplace token copy and the SignalR hub /broadcasthub) and
// the marketplace API (stored files and order attachment uploads). State is kept in memory. The
// buyer/* endpoints play the buyer's side, by hand or from tests; GET /log lists what it did.
//   dotnet run --project stubs/PconServerStub -- --urls http://127.0.0.1:5080 --seller TEAM --email lab@example.test --password pw
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using PconSrv.Shared.Models;

// Login checks the seller, email and password from the command line, with the email matched
// case-insensitively, and issues a relay token tied to that email. That token buys a marketplace
// token, which every file read and PATCH upload must carry. Logout drops every relay token held by
// the email. A hub connection joins the seller's group only by calling RequestAnyPending, which
// replays orders and messages not yet acknowledged; after that, buyer posts push events to the
// group. Acknowledging marks an item exported only when the seller matches. Files stored by PATCH
// or by buyer uploads are read back through the same path map.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Services.AddSignalR();
builder.Services.AddSingleton(new StubState(builder.Configuration["seller"], builder.Configuration["email"], builder.Configuration["password"]));
var app = builder.Build();
var state = app.Services.GetRequiredService<StubState>();
var hub = app.Services.GetRequiredService<IHubContext<RelayHub>>();

// Relay
app.MapPost("/api/Login", (LoginModel login) =>
{
    if (login.sellerTeamUuid != state.Seller || !string.Equals(login.email, state.Email, StringComparison.OrdinalIgnoreCase) || login.password != state.Password)
    {
        state.Log($"login refused {login.email}");
        return Results.Unauthorized();
    }
    string token = Guid.NewGuid().ToString("N");
    state.RelayTokens[token] = login.email;
    state.Log($"login ok {login.email} team {login.sellerTeamUuid}");
    return Results.Ok(new LoginResult { token = token });
});

// The program clears its bearer header before it logs out, so the account in the body names the
// session to end.
app.MapPost("/api/Logout", (LoginModel login) =>
{
    var tokens = state.RelayTokens.Where(t => string.Equals(t.Value, login.email, StringComparison.OrdinalIgnoreCase)).ToList();
    tokens.ForEach(t => state.RelayTokens.TryRemove(t.Key, out _));
    state.Log(tokens.Any() ? $"logout {login.email}" : $"logout {login.email} without a session");
    return Results.Ok();
});

app.MapGet("/api/admin/GetCylaraAuthTokenCopy", (HttpRequest request, string username) =>
{
    if (!state.RelayTokens.TryGetValue(StubState.Bearer(request), out string email))
        return Results.Unauthorized();
    if (!string.Equals(email, username, StringComparison.OrdinalIgnoreCase))
    {
        state.Log($"marketplace token refused for {username}");
        return Results.NotFound();
    }
    string token = Guid.NewGuid().ToString("N");
    state.MarketTokens[token] = username;
    state.Log($"marketplace token copy for {username}");
    return Results.Text(token);
});

app.MapHub<RelayHub>("/broadcasthub");

// Marketplace
app.MapGet("/{**path}", (HttpRequest request, string path) =>
{
    if (!state.MarketTokens.ContainsKey(StubState.Bearer(request)))
        return Results.Unauthorized();
    if (!state.Files.TryGetValue(path, out byte[] data))
    {
        state.Log($"file not found {path}");
        return Results.NotFound();
    }
    state.Log($"file served {path} {data.Length} bytes");
    return Results.Bytes(data);
});

app.MapMethods("/order/order.update/{orderUuid}", new[] { "PATCH" }, async (HttpRequest request, string orderUuid) =>
{
    if (!state.MarketTokens.ContainsKey(StubState.Bearer(request)))
        return Results.Unauthorized();
    var form = await request.ReadFormAsync();
    foreach (var file in form.Files)
    {
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        string path = $"order/{orderUuid}/{file.Name}";
        state.Files[path] = stream.ToArray();
        state.Log($"file stored {path} {stream.Length} bytes");
    }
    return Results.Ok();
});

// Buyer side
app.MapPost("/buyer/order", async (HttpRequest request) =>
{
    string json = await new StreamReader(request.Body).ReadToEndAsync();
    var data = JsonDocument.Parse(json).RootElement.GetProperty("data");
    var order = new TcPurchaseOrder(data.GetProperty("sellerTeamUuid").GetString(), json) { OrderUuid = data.GetProperty("orderUuid").GetString() };
    state.Orders[order.OrderUuid] = order;
    state.Log($"buyer order {order.OrderUuid} for {order.SellerTeamUuid}");
    await hub.Clients.Group(order.SellerTeamUuid).SendAsync("NotifyNewOrder", order.SellerTeamUuid, json);
    return Results.Ok();
});

app.MapPost("/buyer/message", async (HttpRequest request) =>
{
    string json = await new StreamReader(request.Body).ReadToEndAsync();
    var root = JsonDocument.Parse(json).RootElement;
    var message = new TcMessage(root.GetProperty("messageUuid").GetString(), DateTime.UtcNow, 1,
        root.GetProperty("buyerTeamUuid").GetString(), root.GetProperty("sellerTeamUuid").GetString(), json);
    state.Messages[message.MessageUuid] = message;
    state.Log($"buyer message {message.MessageUuid} for {message.SellerTeamUuid}");
    await hub.Clients.Group(message.SellerTeamUuid).SendAsync("NewMessageFmBuyer", message.SellerTeamUuid, json);
    return Results.Ok();
});

app.MapPost("/buyer/attachment/{seller}/{orderUuid}/{title}/{fileName}", async (HttpRequest request, string seller, string orderUuid, string title, string fileName) =>
{
    string path = await state.StoreBody(request, $"public/{title}/{fileName}");
    state.Log($"buyer attachment {path} for order {orderUuid}");
    await hub.Clients.Group(seller).SendAsync("NewAttachmentFmBuyer", seller, orderUuid, title, fileName);
    return Results.Ok();
});

app.MapPut("/buyer/file/{**path}", async (HttpRequest request, string path) =>
{
    await state.StoreBody(request, path);
    return Results.Ok();
});

app.MapPost("/buyer/ack/{seller}/{fileName}", async (string seller, string fileName) =>
{
    state.Log($"buyer acknowledged {fileName} for {seller}");
    await hub.Clients.Group(seller).SendAsync("BuyerAcknowledgedMessage", seller, fileName);
    return Results.Ok();
});

app.MapGet("/log", () => Results.Text(state.LogText()));

app.Run();

class StubState(string seller, string email, string password)
{
    public string Seller { get; } = seller;
    public string Email { get; } = email;
    public string Password { get; } = password;
    public ConcurrentDictionary<string, string> RelayTokens { get; } = new();
    public ConcurrentDictionary<string, string> MarketTokens { get; } = new();
    public ConcurrentDictionary<string, byte[]> Files { get; } = new();
    public ConcurrentDictionary<string, TcPurchaseOrder> Orders { get; } = new();
    public ConcurrentDictionary<string, TcMessage> Messages { get; } = new();
    private readonly List<string> _log = new();

    public void Log(string line)
    {
        lock (_log) _log.Add(line);
    }

    public string LogText()
    {
        lock (_log) return string.Concat(_log.Select(l => l + "\n"));
    }

    public static string Bearer(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
    }

    public async Task<string> StoreBody(HttpRequest request, string path)
    {
        using var stream = new MemoryStream();
        await request.Body.CopyToAsync(stream);
        Files[path] = stream.ToArray();
        Log($"file stored {path} {stream.Length} bytes");
        return path;
    }
}

class RelayHub(StubState state) : Hub
{
    public async Task RequestAnyPending(string sellerTeamUuid, string _)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, sellerTeamUuid);
        state.Log($"RequestAnyPending {sellerTeamUuid}");
        foreach (var order in state.Orders.Values.Where(o => o.SellerTeamUuid == sellerTeamUuid && !o.IsExported))
            await Clients.Caller.SendAsync("NotifyNewOrder", sellerTeamUuid, order.OrderJSON);
        foreach (var message in state.Messages.Values.Where(m => m.SellerTeamUuid == sellerTeamUuid && !m.IsExported))
            await Clients.Caller.SendAsync("NewMessageFmBuyer", sellerTeamUuid, message.MessageJSON);
    }

    public void AcknowledgeOrderReceived(string sellerTeamUuid, string orderUuid)
    {
        if (state.Orders.TryGetValue(orderUuid, out var order) && order.SellerTeamUuid == sellerTeamUuid)
            order.IsExported = true;
        state.Log($"AcknowledgeOrderReceived {sellerTeamUuid} {orderUuid}");
    }

    public void AcknowledgeMessageReceived(string sellerTeamUuid, string messageUuid)
    {
        if (state.Messages.TryGetValue(messageUuid, out var message) && message.SellerTeamUuid == sellerTeamUuid)
            message.IsExported = true;
        state.Log($"AcknowledgeMessageReceived {sellerTeamUuid} {messageUuid}");
    }

    public void MessageFmSeller(string sellerTeamUuid, JsonElement json, string fileName)
        => state.Log($"MessageFmSeller {sellerTeamUuid} {fileName} {json.GetRawText()}");

    public void OrderUpdateFmSeller(string sellerTeamUuid, JsonElement json, string fileName)
        => state.Log($"OrderUpdateFmSeller {sellerTeamUuid} {fileName} {json.GetRawText()}");
}

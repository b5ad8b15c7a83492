/*
 * Checks against the running StubServer how the program's services handle bad input: refused
 * logins, buyer messages and attachment lists with missing fields, OUT files that fail their
 * checks, error responses, and an HttpClient reused after an upload. Each test gets a fresh
 * temporary link folder, and the constructor points MyUtils at it and at the stub before anything
 * runs. Console output goes to _screen so printed messages can be asserted. Dispose restores the
 * console and deletes the folder.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Pconnect.Helpers;
using Pconnect.Services;
using PconSrv.Shared.Classes;
using PconSrv.Shared.Models;

namespace Pconnect.Tests;

/// <summary>
/// The rules the link jobs rest on: refused logins, incomplete buyer items, foreign OUT files.
/// </summary>
public class LinkRulesTests : IClassFixture<StubServer>, IDisposable
{
    private readonly StubServer _stub;
    private readonly string _folder;
    private readonly StringWriter _screen = new();
    /// <summary>
    /// This is the real console writer, kept so that Dispose can put it back.
    /// </summary>
    private readonly TextWriter _console = Console.Out;

    public LinkRulesTests(StubServer stub)
    {
        _stub = stub;
        _folder = Directory.CreateTempSubdirectory("pcon-rules-").FullName;
        MyUtils.linkFileFolder = _folder + Path.DirectorySeparatorChar;
        MyUtils.sellerTeamUuid = StubServer.Seller;
        MyUtils.pconServerUrl = stub.Url;
        MyUtils.cylaraApiUrlBaseUrl = stub.Url;
        Console.SetOut(_screen);
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// A single AuthService is shared by the attachment service and FileUtils. Both read
    /// MyUtils.cylaraApiUrlBaseUrl at the time of the call, so the statics must be set before this
    /// is called. LinkProgramTests builds its services through this method too.
    /// </summary>
    internal static FileUtils NewFileUtils(out MyAttachService attachService)
    {
        var auth = new AuthService(new HttpClient());
        attachService = new MyAttachService(auth, MyUtils.cylaraApiUrlBaseUrl, new HttpClient());
        return new FileUtils(attachService, auth, MyUtils.cylaraApiUrlBaseUrl);
    }

    [Fact]
    public async Task Login_WithAWrongPasswordIsRefusedAndLeavesTheUserUnauthenticated()
    {
        var auth = new AuthService(new HttpClient());

        var res = await auth.Login(new LoginModel { email = StubServer.Email, password = "wrong", sellerTeamUuid = StubServer.Seller });

        Assert.False(res.isOk);
        Assert.Equal("Unable to LogIn : Unauthorized", res.message);
        Assert.False(auth._userModel.IsAuthenticated);
        // After a refused relay login no marketplace token is requested, so the token stays null.
        Assert.Null(auth._cylaraAuthToken);
        Assert.Contains($"login refused {StubServer.Email}", _stub.Log());
    }

    [Fact]
    public async Task SaveFileMessage_WithAMissingFieldWritesNoFile()
    {
        var fileUtils = NewFileUtils(out _);
        var res = new ResultPack();

        // Compared with a full buyer message, this one lacks messageType, buyerUserUuid,
        // sellerUserRef, orderUuid and tag, and its sentDateTime is not a date.
        bool ok = await fileUtils.SaveFileMessageAsync("""{"messageUuid":"m-9","buyerTeamUuid":"b","sellerTeamUuid":"s","buyerUserRef":"sam","messageText":"hi","sentDateTime":"x"}""", res);

        Assert.False(ok);
        Assert.Empty(Directory.GetFiles(_folder));
        Assert.Contains("[Failed] New Message. error:", _screen.ToString());
    }

    [Fact]
    public async Task AttachmentsList_WithABadEntryFailsWholeAndKeepsThePreviousList()
    {
        NewFileUtils(out var attachService);
        string good = """{"data":{"sellerTeamUuid":"s","orderUuid":"o-1","files":[{"path":"a/b.stl","filename":"b.stl","fileAttachementType":1}]}}""";
        // The second entry has no fileAttachementType. That one entry is enough to fail the whole
        // order.
        string bad = """{"data":{"sellerTeamUuid":"s","orderUuid":"o-2","files":[{"path":"a/c.stl","filename":"c.stl","fileAttachementType":1},{"path":"a/d.stl","filename":"d.stl"}]}}""";

        Assert.True((await attachService.GetAttachmentsListForOrderAsync(good)).isOk);
        var res = await attachService.GetAttachmentsListForOrderAsync(bad);

        Assert.False(res.isOk);
        Assert.StartsWith("Error in GetAttachmentsListForOrderAsync:o-2", res.message);
        // The list still holds only the entry from the first call, so the failed call did not
        // replace it, even in part.
        Assert.Equal("a/b.stl", Assert.Single(attachService.attachmentFileList).path);
    }

    [Fact]
    public async Task ProcessNextLinkFile_RenamesRefusedOutFilesInvalidAndSendsTheNext()
    {
        var fileUtils = NewFileUtils(out _);
        // The connection never calls RequestAnyPending, so it joins no group. It is only used to
        // send the seller's messages.
        var hub = new HubConnectionBuilder().WithUrl(_stub.Url + "/broadcasthub").Build();
        await hub.StartAsync();
        // The four files in order: a message for another seller team, an order update without
        // orderUuid, an attachment whose order part is only x1, and a valid message.
        File.WriteAllText(Path.Combine(_folder, "OUT-20261214-100000000-M.txt"), """{"messageUuid":"s-1","buyerTeamUuid":"b","sellerTeamUuid":"OTHER-TEAM"}""");
        File.WriteAllText(Path.Combine(_folder, "OUT-20261214-100000001-O-o-1.txt"), """{"buyerTeamUuid":"b","sellerTeamUuid":"TEAM-E2E"}""");
        File.WriteAllText(Path.Combine(_folder, "OUT-20261214-100000002-A-x1-scan.stl"), "SCAN");
        File.WriteAllText(Path.Combine(_folder, "OUT-20261214-100000003-M.txt"), """{"messageUuid":"s-2","buyerTeamUuid":"b","sellerTeamUuid":"TEAM-E2E"}""");

        // Each call is expected to handle one file, meeting them in the order of the stamps in
        // their names.
        var refused = await fileUtils.ProcessNextLinkFile(_folder, hub);
        var missingKey = await fileUtils.ProcessNextLinkFile(_folder, hub);
        var shortName = await fileUtils.ProcessNextLinkFile(_folder, hub);
        var sent = await fileUtils.ProcessNextLinkFile(_folder, hub);
        await hub.DisposeAsync();

        Assert.False(refused.isOk);
        Assert.StartsWith("LinkFile Mismatch. SellerTeamID in file OTHER-TEAM.", refused.message);
        Assert.False(missingKey.isOk);
        Assert.StartsWith("File in linkfiles folder renamed", shortName.message);
        Assert.True(sent.isOk, sent.message);
        Assert.Equal(new[] { "INVALID-OUT-20261214-100000000-M.txt", "INVALID-OUT-20261214-100000001-O-o-1.txt", "INVALID-OUT-20261214-100000002-A-x1-scan.stl" },
            Directory.GetFiles(_folder).Select(Path.GetFileName).Order());
        Assert.Equal(4, Pconnect.Globals.gBadCount);
        // The refused message never reached the hub, while the valid one after it did, so the
        // invalid files did not block the next send.
        Assert.DoesNotContain("MessageFmSeller TEAM-E2E OUT-20261214-100000000-M.txt", _stub.Log());
        Assert.Contains("MessageFmSeller TEAM-E2E OUT-20261214-100000003-M.txt", _stub.Log());
    }

    [Fact]
    public async Task GetAttachment_WithAnErrorStatusFailsAndWritesNoFile()
    {
        NewFileUtils(out var attachService);

        var res = await attachService.GetAttachmentFromCylara("o-1", "missing.pdf", "notes");

        Assert.False(res.isOk);
        // The 401 comes from the stub's file route, which refuses any request without a known
        // marketplace token, and no login has been done here.
        Assert.StartsWith("Error in Pconnect.MyDownloadData. Detail: 401", res.message);
        Assert.Empty(Directory.GetFiles(_folder));
    }

    [Fact]
    public async Task UploadAttachment_LeavesTheSharedClientUsable()
    {
        NewFileUtils(out var attachService);

        // The upload's result is ignored. What the test checks is that a login through the same
        // service still succeeds afterwards.
        await attachService.UploadAttachmentAsync(new MemoryStream(new byte[] { 1 }), "scan.stl");
        var res = await attachService.LoginToBeRepurposed(new LoginModel { email = StubServer.Email, password = StubServer.Password, sellerTeamUuid = StubServer.Seller });

        Assert.True(res.isOk, res.message);
    }

    [Fact]
    public void BuildAuthenticationState_ReadsTheClaimsOfAUrlSafePayload()
    {
        // The middle segment is the payload. It contains '-', a character that only the URL-safe
        // base64 alphabet uses.
        var state = new CustomAuthStateProvider(new HttpClient()).BuildAuthenticationState("eyJhbGciOiJIUzI1NiJ9.eyJuYW1lIjoiTGVlID4-IFNhbSJ9.c2ln");

        Assert.Equal("Lee >> Sam", state.User.FindFirst("name")?.Value);
    }
}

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
        Assert.Null(auth._cylaraAuthToken);
        Assert.Contains($"login refused {StubServer.Email}", _stub.Log());
    }

    [Fact]
    public async Task SaveFileMessage_WithAMissingFieldWritesNoFile()
    {
        var fileUtils = NewFileUtils(out _);
        var res = new ResultPack();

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
        string bad = """{"data":{"sellerTeamUuid":"s","orderUuid":"o-2","files":[{"path":"a/c.stl","filename":"c.stl","fileAttachementType":1},{"path":"a/d.stl","filename":"d.stl"}]}}""";

        Assert.True((await attachService.GetAttachmentsListForOrderAsync(good)).isOk);
        var res = await attachService.GetAttachmentsListForOrderAsync(bad);

        Assert.False(res.isOk);
        Assert.StartsWith("Error in GetAttachmentsListForOrderAsync:o-2", res.message);
        Assert.Equal("a/b.stl", Assert.Single(attachService.attachmentFileList).path);
    }

    [Fact]
    public async Task ProcessNextLinkFile_RefusesAndKeepsAnOutFileOfAnotherSellerTeam()
    {
        var fileUtils = NewFileUtils(out _);
        string name = "OUT-20261214-100000000-M.txt";
        File.WriteAllText(Path.Combine(_folder, name), """{"messageUuid":"s-1","buyerTeamUuid":"b","sellerTeamUuid":"OTHER-TEAM"}""");

        var res = await fileUtils.ProcessNextLinkFile(_folder, null);

        Assert.False(res.isOk);
        Assert.StartsWith("LinkFile Mismatch. SellerTeamID in file OTHER-TEAM.", res.message);
        Assert.True(File.Exists(Path.Combine(_folder, name)));
        Assert.Equal(1, Pconnect.Globals.gBadCount);
        Assert.DoesNotContain("MessageFmSeller", _stub.Log());
    }
}

/*
 * Unit tests of the program's startup and link-file rules. They cover how arguments are parsed
 * into MyUtils, the polling interval chosen from Globals.gBadCount and the number of inactive
 * seconds, and the renaming of an OUT file that has no type marker. The program's state lives in
 * statics, so several tests write MyUtils or Globals directly before calling it.
 */
using Pconnect;
using Pconnect.Helpers;

// The program keeps its state in statics (Globals, MyUtils), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pconnect.Tests;

public class LinkProgramTests
{
    [Fact]
    public void ReadCmdLineArgs_TakesAllSixArgumentsAndCreatesTheFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "pcon-args-" + Guid.NewGuid().ToString("N"));

        Assert.True(MyUtils.ReadCmdLineArgs(new[] { "TEAM-1", "lab@example.test", "pw", folder, "http://127.0.0.1:5080", "http://127.0.0.1:5081" }));

        Assert.Equal("TEAM-1", MyUtils.sellerTeamUuid);
        // The folder is stored with a trailing directory separator added.
        Assert.Equal(folder + Path.DirectorySeparatorChar, MyUtils.linkFileFolder);
        Assert.True(Directory.Exists(folder));
        Assert.Equal("http://127.0.0.1:5080", MyUtils.pconServerUrl);
        Assert.Equal("http://127.0.0.1:5081", MyUtils.cylaraApiUrlBaseUrl);
        // The password is logged only as a mask, and the next assert shows that neither the
        // password nor the email appears anywhere in the config lines.
        Assert.Contains("args[2] LabManagerPw: ###########", MyUtils.configInfoList);
        Assert.DoesNotContain(MyUtils.configInfoList, l => l.Contains("pw") || l.Contains("lab@example.test"));
        Directory.Delete(folder);
    }

    [Fact]
    public void ReadCmdLineArgs_KeepsDefaultsWhenArgumentsAreMissing()
    {
        // Other tests set these statics to a stub's URL. Restoring the Globals values lets the
        // "(default)" lines below match.
        MyUtils.pconServerUrl = Globals.pconServerUrl;
        MyUtils.cylaraApiUrlBaseUrl = Globals.cylaraApiUrlBaseUrl;

        Assert.True(MyUtils.ReadCmdLineArgs(Array.Empty<string>()));

        Assert.EndsWith("LinkFiles" + Path.DirectorySeparatorChar, MyUtils.linkFileFolder);
        Assert.True(Directory.Exists(MyUtils.linkFileFolder));
        Assert.Contains("args[4] PconServerUrl:" + Globals.pconServerUrl + " (default)", MyUtils.configInfoList);
        Assert.Contains("args[5] MarketplaceApiUrl:" + Globals.cylaraApiUrlBaseUrl + " (default)", MyUtils.configInfoList);
    }

    [Fact]
    public void ReadCmdLineArgs_FailsWhenTheFolderCannotBeCreated()
    {
        string file = Path.GetTempFileName();

        // A folder under a regular file cannot be created, so parsing returns false. Only four
        // arguments are given here.
        Assert.False(MyUtils.ReadCmdLineArgs(new[] { "TEAM-1", "lab@example.test", "pw", Path.Combine(file, "links") }));
        File.Delete(file);
    }

    [Theory]
    [InlineData(0, 0, 6)]
    [InlineData(0, 600, 6)]
    [InlineData(0, 601, 10)]
    [InlineData(1, 0, 30)]
    [InlineData(10, 0, 30)]
    [InlineData(11, 0, 60)]
    [InlineData(359, 0, 60)]
    [InlineData(360, 0, 600)]
    public async Task GetResponseIntervalSeconds_FollowsErrorAndInactivityRules(int badCount, int inactiveSeconds, int expected)
    {
        var fileUtils = LinkRulesTests.NewFileUtils(out _);
        Globals.gBadCount = badCount;

        Assert.Equal(expected, await fileUtils.GetResponseIntervalSeconds(6, inactiveSeconds, false));
        Globals.gBadCount = 0;
    }

    [Fact]
    public async Task ProcessNextLinkFile_RenamesAnOutFileWithNoMarkerInvalid()
    {
        string folder = Directory.CreateTempSubdirectory("pcon-links-").FullName;
        MyUtils.linkFileFolder = folder + Path.DirectorySeparatorChar;
        File.WriteAllText(Path.Combine(folder, "OUT-20260101-120000000-X.txt"), "lab text");
        var fileUtils = LinkRulesTests.NewFileUtils(out _);

        // A null hub is enough here because a file with no marker is renamed without any send
        // being attempted, and the call still reports isOk.
        var res = await fileUtils.ProcessNextLinkFile(folder, null);

        Assert.True(res.isOk);
        Assert.False(File.Exists(Path.Combine(folder, "OUT-20260101-120000000-X.txt")));
        Assert.Equal("lab text", File.ReadAllText(Path.Combine(folder, "INVALID-OUT-20260101-120000000-X.txt")));
        Assert.Equal(2, Globals.gBadCount);
        Directory.Delete(folder, true);
    }
}

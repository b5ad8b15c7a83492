/*
 * Fixes the behavior of the LmHub.Shared library as the example program uses it. The tests cover
 * LmRegService's three parsers and their defaults, expiry dates per registration type, the
 * HMAC-SHA1 signature, string cleaning, and the LmRegCrypto token. They also cover the LmReg,
 * LmRegDTO and MyLog records together with Sd's truncation helpers. Each test feeds fixed input
 * and compares the result with values traced from it.
 */
using LmHub.Shared;
using LmHub.Shared.Classes;
using LmHub.Shared.Models;
using LmHub.Shared.Services;

namespace Pconnect.Tests;

public class LmHubSharedTests
{
    private readonly LmRegService _service = new();

    [Fact]
    public async Task ParseRegRequestJSON_ReadsTheDataObjectAndFlagsAMissingRegCode()
    {
        var res = new ResultPack();
        var r = await _service.ParseRegRequestJSON("""{"data":{"RegCode":" AB12 ","CompanyName":"Smith & Sons","Email":"lab@example.test","RegType":"","NumUsers":3,"LabId":42}}""", res);

        Assert.True(res.isOk);
        // The code " AB12 " is trimmed, "&" is spelled out as AND, the company name is
        // upper-cased, and an empty RegType becomes "L".
        Assert.Equal(("AB12", "SMITH AND SONS", "lab@example.test", "L", 3, 42), (r.RegCode, r.CompanyName, r.Email, r.RegType, r.NumUsers, r.LabId));

        var bad = new ResultPack();
        // Without a data wrapper there is no RegCode. The result carries "X" as its code, and res
        // gets the bad-JSON tag, which is also appended to its message.
        var missing = await _service.ParseRegRequestJSON("""{"CompanyName":"No Code"}""", bad);

        Assert.False(bad.isOk);
        Assert.Equal(Sd.TAG_REG_BADJSONFILE, bad.tag);
        Assert.Equal("X", missing.RegCode);
        Assert.EndsWith("Tag:TAG_REG_BADJSONFILE", bad.message);
    }

    [Fact]
    public async Task ParseWooRegRequestJSON_TakesBillingAndTheNumberOfUsersFromTheProductText()
    {
        var res = new ResultPack();
        var order = await _service.ParseWooRegRequestJSON("""{"customer_id":77,"billing":{"company":"Smile & Co","email":" buyer@example.test "},"line_items":[{"name":"Standard licence x 12"}]}""", res);

        Assert.True(res.isOk);
        // The user count 12 comes from "x 12" in the product name. The email is trimmed and
        // upper-cased.
        Assert.Equal((77, "SMILE AND CO", "BUYER@EXAMPLE.TEST", "L", 12), (order.CustId, order.CompanyName, order.Email, order.RegType, order.NumUsers));
    }

    [Fact]
    public async Task ParseRegResponseJSON_FillsTheDtoAndDefaultsTheCheckInterval()
    {
        var res = new ResultPack();
        var dto = await _service.ParseRegResponseJSON("""{"RegCode":"AB12","LabId":42,"CompanyName":"Smith Lab","RegType":"L","NumUsers":2,"EmailConfirmed":1,"ResultCode":"REG_OK"}""", res);

        Assert.True(res.isOk);
        // RegCheckInterval is absent from the input and defaults to "D".
        Assert.Equal(("AB12", 42, "SMITH LAB", "L", "D", 2, 1, "REG_OK"), (dto.RegCode, dto.LabId, dto.CompanyName, dto.RegType, dto.RegCheckInterval, dto.NumUsers, dto.EmailConfirmed, dto.ResultCode));

        var bad = new ResultPack();
        // A string where the numeric LabId belongs makes the parse fail.
        await _service.ParseRegResponseJSON("""{"LabId":"forty"}""", bad);
        Assert.False(bad.isOk);
    }

    [Theory]
    [InlineData("T", 30)]
    [InlineData("L", 45)]
    [InlineData("Q", 30)]
    public void GetNextExpiryDateFromRegType_AddsTheDaysOfTheType(string regType, int days)
    {
        Assert.Equal(DateTime.UtcNow.Date.AddDays(days), _service.GetNextExpiryDateFromRegType(regType));
    }

    [Fact]
    public void CalcHashHMACSHA1P_GivesTheStandardSignature()
    {
        // RFC 2202, test case 2, in base64.
        Assert.Equal("7/zfauXrL6LSdBbV8YTfnCWafHk=", _service.CalcHashHMACSHA1P("Jefe", "what do ya want for nothing?"));
    }

    [Fact]
    public void CleaningStrings_DropsStrayAmpersandsAndSpellsThemOutInCompanyNames()
    {
        // CleanString drops the ampersand and trims, so " A & B " becomes "A B", and null becomes
        // empty text.
        Assert.Equal("A B", _service.CleanString(" A & B "));
        Assert.Equal("", _service.CleanString(null));
        Assert.Equal("x", _service.SafeString("  x "));
        Assert.Equal("SMITH AND SONS", _service.CleanCompanyName(" smith & sons "));
    }

    [Fact]
    public void LmRegCrypto_ShiftsSeedCodeSeedByTheDaysShift()
    {
        DateTime today = DateTime.Today;
        // For example, on day 10 of a month, adding 10 days lands on day 20, so the shift is 20 %
        // 10 + 1 = 1. The shift always falls between 1 and 10.
        int shift = today.AddDays(today.Day).Day % 10 + 1;

        string token = new LmRegCrypto("A1", "k").token;

        // The token is the key, then the code, then the key again, with every character shifted.
        // With a shift of 1, "kA1k" becomes "lB2l".
        Assert.Equal(new string("kA1k".Select(c => (char)(c + shift)).ToArray()), token);
    }

    [Fact]
    public void RecordsAndLogs_CarryTheRequestIntoLmRegDtoAndTruncateLogText()
    {
        var request = new LmRegRequest { RegCode = " AB12 ", CompanyName = " smith lab ", Email = "lab@example.test", RegType = "T", Edition = "P", NumUsers = 3, LabId = 42 };

        var reg = new LmReg(request) { ExpiryDate = new DateTime(2027, 1, 13) };
        var dto = new LmRegDTO(reg);

        // RegCode is trimmed, the company name and email are upper-cased, and the check interval
        // defaults to "D".
        Assert.Equal(("AB12", "SMITH LAB", "LAB@EXAMPLE.TEST", "D"), (reg.RegCode, reg.CompanyName, reg.Email, reg.RegCheckInterval));
        // The DTO carries the expiry as a yyyyMMdd string.
        Assert.Equal(("AB12", "20270113", 3, 42), (dto.RegCode, dto.ExpiryDate, dto.NumUsers, dto.LabId));

        var log = new MyLog(new string('i', 200), false, Sd.LOG_NEWTRIAL);
        var logDto = new MyLogDto(log);
        // Log text of 200 characters is cut to 127, and the DTO keeps that length.
        Assert.Equal(127, log.info.Length);
        Assert.Equal((127, false, Sd.LOG_NEWTRIAL), (logDto.info.Length, logDto.isOk, logDto.logType));

        // Truncate keeps n characters and adds "..." only when it actually cuts.
        // GetStartAndEndString keeps the first four and the last four characters around "...".
        Assert.Equal("abc...", Sd.Truncate("abcdef", 3));
        Assert.Equal("ab", Sd.Truncate("ab", 3));
        Assert.Equal("ABCD...GHIJ", Sd.GetStartAndEndString("ABCDEFGHIJ"));
    }
}

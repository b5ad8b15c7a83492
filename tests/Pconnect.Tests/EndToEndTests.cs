/*
 * Runs the built Pconnect program as a child process against the shared StubServer fixture and
 * takes it through one whole session. The buyer side is posted to the stub's buyer endpoints, and
 * the seller side is dropped as OUT files into a temporary link folder. Results are checked in
 * that folder, in the stub's log and in the screen text captured from the program. Both helpers
 * poll instead of waiting for events. ESC is sent only after every job has been seen, so that the
 * logout is the last line in the stub's log.
 */
using System.Diagnostics;
using System.Text;

namespace Pconnect.Tests;

/// <summary>
/// The built program against the stand-in server, under a pseudo-terminal so that ESC reaches it.
/// </summary>
public class EndToEndTests : IClassFixture<StubServer>
{
    /// <summary>
    /// The same uuid appears in the order JSON, in the expected IN and OUT file names and in the
    /// log lines that are asserted.
    /// </summary>
    const string OrderUuid = "11111111-2222-3333-4444-555555555555";
    private readonly StubServer _stub;

    public EndToEndTests(StubServer stub) => _stub = stub;

    // The program may still be writing a file when it shows up, so its content is read until it
    // is whole.
    static void WaitForFile(string folder, string pattern, string expected)
    {
        string content = null;
        // Polls every 100 ms for up to 300 tries, about 30 seconds, and stops early once the
        // single matching file holds exactly the expected text. No match, or several matches,
        // counts as not there yet.
        for (int i = 0; i < 300 && content != expected; i++)
        {
            Thread.Sleep(100);
            var found = Directory.GetFiles(folder, pattern);
            content = found.Length == 1 ? File.ReadAllText(found[0]) : null;
        }
        Assert.Equal(expected, content);
    }

    void WaitFor(Func<bool> condition, string what)
    {
        // Tries 600 times at 100 ms each, about 60 seconds. The condition is then checked once
        // more in the assert, whose message adds the stub's log to help diagnose a timeout.
        for (int i = 0; i < 600 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition(), what + "\n" + _stub.Log());
    }

    [Fact]
    public async Task ProgramCarriesEveryLinkJobThroughTheRelayAndMarketplace()
    {
        string folder = Directory.CreateTempSubdirectory("pcon-e2e-").FullName;
        // The file is stored before the order is posted, so it already exists when the program
        // fetches the attachment that the order lists.
        await _stub.Http.PutAsync("buyer/file/orders/o1/crown.stl", new StringContent("STL-DATA-1"));
        string order = $$$"""{"data":{"buyerUserUuid":"b-user","buyerTeamUuid":"b-team","sellerTeamUuid":"{{{StubServer.Seller}}}","orderUuid":"{{{OrderUuid}}}","behalfOf":"Dr Sample","files":[{"path":"orders/o1/crown.stl","filename":"crown.stl","fileAttachementType":1}]}}""";
        // No program is connected yet, so the stub only keeps this order. It can reach the program
        // only through the replay of pending orders on connect.
        await _stub.Http.PostAsync("buyer/order", new StringContent(order));

        // The six arguments follow the order ReadCmdLineArgs reads them: seller, email, password,
        // folder, relay URL and marketplace URL. The stub serves both URLs.
        string command = $"dotnet Pconnect.dll {StubServer.Seller} {StubServer.Email} {StubServer.Password} {folder} {_stub.Url} {_stub.Url}";
        // The util-linux script command runs the program under a pseudo-terminal: -q is quiet, -f
        // flushes output and -c names the command. Its typescript goes to /dev/null.
        using var program = Process.Start(new ProcessStartInfo("script", new[] { "-qfc", command, "/dev/null" })
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        var screen = new StringBuilder();
        // Output is read on its own task from the start, so the pipe cannot fill up and block the
        // program. The task is awaited after the program exits.
        var reader = Task.Run(() => screen.Append(program.StandardOutput.ReadToEnd()));

        try
        {
            // Connect and new order: the pending order is sent on connect, saved, acknowledged and its file fetched.
            WaitForFile(folder, $"IN-*-O-{OrderUuid}.txt", order);
            // An order attachment is saved as IN-*-A-, then the order uuid, then the server path
            // with '/' replaced by '_'. Here orders/o1/crown.stl becomes orders_o1_crown.stl.
            WaitForFile(folder, $"IN-*-A-{OrderUuid}-orders_o1_crown.stl", "STL-DATA-1");

            // Buyer message
            string message = $$"""{"messageUuid":"m-0001","sentDateTime":"2026-12-14T10:00:00.000Z","messageType":1,"buyerTeamUuid":"b-team","buyerUserUuid":"b-user","sellerTeamUuid":"{{StubServer.Seller}}","buyerUserRef":"sam B","sellerUserRef":"lee","orderUuid":"{{OrderUuid}}","messageText":"mind the shade","tag":""}""";
            await _stub.Http.PostAsync("buyer/message", new StringContent(message));
            WaitForFile(folder, "IN-*-M.txt", message);

            // Buyer attachment
            await _stub.Http.PostAsync($"buyer/attachment/{StubServer.Seller}/{OrderUuid}/notes/rx.pdf", new StringContent("PDF-DATA"));
            // A buyer attachment is instead named from its title and file name joined by '-', so
            // notes and rx.pdf become notes-rx.pdf.
            WaitForFile(folder, $"IN-*-A-{OrderUuid}-notes-rx.pdf", "PDF-DATA");

            // Outgoing link files: one a pass, each removed once sent. Each is moved in whole, as the program may
            // read the folder at any moment.
            void Drop(string name, string text)
            {
                // The name tmp does not match OUT*, so the program cannot pick the file up while
                // it is still being written.
                File.WriteAllText(Path.Combine(folder, "tmp"), text);
                File.Move(Path.Combine(folder, "tmp"), Path.Combine(folder, name));
            }
            Drop("OUT-20261214-100000000-M.txt", $$"""{"messageUuid":"s-1","buyerTeamUuid":"b-team","sellerTeamUuid":"{{StubServer.Seller}}","messageText":"will do"}""");
            Drop($"OUT-20261214-100000001-O-{OrderUuid}.txt", $$"""{"orderUuid":"{{OrderUuid}}","buyerTeamUuid":"b-team","sellerTeamUuid":"{{StubServer.Seller}}","orderProcessingStatus":3}""");
            Drop($"OUT-20261214-100000002-A-{OrderUuid}-scan.stl", "SCAN");
            // An empty OUT* listing would also follow an INVALID- rename, so the log assertions
            // further down are what show the three files were actually sent.
            WaitFor(() => Directory.GetFiles(folder, "OUT*").Length == 0, "OUT files not sent");

            // Buyer acknowledgement
            await _stub.Http.PostAsync($"buyer/ack/{StubServer.Seller}/OUT-20261214-100000000-M.txt", null);
            WaitFor(() => _stub.Log().Contains($"AcknowledgeMessageReceived {StubServer.Seller} OUT-20261214-100000000-M.txt"), "buyer ack not answered");

            // Quit with ESC
            program.StandardInput.Write("\u001b");
            program.StandardInput.Flush();
            Assert.True(program.WaitForExit(60000), "program did not quit on ESC");
            await reader;

            string log = _stub.Log();
            Assert.Contains($"login ok {StubServer.Email} team {StubServer.Seller}", log);
            Assert.Contains($"marketplace token copy for {StubServer.Email}", log);
            Assert.Contains($"RequestAnyPending {StubServer.Seller}", log);
            Assert.Contains($"AcknowledgeOrderReceived {StubServer.Seller} {OrderUuid}", log);
            // The byte counts are the lengths of the texts posted earlier: "STL-DATA-1" is 10
            // bytes, "PDF-DATA" is 8 and "SCAN" is 4.
            Assert.Contains("file served orders/o1/crown.stl 10 bytes", log);
            Assert.Contains($"AcknowledgeMessageReceived {StubServer.Seller} m-0001", log);
            // The buyer's attachment was stored under public/{title}/{fileName}, and that path is
            // the one the program fetched.
            Assert.Contains("file served public/notes/rx.pdf 8 bytes", log);
            Assert.Contains($"MessageFmSeller {StubServer.Seller} OUT-20261214-100000000-M.txt {{\"messageUuid\":\"s-1\"", log);
            Assert.Contains($"OrderUpdateFmSeller {StubServer.Seller} OUT-20261214-100000001-O-{OrderUuid}.txt", log);
            // The scan OUT file is uploaded as order/{orderUuid}/scan.stl, taking the part of its
            // name after the order uuid and '-'.
            Assert.Contains($"file stored order/{OrderUuid}/scan.stl 4 bytes", log);
            // EndsWith requires the logout to be the very last entry in the stub's log.
            Assert.EndsWith($"logout {StubServer.Email}\n", log);

            string text = screen.ToString();
            Assert.Contains("PRESS ESC TO QUIT", text);
            Assert.Contains("New Message from Buyer Ref:sam B mind the shade", text);
            Assert.Contains("Closing TConnect in 1 seconds..", text);
        }
        finally
        {
            if (!program.HasExited)
                program.Kill(true);
        }
        // This line comes after the finally block, so a failed assertion skips it and leaves the
        // temporary folder in place.
        Directory.Delete(folder, true);
    }
}

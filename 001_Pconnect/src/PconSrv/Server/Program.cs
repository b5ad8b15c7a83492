/*
 * Runs a console client that logs in to a relay web API, keeps a SignalR hub connection open, and
 * passes orders, messages and attachments between the hub and local files. Main builds the HTTP
 * clients and services. InitThisApp builds the hub, and ConfigureHubEvents attaches the inbound
 * handlers. A polling loop then runs until Terminate is set: it reconnects when needed, sends
 * pending outbound files, resizes its sleep interval, and forces a fresh login on inactivity or
 * errors. The static fields are shared by the loop, the hub handlers, the Escape listener thread
 * and the process-exit handler, and the Globals counters tell the loop whether anything happened.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Pconnect;
using Pconnect.Services;
using Pconnect.Helpers;
using System.Runtime.InteropServices;
using PconSrv.Shared.Classes;
using PconSrv.Shared.Models;

namespace PconSrv.Server
{
    class Program
    {

        /// <summary>
        /// Stop flag for the main loop and the Escape listener. It is set by the Escape key, by the
        /// process-exit handler, by the closing message, and when the loop gives up after too many
        /// errors.
        /// </summary>
        private static bool Terminate;


        /// <summary>
        /// Client for the relay server. AuthService sets its base address and bearer header, so the
        /// login state lives on this one client.
        /// </summary>
        private static HttpClient _httpClient;

        /// <summary>
        /// Separate client for the marketplace API, used only by the attachment service.
        /// </summary>
        private static HttpClient _httpClientCylara;
        
        private static HubConnection hubConnection;

        private static AuthService _authService;

        private static MyAttachService _myAttachService;

        private static FileUtils _fileUtils;

        /// <summary>
        /// True only after both the API login and the hub connection succeeded. The hub Closed
        /// handler and the failsafe checks clear it, which makes the next pass force a reconnect.
        /// </summary>
        private static bool isAllConnected = false;



  
        /// <summary>
        /// Used with DeleteMenu to remove the Close item from the console window's system menu by
        /// its command id rather than by its position.
        /// </summary>
        private const int MF_BYCOMMAND = 0x00000000;
        public const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        public static extern int DeleteMenu(IntPtr hMenu, int nPosition, int wFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();



        static async Task Main(string[] args)
        {
            bool prev_isAllConnected = false;

            // Starts at the normal interval; GetResponseIntervalSeconds may change it on every
            // pass based on the inactivity time.
            int currentIntervalSecs = Globals.INTERVAL_SECS_NORMAL;

            if (OperatingSystem.IsWindows())
                DeleteMenu(GetSystemMenu(GetConsoleWindow(), false), SC_CLOSE, MF_BYCOMMAND); // Disable Close Button


            ResultPack res = new ResultPack();

            // Reading the arguments fills the MyUtils settings used below. The clients are built
            // even when reading fails; only the init and the loop are skipped then.
            res.isOk = MyUtils.ReadCmdLineArgs(args);

            _httpClient = new HttpClient { BaseAddress = new Uri(MyUtils.pconServerUrl) };
            _httpClientCylara = new HttpClient { BaseAddress = new Uri(MyUtils.cylaraApiUrlBaseUrl) };
            _authService = new AuthService(_httpClient);
            _myAttachService = new MyAttachService(_authService, MyUtils.cylaraApiUrlBaseUrl, _httpClientCylara);
            _fileUtils = new FileUtils(_myAttachService, _authService, MyUtils.cylaraApiUrlBaseUrl);

            _fileUtils.WriteScreenHeader(true, "");


            if (res.isOk)
            {
                res = InitThisApp();
            }

  

            if (res.isOk)
            {

                Thread thdESCKey = new Thread(ListenerKeyBoardEvent);
                thdESCKey.Name = "Thread_ListenForQuit";
                thdESCKey.Start();

                while (!Terminate)
                {
                    prev_isAllConnected = isAllConnected;
               
                    // Snapshot of the total event count, used to decide whether this pass counts
                    // as inactive. Example: with good 5 and bad 0, a successful pass with no
                    // events leaves the sum at 5, so gInactiveSeconds grows by the interval. With
                    // bad 2, a successful pass resets bad to 0, the sum changes, and inactivity
                    // resets to 0.
                    int countBefore = Globals.gGoodCount + Globals.gBadCount;


                    // A forced reconnect stops the hub and logs out first. The first pass takes
                    // this branch too, because the flag starts false.
                    if (!isAllConnected)
                    {
                        res = await ConnectionManager(true);
                    }
                    else
                    {
                        res = await ConnectionManager(false);
                    }

                    // Only the connection result feeds the consecutive-error count, and one
                    // success resets it to zero.
                    if (!res.isOk)
                    {
                        Globals.gBadCount++;
                    }
                    else Globals.gBadCount = 0;

      

                    

                    // Runs once per change from disconnected to connected. It asks the hub for
                    // pending items, redraws the header, and recomputes the interval with the last
                    // argument true, unlike the per-pass call below.
                    if (isAllConnected && prev_isAllConnected != isAllConnected)  // only when (re)connected succesfully
                    {
                        await RequestAnyPending();
                        _fileUtils.WriteScreenHeader(true, res.message);
                        currentIntervalSecs = await _fileUtils.GetResponseIntervalSeconds(currentIntervalSecs, Globals.gInactiveSeconds, true);
                    }

                    if (res.isOk)
                    {
                        // Outbound files are sent only on a pass whose connection succeeded. The
                        // result here only affects the status that is logged if the loop gives up.
                        res.isOk = await ProcessAnyOutTransactions();
                    }

        
                    if (countBefore != Globals.gGoodCount + Globals.gBadCount)
                    {
                        Globals.gInactiveSeconds = 0; 
                    }
                    else Globals.gInactiveSeconds += currentIntervalSecs;

                    // Adjust check interval
                    currentIntervalSecs = await _fileUtils.GetResponseIntervalSeconds(currentIntervalSecs, Globals.gInactiveSeconds, false);

                    // Blocks this thread for the whole interval. Hub handlers may run meanwhile
                    // and change the counters read on the next pass.
                    Thread.Sleep(currentIntervalSecs * 1000);
                    
                    
                    // Log out after long period of inactivity, on the first error or with every 10th error (to allow for connection problem!)
                    if ( Globals.gInactiveSeconds >= Globals.INACTIVITY_SECS_TOCAUSE_FAILSAFE_RECONNECT || Globals.gBadCount == 1 || (Globals.gBadCount > 0 && Globals.gBadCount % 10 == 0))
                    {
                        // Clearing the flag makes the next pass call ConnectionManager(true),
                        // which stops the hub and logs out, after one idle day (86400 s).
                        // Error counts 1, 10, 20, 30… also trigger it.
                        isAllConnected = false;
                    }

                    // Give up after too many consecutive errors
                    if (Globals.gBadCount >= Globals.ERRORCOUNT_TOCAUSE_APPLICATIONSTOP)
                    {
                        // 432 consecutive failed passes. The logged status is
                        // res.isOk from the last pass.
                        await _fileUtils.LogEvent($"Pconnect is giving up re-trying after {Globals.gBadCount} consequtive errors", res.isOk);
                        Terminate = true;
                    }

                }

                // Whatever ended the loop, the session is logged out before the countdown is
                // shown.
                await HandleLogout();
                PconnectClosingMessage();
                res.message = "TConnect Terminated\nOptionally copy the text (CTRL-A and CTRL-C).";
            }
        }




        /// <summary>
        /// Called once, after the arguments are read. The hub is only built here;
        /// CheckAndConnectSignalR starts it later, so the handlers are attached before the first
        /// start.
        /// </summary>
        private static ResultPack InitThisApp()
        {
            ResultPack res = new ResultPack();
            if (OperatingSystem.IsWindows())
                ConsoleWindow.QuickEditMode(false);

            AppDomain.CurrentDomain.ProcessExit += ProcessExitHandler;
            // The title is the prefix plus MyUtils.labManagerEmail in upper case, so that setting
            // must be filled by now or ToUpper throws.
            Console.Title = "PCONNECT_" + MyUtils.labManagerEmail.ToUpper();
            try
            {
                hubConnection = new HubConnectionBuilder()
                    .WithUrl(MyUtils.pconServerUrl + "/broadcasthub")
                    .Build();
                ConfigureHubEvents();
                res.isOk = true;
            }
            catch (Exception ex)
            {
                res.isOk = false;
                res.message = $"Could not Configure SignalR connection in InitThisApp  pconServerUrl:{MyUtils.pconServerUrl} err:" + ex.Message;
            }

            return res;
        }




        /// <summary>
        /// Brings both links up in order: relay login first, then the hub, which is tried only if
        /// the login step succeeded. isAllConnected mirrors the combined result. A forced call logs
        /// out first, and Logout always clears IsAuthenticated, so checkAndConnectTconServerAPI
        /// logs in again.
        /// </summary>
        static async Task<ResultPack> ConnectionManager(bool forceReconnect)
        {
            ResultPack res = new ResultPack();

            if (forceReconnect)
            {
                await hubConnection.StopAsync();
                await HandleLogout();


            }

            res = await checkAndConnectTconServerAPI();

            if (res.isOk)
            {
                res = await CheckAndConnectSignalR();
            }


            isAllConnected = res.isOk;

            if (res.isOk)
            {
                // On success, the hub step's message is replaced with this one.
                res.message = @"Pconnect connected ok " + $"{MyUtils.pconServerUrl} ";
            }

            return res;
        }


        /// <summary>
        /// Logs in only when not yet authenticated. An authenticated session returns ok, with no
        /// message and no HTTP call.
        /// </summary>
        static async Task<ResultPack> checkAndConnectTconServerAPI()
        {
            ResultPack res = new ResultPack();

            // Assume that we are OK! 
            res.isOk = true;

            if (!_authService._userModel.IsAuthenticated)
            {
                
                await _fileUtils.LogEvent($"Attempting Authenticated LogIn to {MyUtils.pconServerUrl}..", true);
                res =  await HandleLogin();
                await _fileUtils.LogEvent(res.message ?? "", res.isOk);
            }

            return res;


        }


        /// <summary>
        /// Starts the hub only when it is not already Connected; otherwise it returns ok without a
        /// message. A StartAsync exception becomes a failed result carrying the error text.
        /// </summary>
        public static async Task<ResultPack> CheckAndConnectSignalR()
        {
            ResultPack res = new ResultPack { isOk = true };

            if (hubConnection.State != HubConnectionState.Connected)
            {

                await _fileUtils.LogEvent($"Attempting Connection to SignalR Hub", true);

                try
                {
                    await hubConnection.StartAsync();

                    if (hubConnection.State == HubConnectionState.Connected)
                    {

                        string thetime = DateTime.Now.ToString("ddd, dd MMM HH:mm:ss");
                        res.message = $"SignalR Hub connected since {thetime}  " + $"{MyUtils.pconServerUrl} ";
                        res.isOk = true;
                    }
                    else
                    {
                        res.isOk = false;
                        res.message = $"Could not connect to to SignalR Hub {MyUtils.pconServerUrl} (Err Code:CheckAndConnectSignalR.StartAsync)";
                    }
                }
                catch (Exception ex)
                {
                    res.isOk = false;
                    res.message = $"Could not connect to to SignalR Hub {MyUtils.pconServerUrl} (Err Code:" + ex.Message + ")";
                }
            }

            return res;

        }


        /// <summary>
        /// Attaches the hub callbacks. All four server events carry the team id first and are
        /// ignored unless it equals MyUtils.sellerTeamUuid. Handled events raise gGoodCount, which
        /// the main loop sees as activity, and failures raise gBadCount.
        /// </summary>
        private static void ConfigureHubEvents()
        {
            bool isOk;
            var res = new ResultPack();

            // A dropped connection clears isAllConnected, so the next pass of the main loop forces
            // a full logout and reconnect.
            hubConnection.Closed += async (error) =>
            {
                isAllConnected = false;
                await _fileUtils.LogEvent($"SignalR connection dropped at {DateTime.Now}..", false);
                await Task.Delay(1000);
            };



            // Fetches the one named attachment; a success also resets the inactivity time
            // directly.
            hubConnection.On<string, string, string, string>("NewAttachmentFmBuyer", async (_sellerTeamUuid, _orderUuid, _title, _fileName) =>
            {
                if (_sellerTeamUuid == MyUtils.sellerTeamUuid)
                {

                    res = await _myAttachService.GetAttachmentFromCylara(_orderUuid, _fileName, _title);
                    await _fileUtils.LogEvent($"Attachment received. " + res.message, res.isOk);
                    if (res.isOk)
                    {
                        Globals.gGoodCount++;
                        Globals.gInactiveSeconds = 0;
                    }
                    else Globals.gBadCount++;
                }
            });

            hubConnection.On<string, string>("NewMessageFmBuyer", async (_sellerTeamUuid, _messageJSON) =>
            {
                if (_sellerTeamUuid == MyUtils.sellerTeamUuid)
                {
                    // The save call writes into res, and the res.message it leaves is sent back as
                    // the acknowledgement argument.
                    isOk = await _fileUtils.SaveFileMessageAsync(_messageJSON, res);
                    if (isOk)
                    {
                        await AcknowledgeMessageReceived(res.message);
                        Globals.gGoodCount++;

                    }
                    else Globals.gBadCount++;

                }
            });

            // On new Order, save the Order, send ack and get Attachments from Cylara.
            hubConnection.On<string, string>("NotifyNewOrder", async (_sellerTeamUuid, _orderJson) =>
            {
                string orderUuid = "";
                if (_sellerTeamUuid == MyUtils.sellerTeamUuid)
                {
                    isOk = await _fileUtils.SaveFileOrderAsync(_orderJson, res);
                    if (isOk)
                    {
                        // The order id is kept now because res is replaced by the attachment list
                        // call below.
                        orderUuid = res.message;
                        isOk = await AcknowledgeOrderReceived(res.message);
                        // Counted as good once the order is saved, even if the acknowledgement
                        // fails; in that case the attachments are skipped.
                        Globals.gGoodCount++;
                    }
                    else Globals.gBadCount++;

                    if (isOk) // Attachments are optional. 
                    {
                        res = await _myAttachService.GetAttachmentsListForOrderAsync(_orderJson);
                        if (res.isOk)
                        {
                            // Each listed attachment is fetched in turn. A failure is logged but
                            // neither stops the loop nor changes the counters.
                            foreach (MyAttachService.AttachmentFile attch in _myAttachService.attachmentFileList)
                            {
                                res = await _myAttachService.GetAttachmentFromCylaraByPath(orderUuid, attch.filename, attch.path);
                                await _fileUtils.LogEvent($"Attachment received. " + res.message, res.isOk);
                            }

                        }
                    }
                }
            });

            // As in the other handlers, an event for another team is ignored.
            hubConnection.On<string, string>("BuyerAcknowledgedMessage", async (_sellerTeamUuid, _messageFileName) =>
            {
                if (_sellerTeamUuid == MyUtils.sellerTeamUuid)
                {
                    // The buyer's acknowledgement is sent back to the hub before it is logged.
                    await AcknowledgeMessageReceived(_messageFileName);
                    await _fileUtils.LogEvent($"Transaction to buyer acknowledged. {_messageFileName}", true);
                    Globals.gGoodCount++;
                }
            });
        }


  


        static async Task RequestAnyPending()
        {
            // Sends with an empty second argument. Main calls this only just after a connection
            // comes up.
            await hubConnection.SendAsync("RequestAnyPending", MyUtils.sellerTeamUuid, "");
        }


        private static async Task<ResultPack> HandleLogin()
        {
            await _fileUtils.LogEvent("Trying to Login to TConServer...", true);

            // Credentials and team come from the command-line settings; HandleLogout sends the
            // same model.
            LoginModel loginModel = new LoginModel { email = MyUtils.labManagerEmail, password = MyUtils.labManagerPw, sellerTeamUuid = MyUtils.sellerTeamUuid };

            ResultPack res = await _authService.Login(loginModel);

            return res;
        }


        private static async Task<ResultPack> HandleLogout()
        {
            LoginModel loginModel = new LoginModel { email = MyUtils.labManagerEmail, password = MyUtils.labManagerPw, sellerTeamUuid = MyUtils.sellerTeamUuid };

            ResultPack res = await _authService.Logout(loginModel);

            return res;
        }

        /// <summary>
        /// Runs on process exit. Setting Terminate lets the loop and the listener end, and the
        /// sleep gives them three seconds to do so.
        /// </summary>
        private static void ProcessExitHandler(object sender, EventArgs e)
        {
            Terminate = true;
            Thread.Sleep(3000); // wait for hubConnect to terminate
        }

        static void PconnectClosingMessage()
        {
            Console.WriteLine("\n");
            Console.WriteLine("CLOSING TCONNECT LINK TO CYLARA");
            Console.WriteLine("Mivedex Lab Manager will automatically re-start this application");
            Console.WriteLine("To disable TConnect goto LabManager/Control Center/Advanced/Cloud");
            Console.WriteLine("\n");

            Terminate = true;
            // Prints 5 down to 1, each after a one-second sleep, so the window stays open for
            // about five seconds.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(1000);
                Console.WriteLine($"Closing TConnect in {5 - i} seconds..");
            }
            Console.WriteLine();

        }



        /// <summary>
        /// Unlike AcknowledgeMessageReceived, a send failure here is logged and returned as false
        /// rather than thrown, which lets the order handler skip attachments.
        /// </summary>
        static async Task<bool> AcknowledgeOrderReceived(string orderUuid)
        {
            bool isok = false;

            try
            {
                await hubConnection.SendAsync("AcknowledgeOrderReceived", MyUtils.sellerTeamUuid, orderUuid);
                isok = true;
            }
            catch (Exception ex)
            {
                await _fileUtils.LogEvent("Unable to contact Tcon Server right now. " + ex.Message, false);

            }

            return isok;
 
        }


        static async Task AcknowledgeMessageReceived(string messageUuid)
        {
           
            // Has no catch, so a failed send throws into the calling hub handler.
            await hubConnection.SendAsync("AcknowledgeMessageReceived", MyUtils.sellerTeamUuid, messageUuid);
        }


        /// <summary>
        /// Runs on its own thread and polls once a second. Keys other than Escape are read and
        /// dropped. It ends when Terminate is set by any path, and then prints the exit line.
        /// </summary>
        public static void ListenerKeyBoardEvent()
        {
            while (!Terminate)
            {
                Thread.Sleep(1000);

                if (Console.KeyAvailable)
                {
                    if (Console.ReadKey(true).Key == ConsoleKey.Escape)
                    {
                        Console.WriteLine("Threadname: " + Thread.CurrentThread.Name + " Escape Key Detected.");
                        Terminate = true;
                    }
                }

            }


            Console.WriteLine("ESC Key pressed. Exiting..");
        }




        // Check output folder for new files and send them.
        public static async Task<bool> ProcessAnyOutTransactions()
        {
            var res = await _fileUtils.ProcessNextLinkFile(MyUtils.linkFileFolder, hubConnection);
            // NOTHING_CHANGED marks an idle pass, which is not logged. isOk is returned either
            // way.
            if (res.message != Globals.NOTHING_CHANGED)
            {
                await _fileUtils.LogEvent(res.message, res.isOk);
            }
            return res.isOk;
        }

    }
}

/*
 * Wraps a SignalR hub connection for one Facebook nick. KhoiTaoAsync builds and starts the
 * connection, then registers by sending App.Token, "Client" and the nick. Each incoming
 * ReceivePrivateMessage JSON payload becomes a clsTraVeTuCmd raised through NhanTinHieu.
 * StopPythonScript asks the hub to end the process held in ProcessId, and NgatKetNoi calls it
 * before stopping the connection, so KhoiTaoAsync has to run first to create hubConnection.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
namespace FacebookLivePrinter.Models
{
    public class clsChatSignalR
    {
        private HubConnection hubConnection;
        /// <summary>
        /// Chooses between the remote host and localhost on port 5127.
        /// </summary>
        private bool isHost = true;
        public string NickFacebook { get; set; }
        public int? ProcessId; // ID của tiến trình Python

        /// <summary>
        /// Subscribe before calling KhoiTaoAsync, because with no handler the Invoke throws inside
        /// the try and the message is only logged.
        /// </summary>
        public EventHandler<clsTraVeTuCmd> NhanTinHieu;
        public clsChatSignalR(string nick)
        {
            NickFacebook = nick;
        }
        public async Task<string> KhoiTaoAsync()
        {
            string hostRun = isHost ? @"https://signalr.livehub.example" : @"http://localhost";
            string urlRun = isHost ? (hostRun + @"/chatHub?username=user01") : (hostRun + @":5127/chatHub?username=user01");
            // Cấu hình và kết nối SignalR
            hubConnection = new HubConnectionBuilder().WithUrl(urlRun).Build();
            // Lắng nghe sự kiện ReceivePrivateMessage
            hubConnection.On<string, string>("ReceivePrivateMessage", (user, message) =>
            {
                // Null or empty payloads are dropped without logging.
                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        clsTraVeTuCmd itemTra = JsonConvert.DeserializeObject<clsTraVeTuCmd>(message);
                        NhanTinHieu.Invoke(this, itemTra);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Unable to parse object: {ex.Message}\nMessage: {message}");
                    }
                }
            });
            // Kết nối tới server
            try
            {
                await hubConnection.StartAsync();
                // Registration is sent only after StartAsync succeeds, and an exception from
                // either call comes back as the error string.
                await hubConnection.InvokeCoreAsync("SendPrivateMessage", new string[] { App.Token, "Client", NickFacebook });
                // Null signals success to the caller.
                return null;
            }
            catch (Exception ex)
            {
                return $"Error connecting to ChatHub: {ex.Message}";
            }
        }
        /// <summary>
        /// Hủy quy trình Python tại máy chủ khi mở kết nối lại từ đầu
        /// </summary>
        public async Task<string> StopPythonScript()
        {
            // With no ProcessId nothing is sent and null is returned.
            if (ProcessId.HasValue)
            {
                try
                {
                    await hubConnection.InvokeCoreAsync("StopPythonScript", new object[] { ProcessId.Value });
                    return null;
                }
                catch (Exception ex)
                {
                    return $"Lỗi khi gửi yêu cầu đóng tiến trình Python: {ex.Message}";
                }
            };
            return null;
        }
        //ngắt kết nối
        public async void NgatKetNoi()
        {
            // Runs before StopAsync so the stop request goes out while the connection is still
            // open; the error string it returns is discarded.
            await StopPythonScript();
            if (hubConnection != null)
                await hubConnection.StopAsync();
        }
    }
}

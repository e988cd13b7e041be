/*
 * Implements a SignalR hub. Any client can broadcast a token to every connected client as an
 * uploadData message, or join a group named by the given sn so that messages sent to that group
 * reach it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace TORDALIN.Local.BLL.Hubs
{
    public class DataHub : Hub
    {
        public override Task OnConnectedAsync()
        {
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(System.Exception exception)
        {
            return base.OnDisconnectedAsync(exception);
        }

        public async Task Token(string token)
        {
            // https://docs.microsoft.com/zh-cn/aspnet/core/signalr/dotnet-client?view=aspnetcore-5.0
            await Clients.All.SendAsync("uploadData", token).ConfigureAwait(false);
        }

        /// <summary>
        /// 订阅设备的信号
        /// </summary>
        public async Task SubSN(string sn)
        {
            var con = Context.ConnectionId;
            // SignalR removes the connection from its groups when it disconnects.
            await Groups.AddToGroupAsync(con, sn);
        }
    }
}

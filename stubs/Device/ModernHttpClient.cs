// Stand-in for ModernHttpClient's NativeMessageHandler: the platform's own HTTP handler (real HTTP).
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        static int _requestsUnderWay;

        /// <summary>
        /// How many requests are waiting for their answer: the phone waits for none before it shows the screen.
        /// </summary>
        public static int RequestsUnderWay => _requestsUnderWay;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!DeviceStandIn.PhoneScreen.IsOnline)
            {
                // The phone's network is off (the phone's `offline`): nothing leaves the device.
                throw new HttpRequestException("The network is off.");
            }
            Interlocked.Increment(ref _requestsUnderWay);
            try
            {
                var response = await base.SendAsync(request, cancellationToken);
                // The answer has come when its body has, not only its headers.
                if (response.Content != null) await response.Content.LoadIntoBufferAsync();
                return response;
            }
            finally
            {
                Interlocked.Decrement(ref _requestsUnderWay);
            }
        }
    }
}

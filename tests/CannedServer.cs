using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CyleRa.MES.Tests
{
    /// <summary>
    /// Answers every request on 127.0.0.1 with one fixed body after a delay, for the replies that the
    /// stand-in never gives: rows that cover only part of a batch, or an answer slower than one second.
    /// </summary>
    public sealed class CannedServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Url { get; } = $"http://127.0.0.1:{MesServerFixture.FreePort()}/";

        public CannedServer(string body, int delayMs = 0)
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = await _listener.GetContextAsync();
                        await Task.Delay(delayMs);
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Dispose closed the listener.
                }
            });
        }

        public void Dispose() => _listener.Close();
    }
}

using System;
using System.Net;


namespace KaraokeShell
{
    public class WebRequest
    {
        public HttpListener listener;

        public WebRequest()
        {
            // for listening for web request from other application or web browser
            listener = new HttpListener();
            // HttpListener prefixes must end with "/"; non-local addresses usually need a URL
            // reservation or admin rights on Windows.
            listener.Prefixes.Add(string.Format("http://{0}:{1}/",App.config.listenAddress, App.config.listenPort));
        }

        public void StartServer()
        {
            try
            {
                listener.Start();
                App.WriteLog(String.Format("Start listening on  http://{0}:{1}/",App.config.listenAddress, App.config.listenPort));
                listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Failed to listen on configured address", ex);
            }
        }

        public static void ListenerCallback(IAsyncResult result)
        {
            HttpListener listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            // EndGetContext throws once the listener is stopped or closed, which ends serving
            // quietly; an accept that failed for one client is followed by the next one.
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception)
            {
                if (listener.IsListening)
                {
                    listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
                }
                return;
            }
            if (!listener.IsListening)
            {
                return;
            }

            WebRequestHandler web = new WebRequestHandler();
            // The next accept is posted before handling this request so requests are not blocked
            // while one is processed.
            listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
            web.ProcessRequest(context);
        }
    }
}

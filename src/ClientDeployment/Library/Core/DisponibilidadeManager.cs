/*
 * Checks on a background thread whether the ClickOnce update location answers an HTTP HEAD request
 * with 200 OK within a timeout. Start launches a named thread running StartThread, which raises
 * VerificacaoStarting, calls IsUrlAlive and then raises VerificacaoCompleted with the result. All
 * handlers run on that worker thread, not on the thread that called Start.
 */
using System;
using System.Deployment.Application;
using System.Net;
using System.Threading;

namespace ClientDeployment.Library.Core
{
    public class DisponibilidadeManager
    {
        /// <summary>
        /// Immutable carrier of the availability result passed to VerificacaoCompleted handlers.
        /// </summary>
        public class VerificacaoCompletedEventArgs : EventArgs
        {
            private readonly bool _disponivel;

            public bool Disponivel
            {
                get { return _disponivel; }
            }

            public VerificacaoCompletedEventArgs(bool disponivel)
            {
                _disponivel = disponivel;
            }
        }

        public delegate void VerificacaoStartDelegate(DisponibilidadeManager sender);

        public event VerificacaoStartDelegate VerificacaoStarting;
        public event VerificacaoStartDelegate VerificacaoStarted;
        public delegate void VerificacaoCompletedDelegate(DisponibilidadeManager sender, VerificacaoCompletedEventArgs e);
        public event VerificacaoCompletedDelegate VerificacaoCompleted;

        private System.Threading.Thread _currentThread;
        /// <summary>
        /// Milliseconds passed to WaitOne; left at 0, the wait only polls once and a reply almost
        /// always arrives too late, giving false.
        /// </summary>
        private int _connectionTimeout;
        private readonly object _lock = new object();

        public int ConnectionTimeout
        {
            get { return _connectionTimeout; }
            set { _connectionTimeout = value; }
        }

        public DisponibilidadeManager()
        {
           
        }

        /// <summary>
        /// Each call creates a new thread and overwrites the stored reference to any earlier one.
        /// </summary>
        public void Start()
        {
            System.Threading.ThreadStart worker_thread = new System.Threading.ThreadStart(StartThread);            
            _currentThread = new System.Threading.Thread(worker_thread);
            _currentThread.Name = "VerificacaoDisponibilidade";
            _currentThread.Start();           
        }

        protected void StartThread()
        {
            if (VerificacaoStarting != null)
            {
                VerificacaoStarting(this);
            }

            bool ativo = IsUrlAlive();

            if (VerificacaoCompleted != null)
            {
                VerificacaoCompleted(this, new VerificacaoCompletedEventArgs(ativo));
            }
        }

        private bool IsUrlAlive()
        {
            // Without a network deployment there is no update location, so the check reports
            // unavailable.
            if (!ApplicationDeployment.IsNetworkDeployed)
                return false;

              try
              {
                  HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApplicationDeployment.CurrentDeployment.UpdateLocation.AbsoluteUri);
                  request.Method = "HEAD";
                               
                  var o = new ManualResetEvent(false);

                  // The callback only signals the event; the response itself is collected below
                  // through EndGetResponse.
                  IAsyncResult result = request.BeginGetResponse(new AsyncCallback(RequestCallback), o);
                  bool success = o.WaitOne(_connectionTimeout);
                  if (!success)
                  {
                      // aborting the request, which will invoke the callback passing the 'o' event
                      request.Abort();
                      return false;
                  }
                   
                  // If we reached here, the event was set.
                  HttpWebResponse response;
                  // Throws WebException for error statuses such as 404; the catch turns that into
                  // false.
                  response = (HttpWebResponse)request.EndGetResponse(result);                
                  using (response)
                      return response.StatusCode == HttpStatusCode.OK;
              }
              catch { };
              return false;
        }

        /// <summary>
        /// Runs when the request completes or is aborted, releasing the wait in IsUrlAlive.
        /// </summary>
        private void RequestCallback(IAsyncResult ar)
        {
            var o = (ManualResetEvent)ar.AsyncState;
            o.Set();
        }
    }
}

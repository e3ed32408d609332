/*
 * Downloads one HTTP resource into memory on a background thread and reports start, progress and
 * outcome through events. StartDownload clears the cancel and progress state and launches
 * StartDownloadThread. That method builds the request with an optional proxy and the configured
 * timeout, then streams the body through ReadFully in 32 KB chunks. It checks the received length
 * against Content-Length, gunzips the bytes when Content-Disposition mentions .gz, and reads a
 * text/xml body as a Retorno reply. CancelDownload only sets a flag that ReadFully polls between
 * chunks. The bytes end up in Arquivo, and the verdict arrives as a DownloadStatus in
 * DownloadCompleted, raised on the worker thread.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using DatabaseDeploymentDataLibrary;
using Talberia.Utils;

namespace ClientDeployment.Library.Core
{
    public class FileDownloader
    {
        #region Attributes
        /// <summary>
        /// Worker thread created by each StartDownload call; StartDownloadThread sets it back to
        /// null when it runs to its end.
        /// </summary>
        private Thread _currentThread;
        /// <summary>
        /// Read buffer size for ReadFully: 2&lt;&lt;14 is 32768 bytes, so a 100,000-byte body takes
        /// at least four Read calls (three full chunks plus 1,696 bytes).
        /// </summary>
        private int _chunkSize = (2<<14); //32768

        /// <summary>
        /// Guards the protected setters of DoCancel, TotalBytes and BytesDownloaded; the getters
        /// and ReadFully read the fields without taking it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Milliseconds copied to HttpWebRequest.Timeout; 10000 allows ten seconds for obtaining
        /// the response.
        /// </summary>
        private int _timeout = 10000;

        /// <summary>
        /// Holds the received body. ReadFully fills it with the raw bytes, and it is replaced by
        /// the decompressed bytes when the response was gzipped. On cancel or a length mismatch it
        /// keeps whatever was read.
        /// </summary>
        private Byte[] _arquivo;
        /// <summary>
        /// Set from the response's Content-Disposition header; it is true when the header contains
        /// .gz, and Arquivo is then decompressed before completion.
        /// </summary>
        private bool _arquivoCompactado;

        /// <summary>
        /// keeps track of whether or not we have requested a cancel.
        /// </summary>
        private bool _doCancel = false;

        /// <summary>
        /// keeps track of whether or not a cancel was successfully processed.
        /// </summary>
        private bool _cancelled = false;

        /// <summary>
        /// used to do totals.
        /// </summary>
        private long _TotalBytes = 0;

        /// <summary>
        /// used to track how many bytes have been downloaded.
        /// </summary>
        private long _bytesDownloaded = 0;

        /// <summary>
        /// holds the url of the document to download.
        /// </summary>
        private string _documentUrl = string.Empty;

        /// <summary>
        /// used if the user desires to use a proxy instead of the basic request.
        /// </summary>
        private string _proxyUri = string.Empty;

        #endregion

        #region Events
        /// <summary>
        /// Shared signature of DownloadStarting and DownloadStarted; both are raised on the worker
        /// thread, not on the thread that called StartDownload.
        /// </summary>
        public delegate void DownloadStartDelegate(FileDownloader sender);
        /// <summary>
        /// fired just before the download is started.
        /// </summary>
        public event DownloadStartDelegate DownloadStarting;

        /// <summary>
        /// fired just after the download has started.
        /// </summary>
        public event DownloadStartDelegate DownloadStarted;

        /// <summary>
        /// DownloadCompleted handlers receive the outcome as a DownloadStatus plus a message. The
        /// message is empty on success and for a Retorno reply mapped to FileNotFound.
        /// </summary>
        public delegate void DownloadCompletedDelegate(FileDownloader sender, DownloadCompletedEventArgs e);
        /// <summary>
        /// fired just after the download has all been completed.
        /// This is also called if the user cancels the download.
        /// </summary>
        public event DownloadCompletedDelegate DownloadCompleted;

        /// <summary>
        /// Progress is raised once with zero bytes before reading, then after every chunk written.
        /// </summary>
        public delegate void DownloadProgressChangedDelegate(FileDownloader sender, DownloadProgressChangedEventArgs e);
        /// <summary>
        /// fired when a download statistic is refreshed.
        /// i.e., when our update has completed some bytes from the download.
        /// </summary>
        public event DownloadProgressChangedDelegate DownloadProgressChanged;

        /// <summary>
        /// Result passed to DownloadCompleted; both values are fixed by the constructor and exposed
        /// read-only.
        /// </summary>
        public class DownloadCompletedEventArgs : EventArgs
        {
            private DownloadStatus _downloadStatus;
            public DownloadStatus DownloadStatus
            {
                get { return _downloadStatus; }
            }

            private string _message;
            public string Message
            {
                get { return _message; }
            }

            public DownloadCompletedEventArgs(DownloadStatus downloadStatus, string message)
            {
                _downloadStatus = downloadStatus;
                _message = message;
            }
        }

        public class DownloadProgressChangedEventArgs : EventArgs
        {
            private long _bytesCompleted;
            public long BytesCompleted
            {
                get { return _bytesCompleted; }
            }

            private long _bytesTotal;
            public long BytesTotal
            {
                get { return _bytesTotal; }
            }

            private int _progressPercentage;
            public int ProgressPercentage
            {
                get { return _progressPercentage; }
            }

            public DownloadProgressChangedEventArgs(long bytesCompleted, long bytesTotal)
            {
                _bytesCompleted = bytesCompleted;
                _bytesTotal = bytesTotal;
                // When the total is unknown (ContentLength reports -1) or zero, ProgressPercentage
                // stays at its default of 0.
                if (bytesTotal > 0)
                {
                    // Decimal division avoids integer truncation before scaling: 16384 of 65536
                    // bytes gives 0.25 * 100 = 25. Convert.ToInt32 rounds fractional results to
                    // the nearest integer, with .5 going to the even neighbour.
                    _progressPercentage = Convert.ToInt32((((Convert.ToDecimal(bytesCompleted) / Convert.ToDecimal(bytesTotal)) * 100)));
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Downloaded content, read by callers once DownloadCompleted has fired; the setter lets
        /// callers replace it directly.
        /// </summary>
        public Byte[] Arquivo
        {
            get { return _arquivo; }
            set { _arquivo = value; }
        }

        public bool ArquivoCompactado
        {
            get { return _arquivoCompactado; }
            set { _arquivoCompactado = value; }
        }

        /// <summary>
        /// Read by the worker when it builds the request, so a change affects only downloads
        /// started afterwards.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// gets whether or not we're in the process of cancelling a request.
        /// </summary>
        public bool DoCancel
        {
            get { return _doCancel; }
            protected set
            {
                lock (_lock)
                {
                    _doCancel = value;
                }
            }
        }

        /// <summary>
        /// gets whether or not a successful cancel was performed.
        /// </summary>
        public bool Cancelled
        {
            get { return _cancelled; }
        }

        /// <summary>
        /// gets the total file size in bytes to be downloaded.
        /// </summary>
        public long TotalBytes
        {
            get { return _TotalBytes; }
            protected set
            {
                lock (_lock)
                {
                    _TotalBytes = value;
                }
            }
        }

        /// <summary>
        /// This is a string you can use to state how big the download is in KB or MB.
        /// </summary>
        public string TotalSizeString
        {
            // Formatted by UnitConversion, so the text reflects the response size only after the
            // worker has set TotalBytes.
            get { return UnitConversion(_TotalBytes); }
        }

        /// <summary>
        /// How many total bytes of the entire download have been downloaded.
        /// </summary>
        public long BytesDownloaded
        {
            get { return _bytesDownloaded; }
            protected set
            {
                lock (_lock)
                {
                    _bytesDownloaded = value;
                }
            }
        }

        /// <summary>
        /// This is the calculated string used to determine how many MB or KB have been downloaded.
        /// </summary>
        public string DownloadedSizeString
        {
            get { return UnitConversion(_bytesDownloaded); }
        }

        /// <summary>
        /// This is the document Url that you wish to download or monitor.
        /// </summary>
        public string DocumentUrl
        {
            get { return _documentUrl; }
            set { _documentUrl = value; }
        }

        /// <summary>
        /// Optionally you can use proxy for downloading
        /// </summary>
        public string ProxyUri
        {
            get { return _proxyUri; }
            set { _proxyUri = value; }
        }
        #endregion

        #region Constructor
        public FileDownloader()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resets the cancel flags and the byte counter, then runs StartDownloadThread on a new
        /// thread and returns at once. TotalBytes and Arquivo keep their previous values until the
        /// new response arrives.
        /// </summary>
        public void StartDownload()
        {
            DoCancel = false;
            _cancelled = false;
            BytesDownloaded = 0;
            ThreadStart downloadThreadRef = new ThreadStart(StartDownloadThread);
            _currentThread = new Thread(downloadThreadRef);
            _currentThread.Name = "FileDownloader";
            _currentThread.Start();
        }

        /// <summary>
        /// Only requests cancellation. The worker sees the flag after its next chunk is read, marks
        /// Cancelled, and reports DownloadStatus.Cancelled through DownloadCompleted.
        /// </summary>
        public void CancelDownload()
        {
            DoCancel = true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Body of the worker thread. Any exception raised inside the try, including a timeout,
        /// becomes a DownloadCompleted call instead of leaving the method.
        /// </summary>
        protected void StartDownloadThread()
        {
            // Runs before any event, so an empty DocumentUrl produces no DownloadStarting or
            // DownloadCompleted; the exception is thrown on the worker thread.
            if (_documentUrl.Equals(string.Empty))
            {
                throw new ArgumentException("Please supply a document url.");
            }

            if (DownloadStarting != null) { DownloadStarting(this); }

            Stream webResponseStream = null;
            DownloadStatus returnStatus = DownloadStatus.DownloadSuccesful;
            string returnMessage = string.Empty;
            try
            {
                // only create the proxy if it exists.
                IWebProxy proxy = null;
                if (ProxyUri != null && ProxyUri != string.Empty)
                {
                    // The true argument bypasses the proxy for local addresses, and the proxy
                    // authenticates with the current user's default credentials.
                    proxy = new WebProxy(ProxyUri, true);
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                /* Create the web request. */
                HttpWebRequest httpRequest;
                httpRequest = (HttpWebRequest)WebRequest.Create(_documentUrl);
                if (proxy != null)
                {
                    httpRequest.Proxy = proxy;
                }
                httpRequest.Timeout = _timeout;

                /* Retrieve the WebResponse and set the TotalBytes. */
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // A 204 reply is treated as a missing file and ends the run here, before
                    // DownloadStarted or any progress event.
                    if (httpResponse.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        if (this.DownloadCompleted != null)
                        {
                            DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.FileNotFound, "Arquivo não encontrado"));
                        }
                        return;
                    }

                    // Collects the body so its length can be compared with Content-Length before
                    // it becomes Arquivo.
                    MemoryStream temparquivo = new MemoryStream();

                    try
                    {
                        webResponseStream = httpResponse.GetResponseStream();
                        string contentDisposition = httpResponse.GetResponseHeader("Content-Disposition");
                        // A plain substring test: any Content-Disposition value containing .gz,
                        // such as a filename ending in .gz, marks the body as compressed.
                        _arquivoCompactado = contentDisposition.Contains(".gz");
                        // Kept as raw header text for the completeness check below, while
                        // TotalBytes takes the parsed ContentLength for progress reporting.
                        string contentLength = httpResponse.GetResponseHeader("Content-Length");
                        TotalBytes = httpResponse.ContentLength;

                        // Store the TotalBytes and fire the DownloadStarted event.

                        if (DownloadStarted != null) { DownloadStarted(this); }
                        // The zero-progress event lets listeners show the total before the first
                        // chunk arrives.
                        if (DownloadProgressChanged != null) { DownloadProgressChanged(this, new DownloadProgressChangedEventArgs(0, TotalBytes)); }

                        // Copy the read to a memory stream
                        ReadFully(webResponseStream, temparquivo);
                        // Copied out before the checks, so Arquivo holds the received bytes even
                        // when the run ends as incomplete or cancelled.
                        _arquivo = temparquivo.ToArray();

                        // The check is skipped when the server sent no Content-Length, or when the
                        // read was cancelled and is therefore short.
                        if (!string.IsNullOrEmpty(contentLength) && !_cancelled)
                        {
                            int totalBytesArquivo = 0;
                            // If the header cannot be parsed as an int, totalBytesArquivo stays 0,
                            // so any non-empty body is reported as incomplete.
                            int.TryParse(contentLength, out totalBytesArquivo);

                            // Compared before decompression because the header counts the bytes as
                            // sent. For example, 50,000 announced but 40,000 received ends the run
                            // with ErrorNotIdentified.
                            if (_arquivo.Length != totalBytesArquivo)
                            {
                                if (DownloadCompleted != null)
                                {
                                    DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.ErrorNotIdentified, "Ocorreu uma falha ao baixar o arquivo, o arquivo está incompleto."));
                                }
                                return;
                            }
                        }

                        // Descompacta o arquivo caso a extensão seja .gz
                        if (_arquivoCompactado && !_cancelled)
                        {
                            // Arquivo is replaced by the output of GZipUtil.Decompress, so after a
                            // completed run callers see the decompressed content.
                            _arquivo = GZipUtil.Decompress(_arquivo);
                        }

                        // Verifica se foi retornado arquivo
                        if (httpResponse.ContentType == "text/xml" && !_cancelled)
                        {
                            // A text/xml body is taken as a service reply rather than content: it
                            // is decoded as UTF-8 after any decompression and converted into a
                            // Retorno.
                            string retorno = string.Empty;
                            retorno = Encoding.UTF8.GetString(_arquivo);

                            Retorno retornoObj = XmlUtil.ConverterEmObjeto<Retorno>(retorno);

                            // Codigo 0 or 3003 maps to FileNotFound with an empty message. Any
                            // other code becomes ErrorNotIdentified with a message such as "12 -
                            // text" built from Codigo and Mensagem.
                            if (retornoObj.Codigo == 0 || retornoObj.Codigo == 3003)
                            {
                                returnStatus = DownloadStatus.FileNotFound;
                            }
                            else
                            {
                                returnStatus = DownloadStatus.ErrorNotIdentified;
                                returnMessage = string.Format("{0} - {1}", retornoObj.Codigo, retornoObj.Mensagem);
                            }
                        }
                    }
                    finally
                    {
                        /* Close the response and streams objects here. */
                        if (webResponseStream != null) { webResponseStream.Close(); }
                        if (temparquivo != null) { temparquivo.Close(); }
                        // Runs on every exit from the inner try, including the incomplete-file
                        // return, so the response and both streams are closed.
                        httpResponse.Close();
                    }

                    httpRequest = null;
                }

                /* Nothing went wrong, so fire the DownloadCompleted */
                if (DownloadCompleted != null)
                {
                    // Cancellation takes precedence over returnStatus, which stays
                    // DownloadSuccesful because the checks above were skipped.
                    if (_cancelled == true)
                    {
                        DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.Cancelled, "Cancelado pelo usuário"));
                    }
                    else
                    {
                        DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(returnStatus, returnMessage));
                    }
                }
            }
            catch (WebException webEx)
            {
                if (DownloadCompleted != null)
                {
                    // A missing response means the server never answered, for example after a
                    // timeout or a failed connection, so only the exception text is reported.
                    if (webEx.Response == null)//caso seja lançado uma WebException, mas sem resposta do serviço
                    {
                        DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.ErrorNotIdentified, webEx.Message));
                        return;
                    }

                    // HttpWebRequest throws WebException for error status codes, so HTTP failures
                    // arrive here with the server's response attached; that response is closed
                    // once its status is read.
                    HttpStatusCode exceptionStatusCode = (webEx.Response as HttpWebResponse).StatusCode;
                    webEx.Response.Close();
                    switch (exceptionStatusCode)
                    {
                        // 406 is the only status with its own DownloadStatus; every other code
                        // falls back to ErrorNotIdentified with the exception message.
                        case HttpStatusCode.NotAcceptable:
                            DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.RequestNotAcceptable, "Parâmetros incorretos"));
                            break;
                        default:
                            DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.ErrorNotIdentified, webEx.Message));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as an exception from decompression or XML conversion, is
                // reported as ErrorNotIdentified with the exception text.
                if (DownloadCompleted != null)
                {
                    DownloadCompleted.Invoke(this, new DownloadCompletedEventArgs(DownloadStatus.ErrorNotIdentified, ex.Message));
                }
            }

            // Clears the thread reference when the method reaches its end; the early return paths
            // above skip this line.
            _currentThread = null;
        }

        /// <summary>
        /// Copies from into to in _chunkSize pieces, updating BytesDownloaded and raising
        /// DownloadProgressChanged after each write. It returns when Read yields 0 or a cancel is
        /// seen.
        /// </summary>
        public void ReadFully(Stream from, Stream to)
        {
            byte[] buffer = new byte[_chunkSize];

            // Counts only this call's bytes and feeds the progress events, while BytesDownloaded
            // is the running total that StartDownload resets.
            int allBytesRead = 0;
            int bytesRead;
            while ((bytesRead = from.Read(buffer, 0, _chunkSize)) > 0)
            {
                // Checked after a successful Read, so the chunk just read is discarded and never
                // written to the target stream.
                if (_doCancel == true)
                {
                    _cancelled = true;
                    return;
                }

                allBytesRead += bytesRead;
                BytesDownloaded += bytesRead;

                to.Write(buffer, 0, bytesRead);
                to.Flush();

                // Uses TotalBytes from the response; when that is -1, the percentage in the event
                // stays 0.
                if (DownloadProgressChanged != null) { DownloadProgressChanged(this, new DownloadProgressChangedEventArgs(allBytesRead, TotalBytes)); }
            }
        }

        /// <summary>
        /// Converts long byte unit into appropriate KB or MB units.
        /// </summary>
        /// <param name="bytes">bytes to convert</param>
        /// <returns>converted string</returns>
        public static string UnitConversion(long bytes)
        {
            // Divides by 1024 for KB but by 1000 for MB. For example, 2,097,152 bytes is 2048 KB,
            // which exceeds 1000, so it becomes 2.048 and shows as 2.05 MB. 512,000 bytes is 500
            // KB and stays "500 KB". The decimal separator follows the current culture.
            decimal value = Convert.ToDecimal(bytes);
            value = value / 1024; // convert to KB
            string converted = value.ToString("0") + " KB";

            if (value > 1000)
            {
                value = value / 1000; // convert to MB
                converted = value.ToString("0.00") + " MB";
            }

            return converted;
        }
        #endregion

        /// <summary>
        /// Outcome carried by DownloadCompletedEventArgs; FileNotFound is 0, which is also the
        /// default value of the type.
        /// </summary>
        public enum DownloadStatus
        {
            FileNotFound = 0,
            RequestNotAcceptable = 1,
            ErrorNotIdentified = 2,
            Cancelled = 3,
            DownloadSuccesful = 4
        }
    }
}

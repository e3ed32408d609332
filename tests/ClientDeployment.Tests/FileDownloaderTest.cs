/*
 * Exercises FileDownloader against the publishing site's download.aspx and against raw TCP
 * listeners, checking the completion status, message, downloaded bytes and progress events. Each
 * test builds a new downloader, and its DownloadCompleted handler appends each result to
 * _concluidos under a lock, because the download runs on another thread. Baixar clears the list,
 * sets DocumentUrl, calls StartDownload and spins until a completion arrives, optionally one with
 * a given status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ClientDeployment.Library.Core;
using Xunit;

namespace ClientDeployment.Tests
{
    public class FileDownloaderTest
    {
        private readonly FileDownloader _downloader = new FileDownloader();
        private readonly List<FileDownloader.DownloadCompletedEventArgs> _concluidos = new List<FileDownloader.DownloadCompletedEventArgs>();

        public FileDownloaderTest()
        {
            _downloader.DownloadCompleted += delegate(FileDownloader sender, FileDownloader.DownloadCompletedEventArgs e) { lock (_concluidos) _concluidos.Add(e); };
        }

        /// <summary>
        /// Waits up to 15 seconds and returns the latest completion; when esperado is set,
        /// completions with another status are waited past.
        /// </summary>
        private FileDownloader.DownloadCompletedEventArgs Baixar(string url, FileDownloader.DownloadStatus? esperado = null)
        {
            _concluidos.Clear();
            _downloader.DocumentUrl = url;
            _downloader.StartDownload();
            // the download thread adds to the list: read it under the same lock
            Assert.True(SpinWait.SpinUntil(() => { lock (_concluidos) return _concluidos.Count > 0 && (esperado == null || _concluidos[_concluidos.Count - 1].DownloadStatus == esperado); }, 15000));
            return _concluidos[_concluidos.Count - 1];
        }

        [Fact]
        public void DownloadsGzipScriptWithProgress()
        {
            // Only 1.0.1 is newer than the versao=1.0.0 in the URL, so it alone should come back.
            Servidores.Script("Downloader", "fd_banco", "1.0.0", "CREATE TABLE a (id int)");
            Servidores.Script("Downloader", "fd_banco", "1.0.1", "INSERT INTO a VALUES ('ação')");
            List<FileDownloader.DownloadProgressChangedEventArgs> progresso = new List<FileDownloader.DownloadProgressChangedEventArgs>();
            _downloader.DownloadProgressChanged += delegate(FileDownloader sender, FileDownloader.DownloadProgressChangedEventArgs e) { progresso.Add(e); };

            FileDownloader.DownloadCompletedEventArgs concluido = Baixar(Servidores.UrlPublicacao + "/download.aspx?Modulo=Downloader&BancoLocal=fd_banco&versao=1.0.0");

            Assert.Equal(FileDownloader.DownloadStatus.DownloadSuccesful, Assert.Single(_concluidos).DownloadStatus);
            // The response arrives gzip-compressed, yet Arquivo holds the unpacked text compared
            // below.
            Assert.True(_downloader.ArquivoCompactado);
            // The script comes back with a "-- Script File" header naming it and a closing GO,
            // with CRLF line endings, and its non-ASCII text survives as UTF-8.
            Assert.Equal("-- Script File '1.0.1.sql'\r\nINSERT INTO a VALUES ('ação')\r\nGO\r\n", Encoding.UTF8.GetString(_downloader.Arquivo));
            // Progress starts at 0 bytes and ends at TotalBytes with 100 percent.
            Assert.Equal(0, progresso[0].BytesCompleted);
            Assert.Equal(_downloader.TotalBytes, progresso[progresso.Count - 1].BytesCompleted);
            Assert.Equal(100, progresso[progresso.Count - 1].ProgressPercentage);
        }

        [Fact]
        public void ServerAnswersAndFailuresGiveTheirStatus()
        {
            Servidores.Script("Downloader", "fd_atual", "1.0.0", "SELECT 1");
            string download = Servidores.UrlPublicacao + "/download.aspx?Modulo={0}&BancoLocal={1}&versao=1.0.0";

            // Only 1.0.0 is published and the client is already on it, so the server has nothing
            // to send.
            Assert.Equal(FileDownloader.DownloadStatus.FileNotFound, Baixar(string.Format(download, "Downloader", "fd_atual")).DownloadStatus);

            FileDownloader.DownloadCompletedEventArgs concluido = Baixar(string.Format(download, "Inexistente", "fd_atual"));
            Assert.Equal(FileDownloader.DownloadStatus.ErrorNotIdentified, concluido.DownloadStatus);
            // The server's own error text is passed through in Message.
            Assert.Equal("3001 - Módulo Inexistente ou banco fd_atual não encontrado", concluido.Message);

            // Leaving out BancoLocal makes the request itself unacceptable.
            concluido = Baixar(Servidores.UrlPublicacao + "/download.aspx?Modulo=Downloader&versao=1.0.0");
            Assert.Equal(FileDownloader.DownloadStatus.RequestNotAcceptable, concluido.DownloadStatus);
            Assert.Equal("Parâmetros incorretos", concluido.Message);

            // Port 1 refuses the connection, and that also ends as ErrorNotIdentified with a
            // message.
            concluido = Baixar("http://127.0.0.1:1/download.aspx?Modulo=Downloader&BancoLocal=fd_atual&versao=1.0.0");
            Assert.Equal(FileDownloader.DownloadStatus.ErrorNotIdentified, concluido.DownloadStatus);
            Assert.NotEmpty(concluido.Message);

            // a connection that drops before Content-Length is reached: the incomplete file is not handed on
            TcpListener servidor = new TcpListener(IPAddress.Loopback, 0);
            servidor.Start();
            new Thread(delegate()
            {
                using (TcpClient cliente = servidor.AcceptTcpClient())
                {
                    // Reads the request once, then promises 100 bytes of content but sends only
                    // six and closes the connection.
                    cliente.GetStream().Read(new byte[4096], 0, 4096);
                    byte[] resposta = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\nContent-Disposition: attachment; filename=1.0.1.sql\r\n\r\nSELECT");
                    cliente.GetStream().Write(resposta, 0, resposta.Length);
                }
                servidor.Stop();
            }).Start();
            concluido = Baixar("http://127.0.0.1:" + ((IPEndPoint)servidor.LocalEndpoint).Port + "/download.aspx");
            Assert.Equal(FileDownloader.DownloadStatus.ErrorNotIdentified, concluido.DownloadStatus);
            Assert.Equal("Ocorreu uma falha ao baixar o arquivo, o arquivo está incompleto.", concluido.Message);
            // The short read must give just one completion, never a second one after the failure.
            Assert.False(SpinWait.SpinUntil(() => _concluidos.Count > 1, 1000));
        }

        [Fact]
        public void CancelledDownloadEndsCancelled()
        {
            Servidores.Script("Downloader", "fd_cancelado", "1.0.0", "SELECT 1");
            string url = Servidores.UrlPublicacao + "/download.aspx?Modulo=Downloader&BancoLocal=fd_cancelado&versao=";
            // Cancels as soon as the download reports that it has started.
            _downloader.DownloadStarted += delegate { _downloader.CancelDownload(); };

            // The wait targets Cancelled, so the test does not depend on how soon the cancel takes
            // hold.
            Baixar(url, FileDownloader.DownloadStatus.Cancelled);

            Assert.Single(_concluidos);
            Assert.True(_downloader.Cancelled);
            // A cancelled download leaves no bytes in Arquivo.
            Assert.Empty(_downloader.Arquivo);
        }

        [Fact]
        public void UnitConversionTurnsToMegabytesPastOneThousandKilobytes()
        {
            // 2048 bytes shows as 2 KB, 1000 × 1024 is still shown in KB, and one more kilobyte
            // switches the unit to MB.
            Assert.Equal("2 KB", FileDownloader.UnitConversion(2048));
            Assert.Equal("1000 KB", FileDownloader.UnitConversion(1000 * 1024));
            Assert.EndsWith(" MB", FileDownloader.UnitConversion(1001 * 1024));
        }
    }
}

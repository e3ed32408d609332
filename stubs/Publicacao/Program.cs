// Stand-in for the publication server, on 127.0.0.1. download.aspx?Modulo=..&BancoLocal=..&versao=..
// joins the .sql scripts of <folder>/<Modulo>/<BancoLocal>/ whose name as a version is newer than
// versao, each after a "-- Script File" line and ending in GO, gzip-compressed; it answers a Retorno
// XML when there is none, and 406 when a parameter is missing. Any other path serves that file from
// the folder (the ClickOnce deployment manifest).
// Use: Publicacao <folder> <port>
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace Publicacao
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string pasta = Path.GetFullPath(args[0]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[1]));
            listener.Start();
            Console.WriteLine("Servidor de publicação de {0} em 127.0.0.1:{1}", pasta, args[1]);
            while (true)
            {
                HttpListenerContext contexto = listener.GetContext();
                try
                {
                    Responder(pasta, contexto.Request, contexto.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    contexto.Response.StatusCode = 500;
                }
                contexto.Response.Close();
            }
        }

        private static void Responder(string pasta, HttpListenerRequest pedido, HttpListenerResponse resposta)
        {
            byte[] corpo;
            if (pedido.Url.AbsolutePath.Equals("/download.aspx", StringComparison.OrdinalIgnoreCase))
            {
                string modulo = pedido.QueryString["Modulo"];
                string banco = pedido.QueryString["BancoLocal"];
                string versao = pedido.QueryString["versao"];
                if (string.IsNullOrEmpty(modulo) || string.IsNullOrEmpty(banco))
                {
                    resposta.StatusCode = 406;
                    return;
                }

                string pastaBanco = Path.Combine(pasta, modulo, banco);
                if (!Directory.Exists(pastaBanco))
                    corpo = Retorno(resposta, 3001, string.Format("Módulo {0} ou banco {1} não encontrado", modulo, banco));
                else
                {
                    string[] scripts = Directory.GetFiles(pastaBanco, "*.sql")
                        .Where(s => string.IsNullOrEmpty(versao) || Versao(s) > new Version(versao))
                        .OrderBy(Versao).ToArray();
                    if (scripts.Length == 0)
                        corpo = Retorno(resposta, 3003, "Não existe atualização disponível");
                    else
                    {
                        StringBuilder texto = new StringBuilder();
                        foreach (string script in scripts)
                            texto.AppendFormat("-- Script File '{0}'\r\n{1}\r\nGO\r\n", Path.GetFileName(script), File.ReadAllText(script));
                        MemoryStream compactado = new MemoryStream();
                        using (GZipStream gZip = new GZipStream(compactado, CompressionMode.Compress))
                        {
                            byte[] bytes = new UTF8Encoding(false).GetBytes(texto.ToString());
                            gZip.Write(bytes, 0, bytes.Length);
                        }
                        corpo = compactado.ToArray();
                        resposta.ContentType = "application/octet-stream";
                        resposta.AddHeader("Content-Disposition", string.Format("attachment; filename={0}.sql.gz", banco));
                    }
                }
            }
            else
            {
                string arquivo = Path.Combine(pasta, Uri.UnescapeDataString(pedido.Url.AbsolutePath.TrimStart('/')));
                if (!File.Exists(arquivo))
                {
                    resposta.StatusCode = 404;
                    return;
                }
                corpo = File.ReadAllBytes(arquivo);
            }

            resposta.ContentLength64 = corpo.Length;
            if (pedido.HttpMethod != "HEAD")
                resposta.OutputStream.Write(corpo, 0, corpo.Length);
        }

        private static Version Versao(string script)
        {
            return new Version(Path.GetFileNameWithoutExtension(script));
        }

        private static byte[] Retorno(HttpListenerResponse resposta, int codigo, string mensagem)
        {
            resposta.ContentType = "text/xml";
            return new UTF8Encoding(false).GetBytes(string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Retorno><Codigo>{0}</Codigo><Mensagem>{1}</Mensagem></Retorno>",
                codigo, SecurityElement.Escape(mensagem)));
        }
    }
}

/*
 * Shared helpers that every test uses to set up and inspect the local database server, the
 * publishing folder served over HTTP, and the mailbox. Script and Manifesto write files that the
 * publishing site serves, Executar runs a scalar query on a named database, and RecriarBanco
 * resets a database before a test.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientDeployment.Tests
{
    /// <summary>
    /// The stand-ins that stubs/start runs on this machine.
    /// </summary>
    public static class Servidores
    {
        public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=master;User ID=sa;Password=sa";
        public const string UrlPublicacao = "http://127.0.0.1:8085";
        /// <summary>
        /// Read once from the environment; Script and Manifesto write under this folder, so the
        /// variable must be set before any test runs.
        /// </summary>
        public static readonly string Publicacao = Environment.GetEnvironmentVariable("PUBLICACAO");
        public static readonly string Mailbox = Path.Combine(Environment.GetEnvironmentVariable("EXECUCAO") ?? "/tmp/clientdeployment", "mailbox", "new");

        public static void Script(string modulo, string banco, string versao, string conteudo)
        {
            // Scripts are laid out as module/database/version.sql, the shape the download tests
            // request through Modulo and BancoLocal.
            string pasta = Path.Combine(Publicacao, modulo, banco);
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, versao + ".sql"), conteudo);
        }

        public static string Manifesto(string nome, Version versao)
        {
            File.WriteAllText(Path.Combine(Publicacao, nome), string.Format(
                "<asmv1:assembly manifestVersion=\"1.0\" xmlns:asmv1=\"urn:schemas-microsoft-com:asm.v1\"><asmv1:assemblyIdentity name=\"{0}\" version=\"{1}\" /></asmv1:assembly>",
                nome, versao));
            return UrlPublicacao + "/" + nome;
        }

        public static object Executar(string banco, string sql)
        {
            // Replaces master in the connection string with the target database name.
            using (SqlConnection conexao = new SqlConnection(ConnectionString.Replace("master", banco)))
            {
                conexao.Open();
                using (SqlCommand comando = new SqlCommand(sql, conexao))
                {
                    // Returns the first column of the first row, or null when the query returns no
                    // rows.
                    return comando.ExecuteScalar();
                }
            }
        }

        public static void RecriarBanco(string banco, bool criar)
        {
            // FORCE drops the database even while connections to it are still open.
            Executar("master", "DROP DATABASE IF EXISTS " + banco + " WITH (FORCE)");
            if (criar)
                Executar("master", "CREATE DATABASE " + banco);
        }
    }
}

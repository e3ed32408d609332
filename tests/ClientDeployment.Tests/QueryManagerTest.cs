/*
 * Feeds raw script text to QueryManager and checks the two stages it runs in order: StartGetList
 * splits the bytes into batches at GO lines, and execution, started from GetListCompleted, runs
 * those batches on the server and reports progress and errors through events. Executar wires that
 * chain, collects ScriptError and progress events into the shared lists, and waits up to 30
 * seconds for ExecuteScriptsCompleted. The split test stops after the first stage and inspects
 * Queries directly.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ClientDeployment.Library.Core;
using Xunit;

namespace ClientDeployment.Tests
{
    public class QueryManagerTest
    {
        /// <summary>
        /// Filled from event handlers; xUnit builds a new class instance for each test, so results
        /// from different tests never mix.
        /// </summary>
        private readonly List<QueryManager.ScriptErrorEventArgs> _erros = new List<QueryManager.ScriptErrorEventArgs>();
        private readonly List<QueryManager.ExecuteScriptsProgressChangedEventArgs> _progresso = new List<QueryManager.ExecuteScriptsProgressChangedEventArgs>();

        private QueryManager Executar(string script, bool transaction, string connectionString)
        {
            QueryManager queryManager = new QueryManager();
            ManualResetEvent concluido = new ManualResetEvent(false);
            // Execution can only start once the list is built, so it is started from the list's
            // completion event.
            queryManager.GetListCompleted += delegate { queryManager.StartExecuteStripts(0, 0); };
            queryManager.ScriptError += delegate(QueryManager sender, QueryManager.ScriptErrorEventArgs e) { _erros.Add(e); };
            queryManager.ExecuteScriptsProgressChanged += delegate(QueryManager sender, QueryManager.ExecuteScriptsProgressChangedEventArgs e) { _progresso.Add(e); };
            queryManager.ExecuteScriptsCompleted += delegate { concluido.Set(); };
            queryManager.File = Encoding.UTF8.GetBytes(script);
            queryManager.ConnectionString = connectionString;
            queryManager.TransactionEnabled = transaction;

            queryManager.StartGetList();

            Assert.True(concluido.WaitOne(30000));
            return queryManager;
        }

        [Fact]
        public void GetListSplitsScriptIntoGoBatches()
        {
            QueryManager queryManager = new QueryManager();
            ManualResetEvent concluido = new ManualResetEvent(false);
            queryManager.GetListCompleted += delegate { concluido.Set(); };
            // Mixes CRLF and LF line endings, a blank line, a lowercase padded " go ", a "GO 5"
            // line, and a trailing statement after the last go.
            queryManager.File = Encoding.UTF8.GetBytes(
                "-- Script File '1.0.0.sql'\r\nCREATE TABLE a (id int)\r\nGO\r\n\r\n go \r\nGO 5\r\n" +
                "-- Script File '1.0.1.sql'\nINSERT INTO a VALUES (1)\n-- Script File sem aspas\ngo\nSELECT 1");

            queryManager.StartGetList();

            Assert.True(concluido.WaitOne(5000));
            Assert.True(queryManager.IsGetListConcluded);
            // Two batches are expected: a lone GO or go line ends a batch, the empty batch between
            // two such lines is dropped, "GO 5" stays as text, and the final SELECT 1 with no GO
            // after it is not counted.
            Assert.Equal(2, queryManager.TotalQueries);
            Assert.Equal("-- Script File '1.0.0.sql'\r\nCREATE TABLE a (id int)", queryManager.Queries[0]);
            // The batch comes back with CRLF endings even where the input used LF.
            Assert.Equal("GO 5\r\n-- Script File '1.0.1.sql'\r\nINSERT INTO a VALUES (1)\r\n-- Script File sem aspas", queryManager.Queries[1]);
        }

        [Fact]
        public void WithoutTransactionCreatesDatabaseAndTable()
        {
            Servidores.RecriarBanco("qm_novo", false);

            // Four GO-ended batches run one by one with no transaction, so CREATE DATABASE and the
            // USE after it both succeed.
            QueryManager queryManager = Executar(
                "CREATE DATABASE qm_novo\nGO\nUSE qm_novo\nGO\nCREATE TABLE clientes (id int)\nGO\nINSERT INTO clientes VALUES (1)\nGO\n",
                false, Servidores.ConnectionString);

            Assert.Empty(queryManager.ErrorList);
            Assert.Equal("1", Servidores.Executar("qm_novo", "SELECT count(*) FROM clientes"));
            // One event comes before the first batch and one after each of the four, so the
            // percentage steps by 100 / 4 = 25.
            Assert.Equal(new[] { 0, 25, 50, 75, 100 }, _progresso.ConvertAll(p => p.ProgressPercentage));
            // The fifth event reports all four batches done.
            Assert.Equal(4, _progresso[4].ScriptsCompleted);
        }

        [Fact]
        public void WithTransactionCommitsAndRunsDatabaseBatchOnItsOwnConnection()
        {
            Servidores.RecriarBanco("qm_existente", true);
            Servidores.RecriarBanco("qm_arquivo", false);

            // PostgreSQL refuses CREATE DATABASE inside a transaction
            QueryManager queryManager = Executar(
                "USE qm_existente\nGO\nCREATE TABLE pedidos (id int)\nGO\nINSERT INTO pedidos VALUES (1), (2)\nGO\nCREATE DATABASE qm_arquivo\nGO\n",
                true, Servidores.ConnectionString);

            Assert.Empty(queryManager.ErrorList);
            // Two rows show that the transaction committed the batches after USE.
            Assert.Equal("2", Servidores.Executar("qm_existente", "SELECT count(*) FROM pedidos"));
            // The CREATE DATABASE batch in the transactional run still creates qm_arquivo, which
            // is checked from master.
            Assert.Equal("1", Servidores.Executar("master", "SELECT count(*) FROM dbo.sysdatabases WHERE name = 'qm_arquivo'"));
        }

        [Fact]
        public void FailingBatchWithTransactionRollsBackAndNamesItsScriptFile()
        {
            Servidores.RecriarBanco("qm_falha", true);

            QueryManager queryManager = Executar(
                "-- Script File '1.0.1.sql'\nUSE qm_falha\nGO\nCREATE TABLE itens (id int)\nGO\n" +
                "-- Script File '1.0.2.sql'\nINSERT INTO inexistente VALUES (1)\nGO\n",
                true, Servidores.ConnectionString);

            // Exactly one ScriptError is expected; it gives the batch number and the file named by
            // the nearest "-- Script File" header above the failing batch.
            QueryManager.ScriptErrorEventArgs erro = Assert.Single(_erros);
            Assert.Equal(2, erro.ScriptNumber);
            Assert.Equal("1.0.2.sql", erro.ErrorFile);
            Assert.Contains("inexistente", erro.ErrorMessage);
            // With a transaction, the error list entry is labelled as a commit exception and
            // carries the file name.
            Assert.StartsWith("Commit Exception. Script número: 2", Assert.Single(queryManager.ErrorList));
            Assert.Contains("Arquivo: 1.0.2.sql", queryManager.ErrorList[0]);
            // itens is gone, so the CREATE TABLE from 1.0.1.sql was rolled back together with the
            // failing 1.0.2.sql batch.
            Assert.Equal("0", Servidores.Executar("qm_falha", "SELECT count(*) FROM pg_tables WHERE tablename = 'itens'"));
        }

        [Fact]
        public void UnreachableServerReportsScriptZeroWithConnectionString()
        {
            // No server listens on port 1, and the short Connect Timeout keeps the failure quick.
            string connectionString = "Data Source=127.0.0.1,1;Initial Catalog=master;User ID=sa;Password=sa;Connect Timeout=2";

            QueryManager queryManager = Executar("SELECT 1\nGO\n", false, connectionString);

            QueryManager.ScriptErrorEventArgs erro = Assert.Single(_erros);
            // Number 0 marks a failure before any batch ran; the query reported is the connection
            // string itself, and no file is named.
            Assert.Equal(0, erro.ScriptNumber);
            Assert.Equal(connectionString, erro.Query);
            Assert.Equal(string.Empty, erro.ErrorFile);
            Assert.StartsWith("Script número: 0\r\nQuery: " + connectionString, Assert.Single(queryManager.ErrorList));
        }
    }
}

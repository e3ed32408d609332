/*
 * Drives DeploymentForm end to end as a modal dialog against a local database server and a
 * publishing site, then checks the dialog result, the order of status texts, the rows left in the
 * databases, the log file and the mail sent on failure. Mostrar is the single entry point: it
 * builds the form, records every StatusLabel text into _status, and runs a timer that captures and
 * closes any MessageScriptErrorForm so that ShowDialog can return without a user. Each test first
 * lays out databases and published scripts through Servidores. Tests that set
 * CLICKONCE_UPDATE_LOCATION clear it again in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClientDeployment.Library;
using Xunit;

namespace ClientDeployment.Tests
{
    public class DeploymentFormTest
    {
        /// <summary>
        /// Every text StatusLabel takes, in order; tests mostly assert on the last one, which is
        /// the form's final state.
        /// </summary>
        private readonly List<string> _status = new List<string>();
        /// <summary>
        /// A fresh, unique folder per test instance, so the DatabaseDeployment.log read in the
        /// failure test can only come from that run.
        /// </summary>
        private readonly string _pastaLog = Path.Combine(Path.GetTempPath(), "deploymentform_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Log text read from the error form before the timer closes it; stays null when no error
        /// form ever appears.
        /// </summary>
        private string _textoErro;

        private DialogResult Mostrar(bool verificarAplicacao, bool verificarUrlDisponivel, params DatabaseInfo[] bancos)
        {
            DeploymentForm form = new DeploymentForm("Testes", "Cliente Teste", "11.222.333/0001-44", _pastaLog, bancos, verificarAplicacao, verificarUrlDisponivel, 5000);
            // The handler sees each change as it happens, so an intermediate text such as
            // "Atualização não disponível" is kept even after later texts replace it.
            form.Controls["StatusLabel"].TextChanged += delegate(object sender, EventArgs e) { _status.Add(((Control)sender).Text); };

            // closes MessageScriptErrorForm once it shows, keeping the log it shows
            Timer timer = new Timer();
            // A Windows Forms timer ticks on the UI thread inside the modal message loop that
            // ShowDialog runs, which is what lets it find and close another form while ShowDialog
            // blocks.
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // Application.OpenForms also lists forms opened by the deployment form, so the
                // error form is found without any reference to it.
                Form erro = Application.OpenForms.OfType<MessageScriptErrorForm>().FirstOrDefault();
                if (erro != null)
                {
                    // The text is taken before Close so the failure test can later compare it with
                    // the log file.
                    _textoErro = erro.Controls["LogTextBox"].Text;
                    erro.Close();
                }
            };
            timer.Start();
            try
            {
                // Returns only when the form closes; every test here expects it to close on its
                // own with OK or Cancel.
                return form.ShowDialog();
            }
            finally
            {
                // Disposing stops the timer so it does not keep ticking into the next test's
                // dialog.
                timer.Dispose();
            }
        }

        private static DatabaseInfo Banco(string nome, string versao, string modulo)
        {
            // Every database uses the same server and publishing URL; only the name, installed
            // version and module differ.
            return new DatabaseInfo(Servidores.ConnectionString, nome, versao, Servidores.UrlPublicacao, modulo);
        }

        [Fact]
        public void CreatesAbsentDatabaseAndUpdatesExistingOne()
        {
            // df_novo is dropped and left absent while df_existente is recreated empty, so one run
            // covers both the create path and the update path.
            Servidores.RecriarBanco("df_novo", false);
            Servidores.RecriarBanco("df_existente", true);
            // PostgreSQL runs VACUUM only outside a transaction
            Servidores.Script("Formulario", "df_novo", "1.0.0", "CREATE DATABASE df_novo\nGO\nUSE df_novo\nGO\nCREATE TABLE clientes (id int)\nGO\nINSERT INTO clientes VALUES (1)\nGO\nVACUUM clientes");
            // df_existente is registered at 1.0.0, so this CREATE DATABASE script would fail on
            // the existing database; a successful run shows only 1.0.1 was applied to it.
            Servidores.Script("Formulario", "df_existente", "1.0.0", "CREATE DATABASE df_existente");
            Servidores.Script("Formulario", "df_existente", "1.0.1", "USE df_existente\nGO\nCREATE TABLE pedidos (id int)\nGO\nINSERT INTO pedidos VALUES (1), (2)");

            // The absent database is listed first, then the existing one, both in module
            // Formulario.
            Assert.Equal(DialogResult.OK, Mostrar(false, false, Banco("df_novo", "", "Formulario"), Banco("df_existente", "1.0.0", "Formulario")));

            Assert.Equal("Atualização concluída", _status.Last());
            // The row counts show the batches after each CREATE TABLE ran against the right
            // database.
            Assert.Equal("1", Servidores.Executar("df_novo", "SELECT count(*) FROM clientes"));
            Assert.Equal("2", Servidores.Executar("df_existente", "SELECT count(*) FROM pedidos"));
        }

        [Fact]
        public void NoUpdateAvailableMovesOnToNextDatabase()
        {
            Servidores.RecriarBanco("df_atual", true);
            Servidores.RecriarBanco("df_seguinte", true);
            // df_atual already has its only published version, 1.0.0, so the form reports no
            // update for it and carries on to df_seguinte, which gets 1.0.1.
            Servidores.Script("Formulario", "df_atual", "1.0.0", "CREATE DATABASE df_atual");
            Servidores.Script("Formulario", "df_seguinte", "1.0.1", "USE df_seguinte\nGO\nCREATE TABLE itens (id int)");

            Assert.Equal(DialogResult.OK, Mostrar(false, false, Banco("df_atual", "1.0.0", "Formulario"), Banco("df_seguinte", "1.0.0", "Formulario")));

            Assert.Contains("Atualização não disponível", _status);
            Assert.Equal("Atualização concluída", _status.Last());
            // A count of "0" rather than an error means itens was created by 1.0.1 on df_seguinte,
            // whose script inserts nothing.
            Assert.Equal("0", Servidores.Executar("df_seguinte", "SELECT count(*) FROM itens"));
        }

        [Fact]
        public void FailingScriptRollsBackLogsMailsAndCancels()
        {
            Servidores.RecriarBanco("df_falha", true);
            // The last batch inserts into a table that does not exist, so the run fails after
            // itens was already created.
            Servidores.Script("Formulario", "df_falha", "1.0.1", "USE df_falha\nGO\nCREATE TABLE itens (id int)\nGO\nINSERT INTO inexistente VALUES (1)");
            // Taken a second early so a mail written in the same second as the start still passes
            // the >= filter below.
            DateTime inicio = DateTime.Now.AddSeconds(-1);

            Assert.Equal(DialogResult.Cancel, Mostrar(false, false, Banco("df_falha", "1.0.0", "Formulario")));

            Assert.Equal("Operação cancelada.", _status.Last());
            // No itens table is left, so the CREATE TABLE from the same file was rolled back
            // together with the failing insert.
            Assert.Equal("0", Servidores.Executar("df_falha", "SELECT count(*) FROM pg_tables WHERE tablename = 'itens'"));
            string log = File.ReadAllText(Path.Combine(_pastaLog, "DatabaseDeployment.log"));
            Assert.Contains("Script número: 2", log);
            Assert.Contains("Arquivo: 1.0.1.sql", log);
            Assert.Contains("inexistente", log);
            // The error form must show exactly the text of the log file.
            Assert.Equal(log, _textoErro);

            // The mailbox holds one file per message; the write-time filter skips mails from
            // earlier runs, and Single fails if this run sent none or more than one.
            string email = Directory.GetFiles(Servidores.Mailbox).Where(f => File.GetLastWriteTime(f) >= inicio).Select(File.ReadAllText).Single();
            // The headers end at the first blank line; everything after it is the body, encoded as
            // Base64 UTF-8 text.
            string corpo = email.Substring(email.IndexOf("\n\n") + 2);
            corpo = Encoding.UTF8.GetString(Convert.FromBase64String(corpo));
            Assert.Contains("To: suporte@testes.example", email);
            Assert.Contains("Cliente: Cliente Teste", corpo);
            Assert.Contains("CNPJ: 11.222.333/0001-44", corpo);
            Assert.Contains("Arquivo: 1.0.1.sql", corpo);
        }

        [Fact]
        public void UrlCheckLetsRunProceedOnlyWhenServerAnswers()
        {
            try
            {
                // Points the availability check at a manifest that exists, so the server answers
                // and a run with no databases ends as concluded.
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", Servidores.Manifesto("formulario.application", new Version(1, 0)));
                Assert.Equal(DialogResult.OK, Mostrar(false, true));
                Assert.Equal("Atualização concluída", _status.Last());

                _status.Clear();
                // A missing manifest makes the check fail: the form reports the server as
                // unavailable and still closes with OK.
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", Servidores.UrlPublicacao + "/inexistente.application");
                Assert.Equal(DialogResult.OK, Mostrar(false, true, Banco("df_atual", "1.0.0", "Formulario")));
                Assert.Equal("O servidor não está disponivel!", _status.Last());
            }
            finally
            {
                // Cleared in finally so that a failed assert cannot leave the variable set for
                // later tests in the same process.
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", null);
            }
        }

        [Fact]
        public void ApplicationCheckWithSameVersionGoesOn()
        {
            // the test host has no entry assembly: its installed version is a manifest beside it
            string instalado = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instalado.application");
            string url = Servidores.Manifesto("instalado.application", new Version(1, 2, 3, 4));
            // Manifesto writes into the publishing folder; copying that file puts an identical
            // manifest in place as the installed one.
            File.Copy(Path.Combine(Servidores.Publicacao, "instalado.application"), instalado, true);
            try
            {
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", url);
                Assert.Equal(DialogResult.OK, Mostrar(true, false));
                // Only the last two statuses are compared: the no-update message must come right
                // before the final one.
                Assert.Equal(new[] { "Não existe atualização disponível", "Atualização concluída" }, _status.Skip(_status.Count - 2));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", null);
                File.Delete(instalado);
            }
        }

        [Fact]
        public void MissingModuleShowsServerMessageAndCloses()
        {
            // No scripts are published for module Inexistente; the form shows the server's message
            // as it is and still closes with OK.
            Assert.Equal(DialogResult.OK, Mostrar(false, false, Banco("df_modulo", "", "Inexistente")));

            Assert.Equal("3001 - Módulo Inexistente ou banco df_modulo não encontrado", _status.Last());
        }
    }
}

/*
 * Runs a modal dialog that brings each configured local SQL Server database up to date and can
 * then update the deployed application itself. Stages run one after another. There is an optional
 * URL availability check, then one stage per DatabaseInfo entry, then an optional application
 * update check. For each database, FileDownloader fetches a script package and QueryManager lists
 * and runs its queries. Every component reports back through events that may fire off the UI
 * thread, so each handler marshals itself onto the form's thread and ends by calling
 * ProcessarProximaEtapa, FecharJanela or Cancelar. Closing is always deferred through
 * FecharJanelaTimer, whose Tick handler sets the DialogResult and may restart the application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.Security.Permissions;
using Talberia.Utils;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Mail;
using ClientDeployment.Library.Properties;
using ClientDeployment.Library.Core;
using System.Deployment.Application;

namespace ClientDeployment.Library
{
    /// <summary>
    /// Inicializa aplicação para baixar e instalar o banco de dados
    /// </summary>
    public class DeploymentForm : Form
    {
        /// <summary>
        /// Guards every UI and log write made by the Set* helpers; those writes always run on the
        /// UI thread after marshalling.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// Form used as the marshalling target in the event handlers; Inicializar sets it to this
        /// form.
        /// </summary>
        private Form _currentForm;
        private FileDownloader _download = new FileDownloader();
        private QueryManager _queryManager = new QueryManager();
        private DisponibilidadeManager _disponibilidadeManager = new DisponibilidadeManager();
        /// <summary>
        /// Created in Inicializar from the log folder argument, so it is null until a constructor
        /// has run.
        /// </summary>
        private DeploymentLog _log;

        private string _connectionString;
        private string _bancoNome;
        private string _versaoExistente;
        private string _urlPublicacao;
        private string _aplicacaoNome = string.Empty;
        private string _nomeModulo;
        private string _clienteNome = string.Empty;
        private string _clienteCnpj = string.Empty;
        private int _backupTimeoutSeconds;
        private int _commandTimeoutSeconds;
        private bool _verificarAplicacao;
        private bool _verificarUrlDisponivel;
        private int _urlConnectionTimeout;

        /// <summary>
        /// Databases processed in array order; stage n works on element n - 1.
        /// </summary>
        private DatabaseInfo[] _bancos;

        /// <summary>
        /// Total stages: the number of databases, plus one when the application update check is
        /// enabled. The URL availability check is not counted.
        /// </summary>
        private int _numeroEtapas;
        /// <summary>
        /// One-based index of the stage in progress; zero means no stage has started yet.
        /// </summary>
        private int _etapaAtual;
        /// <summary>
        /// Set only after a successful application update; FecharJanelaTimer_Tick then shows a
        /// message and restarts the application.
        /// </summary>
        private bool _aplicacaoAtualizada;
        /// <summary>
        /// Set by Cancelar; it makes the dialog close with DialogResult.Cancel instead of OK.
        /// </summary>
        private bool _atualizacaoCancelada;
        private delegate void ProgressBarDelegate(int maximum, int value);
        private delegate void StringDelegate(string text);
        private delegate void VoidDelegate();

        /// <summary>
        /// Shows a status line. A call from a worker thread is re-sent synchronously through
        /// Invoke, so the caller waits until the label has changed.
        /// </summary>
        private void SetStatus(string status)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetStatus;
                this.Invoke(d, new object[] { status });
            }
            else
            {
                lock (_lockObject)
                {
                    StatusLabel.Text = status;
                }
            }
        }

        /// <summary>
        /// Switches the bar to continuous mode and sets its range. Maximum is assigned before Value
        /// so that Value stays within the new range.
        /// </summary>
        private void SetProgressBar(int maximum, int value)
        {
            if (progressBar1.InvokeRequired)
            {
                ProgressBarDelegate d = SetProgressBar;
                progressBar1.Invoke(d, new object[] { maximum, value });
            }
            else
            {
                lock (_lockObject)
                {
                    // Resets any marquee style left by SetProgressBarMarquee, so the bar shows
                    // real proportions again.
                    progressBar1.Style = ProgressBarStyle.Continuous;
                    progressBar1.Maximum = maximum;
                    progressBar1.Value = value;
                }
            }
        }

        /// <summary>
        /// Puts the bar in marquee mode for steps whose length is unknown; Maximum and Value are
        /// left as they are.
        /// </summary>
        private void SetProgressBarMarquee()
        {
            if (progressBar1.InvokeRequired)
            {
                progressBar1.Invoke(new VoidDelegate(SetProgressBarMarquee));
            }
            else
            {
                lock (_lockObject)
                {
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }
            }
        }

        /// <summary>
        /// Sets the window caption, used as a short progress summary such as a percentage.
        /// </summary>
        private void SetFormText(string text)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetFormText;
                this.Invoke(d, new object[] { text });
            }
            else
            {
                lock (_lockObject)
                {
                    this.Text = text;
                }
            }
        }

        /// <summary>
        /// Shows the name of the database being processed in the "Banco:" row.
        /// </summary>
        private void SetBancoNome(string text)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetBancoNome;
                this.Invoke(d, new object[] { text });
            }
            else
            {
                lock (_lockObject)
                {
                    BancoNomeLabel.Text = text;
                }
            }
        }

        /// <summary>
        /// Shows the module name of the current database in the "Modulo:" row.
        /// </summary>
        private void SetModuloNome(string text)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetModuloNome;
                this.Invoke(d, new object[] { text });
            }
            else
            {
                lock (_lockObject)
                {
                    moduloLabel.Text = text;
                }
            }
        }

        /// <summary>
        /// Shows the publication URL of the current database in the "De:" row. The tooltip set in
        /// DeploymentForm_Load is not changed here.
        /// </summary>
        private void SetUrlPublicacao(string text)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetUrlPublicacao;
                this.Invoke(d, new object[] { text });
            }
            else
            {
                lock (_lockObject)
                {
                    TituloWebSiteLabel.Text = text;
                }
            }
        }

        /// <summary>
        /// Appends to DatabaseDeployment.log on the UI thread under the lock, so messages from
        /// different threads are written one at a time.
        /// </summary>
        private void SetLog(string message)
        {
            if (this.InvokeRequired)
            {
                StringDelegate d = SetLog;
                this.Invoke(d, new object[] { message });
            }
            else
            {
                lock (_lockObject)
                {
                    _log.Write(message);
                }
            }
        }

        #region [ ConstrutorHelpers ]

        /// <summary>
        /// Shared body of all constructors. It stores the settings, prepares the log file, counts
        /// the stages, hooks the deployment events, and then builds the controls and subscribes to
        /// the worker components.
        /// </summary>
        private void Inicializar(
            string aplicacaoNome,
            string clienteNome,
            string clienteCnpj,
            string pastaLog,
            DatabaseInfo[] bancos,
            bool verificarAplicacao,
            int commandTimeoutSeconds,
            int backupTimeoutSeconds,
            bool verificarUrlDisponivel,
            int urlConnectionTimeout)
        {
            // Handlers later test InvokeRequired on this reference before touching controls.
            this._currentForm = this;
            this._aplicacaoNome = aplicacaoNome;
            this._clienteNome = clienteNome;
            this._clienteCnpj = clienteCnpj;
            this._verificarAplicacao = verificarAplicacao;
            this._bancos = bancos;
            this._backupTimeoutSeconds = backupTimeoutSeconds;
            this._commandTimeoutSeconds = commandTimeoutSeconds;

            this._verificarUrlDisponivel = verificarUrlDisponivel;
            this._urlConnectionTimeout = urlConnectionTimeout;

            #region [ Log ]
            // Drops one trailing backslash so that the path format below never doubles it. For
            // example, "C:\Logs\" becomes "C:\Logs" and the log is written to
            // "C:\Logs\DatabaseDeployment.log".
            if (pastaLog.EndsWith(@"\"))
            {
                pastaLog = pastaLog.Remove(pastaLog.Length - 1, 1);
            }
            if (!Directory.Exists(pastaLog))
            {
                Directory.CreateDirectory(pastaLog);
            }
            this._log = new DeploymentLog(string.Format(@"{0}\DatabaseDeployment.log", pastaLog));
            // The log is emptied at each start, so it only ever holds the messages of the current
            // run.
            this._log.Clear();
            #endregion

            // With a null or empty array, no database stages are counted. If the update check is
            // also off, the first ProcessarProximaEtapa call finishes right away.
            if (this._bancos != null && this._bancos.Length > 0)
                this._numeroEtapas = this._bancos.Length;

            // The application check adds one final stage. For example, with two databases the
            // stage count is 3, and stage 3 is the update check.
            if (verificarAplicacao)
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // Events are hooked only for a network-deployed application; otherwise
                    // CheckUpdateAvailable shows an error and moves on without them.
                    ApplicationDeployment.CurrentDeployment.CheckForUpdateCompleted += new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted);
                    ApplicationDeployment.CurrentDeployment.UpdateProgressChanged += new DeploymentProgressChangedEventHandler(ad_UpdateProgressChanged);
                    ApplicationDeployment.CurrentDeployment.UpdateCompleted += new AsyncCompletedEventHandler(ad_UpdateCompleted);
                }

                this._numeroEtapas++;
            }

            // Controls must exist before InicializarObjetos, because the first events from the
            // worker components update labels and the progress bar.
            InitializeComponent();
            InicializarObjetos();
        }

        /// <summary>
        /// Construtor para padronizar a criação
        /// </summary>
        /// <param name="aplicacaoNome"></param>
        /// <param name="clienteNome"></param>
        /// <param name="clienteCnpj"></param>
        /// <param name="pastaLog"></param>
        /// <param name="bancos"></param>
        /// <param name="verificarAplicacao"></param>
        public DeploymentForm(
            string aplicacaoNome,
            string clienteNome,
            string clienteCnpj,
            string pastaLog,
            DatabaseInfo[] bancos,
            bool verificarAplicacao)
        {
            // Runs without a URL availability check and passes zero for both script timeouts.
            // QueryManager decides how zero is treated.
            this.Inicializar(
                aplicacaoNome,
                clienteNome,
                clienteCnpj, pastaLog,
                bancos,
                verificarAplicacao, 0, 0, false, 0);
        }

        /// <summary>
        /// Construtor para padronizar a criação
        /// </summary>
        /// <param name="aplicacaoNome"></param>
        /// <param name="clienteNome"></param>
        /// <param name="clienteCnpj"></param>
        /// <param name="pastaLog"></param>
        /// <param name="bancos"></param>
        /// <param name="verificarAplicacao"></param>
        public DeploymentForm(
            string aplicacaoNome,
            string clienteNome,
            string clienteCnpj,
            string pastaLog,
            DatabaseInfo[] bancos,
            bool verificarAplicacao,
            int commandTimeoutSeconds,
            int backupTimeoutSeconds)
        {
            // Same as the six-argument constructor, but with explicit command and backup timeouts
            // in seconds; the URL check stays off.
            this.Inicializar(
                aplicacaoNome,
                clienteNome,
                clienteCnpj,
                pastaLog,
                bancos,
                verificarAplicacao,
                commandTimeoutSeconds,
                backupTimeoutSeconds,
                false, 0);
        }

        /// <summary>
        /// Construtor para padronizar a criação
        /// </summary>
        /// <param name="aplicacaoNome"></param>
        /// <param name="clienteNome"></param>
        /// <param name="clienteCnpj"></param>
        /// <param name="pastaLog"></param>
        /// <param name="bancos"></param>
        /// <param name="verificarAplicacao"></param>
        /// <param name="verificarUrlDisponivel"></param>
        /// <param name="urlConnectionTimeout"></param>
        public DeploymentForm(
            string aplicacaoNome,
            string clienteNome,
            string clienteCnpj,
            string pastaLog,
            DatabaseInfo[] bancos,
            bool verificarAplicacao,
            int commandTimeoutSeconds,
            int backupTimeoutSeconds,
            bool verificarUrlDisponivel,
            int urlConnectionTimeout)
        {
            // Full form that passes every setting straight through.
            this.Inicializar(
                aplicacaoNome,
                clienteNome,
                clienteCnpj,
                pastaLog,
                bancos,
                verificarAplicacao,
                commandTimeoutSeconds,
                backupTimeoutSeconds,
                verificarUrlDisponivel,
                urlConnectionTimeout);
        }

        /// <summary>
        /// Construtor para padronizar a criação
        /// </summary>
        /// <param name="aplicacaoNome"></param>
        /// <param name="clienteNome"></param>
        /// <param name="clienteCnpj"></param>
        /// <param name="pastaLog"></param>
        /// <param name="bancos"></param>
        /// <param name="verificarAplicacao"></param>
        /// <param name="verificarUrlDisponivel"></param>
        /// <param name="urlConnectionTimeout"></param>
        public DeploymentForm(
            string aplicacaoNome,
            string clienteNome,
            string clienteCnpj,
            string pastaLog,
            DatabaseInfo[] bancos,
            bool verificarAplicacao,
            bool verificarUrlDisponivel,
            int urlConnectionTimeout)
        {
            // Enables the optional URL availability check, with zero for both script timeouts.
            this.Inicializar(
                aplicacaoNome,
                clienteNome,
                clienteCnpj,
                pastaLog,
                bancos,
                verificarAplicacao,
                0, 0,
                verificarUrlDisponivel,
                urlConnectionTimeout);
        }

        #endregion [ ConstrutorHelpers ]

        /// <summary>
        /// Subscribes to the download, script and availability events that drive the stage
        /// sequence. Dispose removes the same handlers.
        /// </summary>
        private void InicializarObjetos()
        {
            _download.DownloadStarting += new FileDownloader.DownloadStartDelegate(_download_DownloadStarting);
            _download.DownloadProgressChanged += new FileDownloader.DownloadProgressChangedDelegate(_download_DownloadProgressChanged);
            _download.DownloadCompleted += new FileDownloader.DownloadCompletedDelegate(_download_DownloadCompleted);
            _queryManager.ScriptError += new QueryManager.ScriptErrorDelegate(_queryManager_ScriptError);
            _queryManager.GetListCompleted += new EventHandler(_queryManager_GetListCompleted);
            _queryManager.ExecuteScriptsProgressChanged += new QueryManager.ExecuteScriptsProgressChangedDelegate(_queryManager_ExecuteScriptsProgressChanged);
            _queryManager.ExecuteScriptsCompleted += new EventHandler(_queryManager_ExecuteScriptsCompleted);
            _disponibilidadeManager.VerificacaoStarting += new DisponibilidadeManager.VerificacaoStartDelegate(_disponibilidadeManager_VerificacaoStarting);
            _disponibilidadeManager.VerificacaoCompleted += new DisponibilidadeManager.VerificacaoCompletedDelegate(_disponibilidadeManager_VerificacaoCompleted);
        }

        /// <summary>
        /// Starts the stage sequence as soon as the form loads, so showing the dialog is all a
        /// caller has to do.
        /// </summary>
        private void DeploymentForm_Load(object sender, EventArgs e)
        {
            TituloLabel.Text = string.Format("Atualizando {0}", _aplicacaoNome);
            // No database has been processed yet, so _urlPublicacao still holds its default here.
            // The URL row is refreshed later by SetUrlPublicacao for each database.
            TituloWebSiteLabel.Text = _urlPublicacao;
            toolTip1.SetToolTip(TituloWebSiteLabel, _urlPublicacao);
            ProcessarProximaEtapa();
        }

        /// <summary>
        /// Advances the stage sequence and is the single place where the next step is chosen.
        /// Worked trace with two databases and the application check on: calls give stage 1 for the
        /// first database, stage 2 for the second, stage 3 for the update check, and stage 4
        /// finishes and closes.
        /// </summary>
        private void ProcessarProximaEtapa()
        {
            // The URL check runs before any stage and does not advance _etapaAtual. Clearing the
            // flag stops the check from running again when its completion handler calls back into
            // this method.
            if (_etapaAtual == 0 && _verificarUrlDisponivel)
            {
                VerificarDisponibilidade();
                _verificarUrlDisponivel = false;
                return;
            }

            _etapaAtual++;

            // The application check always takes the last stage, so it only runs after every
            // database has been handled.
            if (_numeroEtapas == _etapaAtual && _verificarAplicacao)
            {
                CheckUpdateAvailable();
                return;
            }

            // Any index past the last stage means all work is done; the window closes after the
            // timer delay.
            if (_etapaAtual <= _numeroEtapas)
            {
                ProcessarBanco();
            }
            else
            {
                SetStatus("Atualização concluída");
                FecharJanela();
            }
        }

        /// <summary>
        /// Loads the current database's settings into fields, shows them, picks transactional or
        /// non-transactional script execution, and starts the download. The rest of the chain
        /// continues in the download event handlers.
        /// </summary>
        private void ProcessarBanco()
        {
            SetProgressBarMarquee();
            this.SetStatus(string.Empty);

            // Uses _etapaAtual - 1 because stages are one-based while the array is zero-based.
            this._connectionString = this._bancos[this._etapaAtual - 1].ConnectionString;
            this._bancoNome = this._bancos[this._etapaAtual - 1].BancoLocalNome;
            this._versaoExistente = this._bancos[this._etapaAtual - 1].VersaoExistente;
            this._urlPublicacao = this._bancos[this._etapaAtual - 1].UrlDownloadBanco;
            this._nomeModulo = this._bancos[this._etapaAtual - 1].NomeModulo;

            this.SetBancoNome(this._bancoNome);
            this.SetModuloNome(this._nomeModulo);
            this.SetUrlPublicacao(this._urlPublicacao);

            try
            {
                // A missing database means its scripts create it, so they run with
                // TransactionEnabled off. An existing database is updated with TransactionEnabled
                // on.
                if (!VerificaBancoExistente())
                {
                    this._queryManager.TransactionEnabled = false;
                    this.SetFormText(string.Format("Criação do Banco {0}", _bancoNome));
                }
                else
                {
                    this._queryManager.TransactionEnabled = true;
                    this.SetFormText(string.Format("Atualização do Banco {0}", _bancoNome));
                }

                // A connection or download start failure is caught below. It stops the whole
                // sequence: the remaining databases and the application check are skipped.
                this.BaixarScript();
            }
            catch (Exception ex)
            {
                this.SetStatus("Erro ao Conectar no Banco.");
                this.SetLog(string.Format("Erro ao Conectar no Banco: {0}", ex.ToString()));
                this.FecharJanela();
            }
        }

        /// <summary>
        /// Checks the server's database list for _bancoNome. List.Contains uses ordinal,
        /// case-sensitive comparison, so the configured name must match the server's exact
        /// spelling.
        /// </summary>
        private Boolean VerificaBancoExistente()
        {
            List<string> bancos = ObterBancosMaquina(this._connectionString);
            return bancos.Contains(this._bancoNome);
        }

        /// <summary>
        /// Opens a connection with the given string and reads every database name. Connection or
        /// query failures propagate to ProcessarBanco's catch.
        /// </summary>
        private static List<string> ObterBancosMaquina(string stringConexao)
        {
            List<string> resultado = new List<string>();
            using (SqlConnection c = new SqlConnection(stringConexao))
            {
                c.Open();
                using (SqlCommand cmd = c.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT name FROM master.dbo.sysdatabases";
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            resultado.Add(dr.GetString(0));
                        }
                    }
                }
            }
            return resultado;
        }

        private void BaixarScript()
        {
            string url = string.Format(@"{0}/download.aspx?Modulo={1}&BancoLocal={2}&versao={3}", this._urlPublicacao, this._nomeModulo, this._bancoNome, this._versaoExistente);

            // The previous database's downloaded bytes are cleared before each request.
            // ProcessarScript reads Arquivo only after a successful completion.
            this._download.Arquivo = null;
            this._download.DocumentUrl = url;
            this._download.StartDownload();
        }

        /// <summary>
        /// Reports that the request to the server has begun.
        /// </summary>
        private void _download_DownloadStarting(FileDownloader thread)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new FileDownloader.DownloadStartDelegate(_download_DownloadStarting), new object[] { thread });
            }
            else
            {
                this.SetStatus("Verificando informações no servidor");
            }
        }

        /// <summary>
        /// Updates the status, bar and caption while the package downloads.
        /// </summary>
        private void _download_DownloadProgressChanged(FileDownloader sender, FileDownloader.DownloadProgressChangedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new FileDownloader.DownloadProgressChangedDelegate(this._download_DownloadProgressChanged), new object[] { sender, e });
            }
            else
            {
                // A positive BytesTotal means the size is known, so a proportional bar is shown.
                // Both counts go through Convert.ToInt32, which throws OverflowException above
                // Int32.MaxValue bytes.
                if (e.BytesTotal > 0)
                {
                    this.SetStatus(string.Format("Baixando: {0} de {1}", _download.DownloadedSizeString, _download.TotalSizeString));
                    this.SetProgressBar(Convert.ToInt32(e.BytesTotal), Convert.ToInt32(e.BytesCompleted));
                    this.SetFormText(string.Format("({0}%) Baixando atualização", e.ProgressPercentage));
                }
                else
                {
                    // The size is unknown, so only the received amount is shown and the bar
                    // switches to marquee.
                    this.SetStatus(string.Format("Baixando: {0}", _download.DownloadedSizeString));
                    this.SetProgressBarMarquee();
                    this.SetFormText(string.Format("Baixando atualização, aguarde..."));
                }
            }
        }

        /// <summary>
        /// Routes the sequence after a download ends: it stops, skips to the next stage, or goes on
        /// to run the scripts.
        /// </summary>
        private void _download_DownloadCompleted(FileDownloader sender, FileDownloader.DownloadCompletedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new FileDownloader.DownloadCompletedDelegate(_download_DownloadCompleted), new object[] { sender, e });
            }
            else
            {
                // An unidentified error closes the window without running the remaining stages.
                if (e.DownloadStatus == FileDownloader.DownloadStatus.ErrorNotIdentified)
                {
                    this.SetStatus(e.Message);
                    this.FecharJanela();
                }

                // No package for this database and version means there is nothing to apply, so the
                // sequence moves to the next stage.
                if (e.DownloadStatus == FileDownloader.DownloadStatus.FileNotFound)
                {
                    this.SetStatus("Atualização não disponível");
                    this.ProcessarProximaEtapa();
                }
                else
                {
                    this.SetStatus(e.Message);
                }

                // Only a successful download leads on to script processing.
                if (e.DownloadStatus == FileDownloader.DownloadStatus.DownloadSuccesful)
                {
                    this.SetProgressBarMarquee();
                    this.ProcessarScript();
                }
            }
        }

        /// <summary>
        /// Gives QueryManager the downloaded bytes and the current connection string. StartGetList
        /// completes in _queryManager_GetListCompleted, which then starts execution.
        /// </summary>
        private void ProcessarScript()
        {
            this._queryManager.File = _download.Arquivo;
            this._queryManager.ConnectionString = this._connectionString;
            this._queryManager.StartGetList();
        }

        private byte[] DescompactarArquivo()
        {
            return GZipUtil.Decompress(this._download.Arquivo);
        }

        /// <summary>
        /// Logs each failing script with its number, query, source file and message. The run is not
        /// stopped here; the collected ErrorList is checked after execution.
        /// </summary>
        private void _queryManager_ScriptError(QueryManager sender, QueryManager.ScriptErrorEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new QueryManager.ScriptErrorDelegate(this._queryManager_ScriptError), new object[] { sender, e });
            }
            else
            {
                string message = string.Format("Script número: {0}\r\nQuery: {1}\r\nArquivo: {2}\r\nErro: {3}\r\n",
                    e.ScriptNumber,
                    e.Query,
                    e.ErrorFile,
                    e.ErrorMessage);
                this.SetLog(message);
            }
        }

        /// <summary>
        /// Runs once the script list is ready, shows the total, and starts execution with the
        /// timeouts given to the constructor.
        /// </summary>
        private void _queryManager_GetListCompleted(object sender, EventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new EventHandler(this._queryManager_GetListCompleted), new object[] { sender, e });
            }
            else
            {
                // The list is copied only to count it for the status line.
                string[] queries = _queryManager.Queries.ToArray();
                this.SetStatus(string.Format("Aplicando stript: 0 de {0}", queries.Length));

                _queryManager.StartExecuteStripts(_commandTimeoutSeconds, _backupTimeoutSeconds);
            }
        }

        /// <summary>
        /// Reflects each executed script. For example, 3 of 12 completed gives a bar at 3/12 and
        /// the status "Executando script: 3 de 12".
        /// </summary>
        private void _queryManager_ExecuteScriptsProgressChanged(QueryManager sender, QueryManager.ExecuteScriptsProgressChangedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new QueryManager.ExecuteScriptsProgressChangedDelegate(this._queryManager_ExecuteScriptsProgressChanged), new object[] { sender, e });
            }
            else
            {
                this.SetProgressBar(e.ScriptsTotal, e.ScriptsCompleted);
                this.SetFormText(string.Format("({0}%) Executando script", e.ProgressPercentage));
                this.SetStatus(string.Format("Executando script: {0} de {1}", e.ScriptsCompleted, e.ScriptsTotal));
            }
        }

        /// <summary>
        /// Ends one database stage. Without errors the sequence moves to the next stage. Any error
        /// emails the error list, shows the log in a modal dialog and cancels the remaining stages.
        /// </summary>
        private void _queryManager_ExecuteScriptsCompleted(object sender, EventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new EventHandler(this._queryManager_ExecuteScriptsCompleted), new object[] { sender, e });
            }
            else
            {
                // QueryIndex is shown plus one next to TotalQueries.
                this.SetStatus(string.Format("Concluído. {0} de {1}", _queryManager.QueryIndex + 1, _queryManager.TotalQueries));
                if (this._queryManager.ErrorList.Length > 0)
                {
                    this.EnviarEmail(this._queryManager.ErrorList);
                    MessageScriptErrorForm f = new MessageScriptErrorForm(_log);
                    f.TopMost = true;
                    // ShowDialog blocks here until the user dismisses the error dialog; only then
                    // is the operation cancelled.
                    f.ShowDialog();
                    Cancelar();
                }
                else
                {
                    this.ProcessarProximaEtapa();
                }
            }
        }

        /// <summary>
        /// Marks the run as cancelled and closes after the timer delay. No later stage starts,
        /// because nothing calls ProcessarProximaEtapa from here.
        /// </summary>
        private void Cancelar()
        {
            this._atualizacaoCancelada = true;
            this.SetStatus("Operação cancelada.");
            this.FecharJanelaTimer.Enabled = true;
        }

        /// <summary>
        /// Sends the script errors and context by SMTP to the support address in ParametrosEmail.
        /// It returns true on success; any failure is logged and false is returned, so it never
        /// throws.
        /// </summary>
        private Boolean EnviarEmail(string[] erros)
        {
            this.SetStatus("Aguarde...");
            // Lets the "Aguarde..." status paint before the blocking Send call holds the UI
            // thread.
            System.Windows.Forms.Application.DoEvents();

            try
            {
                string smtpServer = ParametrosEmail.ServidorSMTPPadrao;
                string smtpUser = ParametrosEmail.SystemEmailPadrao;
                string smtpPassword = ParametrosEmail.SystemSenhaPadrao;
                string headerName = _aplicacaoNome;
                string fromEmail = ParametrosEmail.SystemEmailPadrao;

                // The subject combines the machine name and the client name, for example "PC01 -
                // Cliente".
                string subject = string.Format("{0} - {1}", Environment.MachineName, _clienteNome);

                MailAddress fromMailAddress = new MailAddress(fromEmail, headerName);
                MailAddress toMailAddress = new MailAddress(ParametrosEmail.EmailDesenvolvimentoPadrao);
                MailMessage message = new MailMessage(fromMailAddress, toMailAddress);
                message.Subject = subject;

                StringBuilder body = new StringBuilder();
                body.AppendLine(string.Format("Cliente: {0}", _clienteNome));
                body.AppendLine(string.Format("CNPJ: {0}", _clienteCnpj));
                body.AppendLine(string.Format("Computador nome: {0}", System.Environment.MachineName));
                body.AppendLine(string.Format("Aplicação nome: {0}", this._aplicacaoNome));
                body.AppendLine(string.Format("Aplicação versão: {0}", GetCurrentVersion()));
                body.AppendLine(string.Format("Banco nome: {0}", this._bancoNome));
                body.AppendLine(string.Format("Modulo nome: {0}", this._nomeModulo));
                body.AppendLine(string.Format("Versão existente: {0}", this._versaoExistente));
                body.AppendLine("\r\nMensagem de Erro:\r\n");
                foreach (string s in erros)
                {
                    body.AppendLine(s);
                }

                string mensagem = body.ToString();
                message.Body = mensagem;
                message.IsBodyHtml = false;

                // Submission uses SSL on port 587 with the sender credentials from
                // ParametrosEmail.
                SmtpClient client = new SmtpClient(smtpServer);
                client.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                client.EnableSsl = true;
                client.Port = 587;
                // Both the message and the client are disposed once Send returns or throws.
                using (message)
                using (client)
                    client.Send(message);

                return true;
            }
            catch (Exception ex)
            {
                this.SetLog(string.Format("Erro ao enviar email ao suporte. Detalhes do erro: {0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Reports the installed application version, or an empty string when it is not
        /// network-deployed.
        /// </summary>
        private string GetCurrentVersion()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts the last stage. The check runs asynchronously and ends in
        /// ad_CheckForUpdateCompleted. If it cannot start, an explanation is shown and the sequence
        /// moves on, so the check never blocks completion.
        /// </summary>
        private void CheckUpdateAvailable()
        {
            this.SetFormText("Verificando atualizações da aplicação");

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                try
                {
                    ApplicationDeployment.CurrentDeployment.CheckForUpdateAsync();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Não foi possível verificar se existem atualizações para a aplicação, detalhes: {0}", ex.Message));
                    ProcessarProximaEtapa();
                }
            }
            else
            {
                MessageBox.Show("A aplicação não está instalada corretamente. Por favor entre em contato com o suporte técnico.", "Atualização da aplicação", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                ProcessarProximaEtapa();
            }
        }

        /// <summary>
        /// Decides whether to install an update. Every failure shows a message and moves to the
        /// next stage, which normally finishes the run.
        /// </summary>
        private void ad_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted), new object[] { sender, e });
            }
            else
            {
                // Cancellation and errors are tested before UpdateAvailable, because the result
                // properties of these event args rethrow a stored error.
                if (e.Cancelled)
                {
                    this.SetStatus("Atualização da aplicação cancelada.");
                }
                else if (e.Error is DeploymentDownloadException)
                {
                    this.SetStatus("Falha ao verificar por nova versão");
                    System.Windows.Forms.MessageBox.Show("Não foi possível verificar a existência de nova versão. \r\nPor favor verifique a conexão com a internet ou tente novamente mais tarde. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else if (e.Error is InvalidDeploymentException)
                {
                    this.SetStatus("Falha ao verificar por nova versão");
                    System.Windows.Forms.MessageBox.Show("Não foi possível verificar a nova versão. A distribuição está corrompida. Por favor entre em contato com o suporte técnico. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else if (e.Error is InvalidOperationException)
                {
                    this.SetStatus("Falha ao verificar por nova versão");
                    System.Windows.Forms.MessageBox.Show("Esta aplicação não pode checar por atualização. Provavelmente a aplicação já está em processo de atualização. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else if (e.UpdateAvailable)
                {
                    // Installation runs asynchronously; the sequence resumes in
                    // ad_UpdateCompleted.
                    this.SetStatus(string.Format("Instalando versão {0}. Aguarde...", e.AvailableVersion.ToString()));
                    InstallUpdate();
                }
                else
                {
                    this.SetStatus("Não existe atualização disponível");
                    ProcessarProximaEtapa();
                }
            }
        }

        /// <summary>
        /// Starts the asynchronous update; progress and completion arrive through the handlers
        /// hooked in Inicializar.
        /// </summary>
        private void InstallUpdate()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment.CurrentDeployment.UpdateAsync();
            }
            else
            {
                MessageBox.Show("A aplicação não está instalada corretamente. Por favor entre em contato com o suporte técnico.");
                ProcessarProximaEtapa();
            }
        }

        /// <summary>
        /// Shows the update download the same way as the script download. The caption names the
        /// current deployment phase when one of the three download states is reported.
        /// </summary>
        private void ad_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new DeploymentProgressChangedEventHandler(ad_UpdateProgressChanged), new object[] { sender, e });
            }
            else
            {
                if (e.BytesTotal > 0)
                {
                    this.SetStatus(string.Format("Baixando: {0} de {1}", FileDownloader.UnitConversion(e.BytesCompleted), FileDownloader.UnitConversion(e.BytesTotal)));
                    this.SetProgressBar(Convert.ToInt32(e.BytesTotal), Convert.ToInt32(e.BytesCompleted));
                    // Other states leave the caption as it was.
                    switch (e.State)
                    {
                        case DeploymentProgressState.DownloadingApplicationFiles:
                            this.SetFormText(string.Format("({0}%) Baixando arquivos da aplicação", e.ProgressPercentage));
                            break;
                        case DeploymentProgressState.DownloadingApplicationInformation:
                            this.SetFormText(string.Format("({0}%) Baixando informações da aplicação", e.ProgressPercentage));
                            break;
                        case DeploymentProgressState.DownloadingDeploymentInformation:
                            this.SetFormText(string.Format("({0}%) Baixando informação da distribuição", e.ProgressPercentage));
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    this.SetStatus(string.Format("Baixando: {0}", FileDownloader.UnitConversion(e.BytesCompleted)));
                    this.SetProgressBarMarquee();
                    this.SetFormText(string.Format("Baixando atualização, aguarde..."));
                }
            }
        }

        /// <summary>
        /// Finishes the application stage. Any error leaves the application unchanged and moves on;
        /// success sets _aplicacaoAtualizada so the close step restarts the application.
        /// </summary>
        private void ad_UpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new AsyncCompletedEventHandler(ad_UpdateCompleted), new object[] { sender, e });
            }
            else
            {
                if (e.Cancelled)
                {
                    this.SetStatus("Atualização da aplicação cancelada.");
                    ProcessarProximaEtapa();
                }
                else if (e.Error is DeploymentDownloadException)
                {
                    System.Windows.Forms.MessageBox.Show("Não foi possível instalar a última versão da aplicação. O servidor da distribuição ou a conexão com a internet não está disponível. \n\nPor favor verifique sua conexão com a intenet e tente novamente. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else if (e.Error is System.Deployment.Application.TrustNotGrantedException)
                {
                    System.Windows.Forms.MessageBox.Show("A aplicação não foi atualizada. O sistema não possui o nível de acesso suficiente para executar esta operação.\r\nPor favor entre em contato com o administrador da sua rede ou suporte técnico para maiores detalhes. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else if (e.Error != null)
                {
                    System.Windows.Forms.MessageBox.Show("Não foi possível instalar a última versão da aplicação. Erro: " + e.Error.Message);
                    ProcessarProximaEtapa();
                }
                else
                {
                    // The flag must be set before ProcessarProximaEtapa, because that call reaches
                    // FecharJanela and then the Tick that reads it.
                    _aplicacaoAtualizada = true;
                    ProcessarProximaEtapa();
                }
            }
        }

        /// <summary>
        /// Wired to FormClosed despite its name. It disposes the form, which runs the event
        /// unsubscriptions in Dispose.
        /// </summary>
        private void DeploymentForm_FormClosing(object sender, FormClosedEventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// Final close step, run once after the timer interval (3000 ms) so the last status stays
        /// visible.
        /// </summary>
        private void FecharJanelaTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps the Tick from running again while the dialogs below
            // are open.
            this.FecharJanelaTimer.Enabled = false;

            // After a successful application update, the user confirms a message and the
            // application restarts.
            if (_aplicacaoAtualizada)
            {
                MessageApplicationUpdatedForm m = new MessageApplicationUpdatedForm();
                m.ShowDialog();
                Application.Restart();
            }

            // A cancelled run, from script errors, ends with Cancel; every other close ends with
            // OK.
            if (_atualizacaoCancelada)
                this.DialogResult = DialogResult.Cancel;
            else
                this.DialogResult = DialogResult.OK;

            _download = null;

            this.Close();
        }

        /// <summary>
        /// Requests a deferred close from any thread by enabling FecharJanelaTimer on the UI
        /// thread.
        /// </summary>
        private void FecharJanela()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidDelegate(FecharJanela));
                return;
            }
            else
            {
                this.FecharJanelaTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs the optional pre-stage check with the configured timeout; the result arrives in
        /// _disponibilidadeManager_VerificacaoCompleted.
        /// </summary>
        private void VerificarDisponibilidade()
        {
            this.SetStatus("Verificando disponibilidade da URL");
            this._disponibilidadeManager.ConnectionTimeout = this._urlConnectionTimeout;
            this._disponibilidadeManager.Start();
        }

        /// <summary>
        /// An unavailable server closes the window before any database stage starts; otherwise the
        /// first stage begins.
        /// </summary>
        private void _disponibilidadeManager_VerificacaoCompleted(DisponibilidadeManager sender, DisponibilidadeManager.VerificacaoCompletedEventArgs e)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new DisponibilidadeManager.VerificacaoCompletedDelegate(_disponibilidadeManager_VerificacaoCompleted), new object[] { sender, e });
            }
            else
            {
                if (!e.Disponivel)
                {
                    SetStatus("O servidor não está disponivel!");
                    FecharJanela();
                }
                else
                {
                    ProcessarProximaEtapa();
                }
            }
        }

        /// <summary>
        /// Shows the status again when the availability manager reports that checking has started.
        /// </summary>
        private void _disponibilidadeManager_VerificacaoStarting(DisponibilidadeManager sender)
        {
            if (this._currentForm.InvokeRequired)
            {
                this._currentForm.Invoke(new DisponibilidadeManager.VerificacaoStartDelegate(_disponibilidadeManager_VerificacaoStarting), new object[] { sender });
            }
            else
            {
                SetStatus("Verificando disponibilidade da URL");
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Detaches the form from every event source it subscribed to, under the same conditions
        /// used when subscribing. Removal works with new delegate instances because delegates
        /// compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_verificarAplicacao)
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    ApplicationDeployment.CurrentDeployment.CheckForUpdateCompleted -= new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted);
                    ApplicationDeployment.CurrentDeployment.UpdateProgressChanged -= new DeploymentProgressChangedEventHandler(ad_UpdateProgressChanged);
                    ApplicationDeployment.CurrentDeployment.UpdateCompleted -= new AsyncCompletedEventHandler(ad_UpdateCompleted);
                }
            }
            if (_disponibilidadeManager != null)
            {
                this._disponibilidadeManager.VerificacaoCompleted -= new DisponibilidadeManager.VerificacaoCompletedDelegate(_disponibilidadeManager_VerificacaoCompleted);
                this._disponibilidadeManager.VerificacaoStarting -= new DisponibilidadeManager.VerificacaoStartDelegate(_disponibilidadeManager_VerificacaoStarting);
            }
            if (_download != null)
            {
                this._download.DownloadStarting -= new FileDownloader.DownloadStartDelegate(_download_DownloadStarting);
                this._download.DownloadProgressChanged -= new FileDownloader.DownloadProgressChangedDelegate(_download_DownloadProgressChanged);
                this._download.DownloadCompleted -= new FileDownloader.DownloadCompletedDelegate(_download_DownloadCompleted);
            }
            if (_queryManager != null)
            {
                this._queryManager.ScriptError -= new QueryManager.ScriptErrorDelegate(_queryManager_ScriptError);
                this._queryManager.GetListCompleted -= new EventHandler(_queryManager_GetListCompleted);
                this._queryManager.ExecuteScriptsProgressChanged -= new QueryManager.ExecuteScriptsProgressChangedDelegate(_queryManager_ExecuteScriptsProgressChanged);
                this._queryManager.ExecuteScriptsCompleted -= new EventHandler(_queryManager_ExecuteScriptsCompleted);
            }
            // Designer components such as FecharJanelaTimer and toolTip1 are released only on
            // explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Container owning FecharJanelaTimer and toolTip1 so they are disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        /// <summary>
        /// Its DialogResult is Cancel and it is the form's CancelButton, so a click or Esc closes
        /// the dialog with Cancel without going through Cancelar.
        /// </summary>
        private Button CancelarButton;
        private Label label2;
        private Label TituloLabel;
        private PictureBox pictureBox1;
        private Label TituloWebSiteLabel;
        private Label BancoNomeLabel;
        private Label label4;
        private Label label3;
        /// <summary>
        /// Main status line, written only through SetStatus.
        /// </summary>
        private Label StatusLabel;
        /// <summary>
        /// Starts in marquee style. SetProgressBar and SetProgressBarMarquee switch it between
        /// modes.
        /// </summary>
        private ProgressBar progressBar1;
        private Panel panel2;
        private Panel panel3;
        /// <summary>
        /// Interval 3000 ms. Enabling it is the only path to FecharJanelaTimer_Tick and the final
        /// Close.
        /// </summary>
        private System.Windows.Forms.Timer FecharJanelaTimer;
        /// <summary>
        /// Holds the tooltip set on TituloWebSiteLabel in DeploymentForm_Load.
        /// </summary>
        private ToolTip toolTip1;
        private Label label1;
        /// <summary>
        /// Filled by SetModuloNome with the current database's module name.
        /// </summary>
        private Label moduloLabel;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.TituloLabel = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.CancelarButton = new System.Windows.Forms.Button();
			this.TituloWebSiteLabel = new System.Windows.Forms.Label();
			this.BancoNomeLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.FecharJanelaTimer = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.moduloLabel = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.TituloLabel);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Margin = new System.Windows.Forms.Padding(2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(523, 60);
			this.panel1.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Font = new System.Drawing.Font("Tahoma", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(14, 22);
			this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(439, 33);
			this.label2.TabIndex = 2;
			this.label2.Text = "Esta tarefa pode durar vários minutos. Seu computador poderá ser utilizado para o" +
				"utras tarefas durante esta instalação.";
			// 
			// TituloLabel
			// 
			this.TituloLabel.AutoSize = true;
			this.TituloLabel.Font = new System.Drawing.Font("Tahoma", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TituloLabel.Location = new System.Drawing.Point(14, 5);
			this.TituloLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.TituloLabel.Name = "TituloLabel";
			this.TituloLabel.Size = new System.Drawing.Size(89, 17);
			this.TituloLabel.TabIndex = 1;
			this.TituloLabel.Text = "Atualizando";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBox1.Image = global::ClientDeployment.Library.Properties.Resources.update2;
			this.pictureBox1.Location = new System.Drawing.Point(465, 5);
			this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(47, 50);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// CancelarButton
			// 
			this.CancelarButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.CancelarButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelarButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CancelarButton.Location = new System.Drawing.Point(440, 179);
			this.CancelarButton.Margin = new System.Windows.Forms.Padding(2);
			this.CancelarButton.Name = "CancelarButton";
			this.CancelarButton.Size = new System.Drawing.Size(72, 24);
			this.CancelarButton.TabIndex = 8;
			this.CancelarButton.Text = "Cancelar";
			this.CancelarButton.UseVisualStyleBackColor = true;
			// 
			// TituloWebSiteLabel
			// 
			this.TituloWebSiteLabel.AutoSize = true;
			this.TituloWebSiteLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TituloWebSiteLabel.Location = new System.Drawing.Point(79, 105);
			this.TituloWebSiteLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.TituloWebSiteLabel.Name = "TituloWebSiteLabel";
			this.TituloWebSiteLabel.Size = new System.Drawing.Size(156, 14);
			this.TituloWebSiteLabel.TabIndex = 18;
			this.TituloWebSiteLabel.Text = "www.atualizacoes.example";
			// 
			// BancoNomeLabel
			// 
			this.BancoNomeLabel.AutoSize = true;
			this.BancoNomeLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.BancoNomeLabel.Location = new System.Drawing.Point(79, 65);
			this.BancoNomeLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.BancoNomeLabel.Name = "BancoNomeLabel";
			this.BancoNomeLabel.Size = new System.Drawing.Size(44, 14);
			this.BancoNomeLabel.TabIndex = 17;
			this.BancoNomeLabel.Text = "Banco";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label4.Location = new System.Drawing.Point(14, 105);
			this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(26, 14);
			this.label4.TabIndex = 16;
			this.label4.Text = "De:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(14, 65);
			this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(44, 14);
			this.label3.TabIndex = 15;
			this.label3.Text = "Banco:";
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StatusLabel.Location = new System.Drawing.Point(15, 155);
			this.StatusLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(57, 14);
			this.StatusLabel.TabIndex = 14;
			this.StatusLabel.Text = "Aguarde.";
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(17, 133);
			this.progressBar1.Margin = new System.Windows.Forms.Padding(2);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(496, 19);
			this.progressBar1.Step = 1;
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 13;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Location = new System.Drawing.Point(-2, 59);
			this.panel2.Margin = new System.Windows.Forms.Padding(2);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(529, 4);
			this.panel2.TabIndex = 20;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3.Location = new System.Drawing.Point(0, 171);
			this.panel3.Margin = new System.Windows.Forms.Padding(2);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(529, 4);
			this.panel3.TabIndex = 21;
			// 
			// FecharJanelaTimer
			// 
			this.FecharJanelaTimer.Interval = 3000;
			this.FecharJanelaTimer.Tick += new System.EventHandler(this.FecharJanelaTimer_Tick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(14, 85);
			this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(50, 14);
			this.label1.TabIndex = 22;
			this.label1.Text = "Modulo:";
			// 
			// moduloLabel
			// 
			this.moduloLabel.AutoSize = true;
			this.moduloLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.moduloLabel.Location = new System.Drawing.Point(79, 85);
			this.moduloLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.moduloLabel.Name = "moduloLabel";
			this.moduloLabel.Size = new System.Drawing.Size(53, 14);
			this.moduloLabel.TabIndex = 23;
			this.moduloLabel.Text = "Modulo";
			// 
			// DeploymentForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CancelarButton;
			this.ClientSize = new System.Drawing.Size(523, 208);
			this.ControlBox = false;
			this.Controls.Add(this.moduloLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.TituloWebSiteLabel);
			this.Controls.Add(this.BancoNomeLabel);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.CancelarButton);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeploymentForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Verificando atualização";
			this.TopMost = true;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DeploymentForm_FormClosing);
			this.Load += new System.EventHandler(this.DeploymentForm_Load);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
    }
}

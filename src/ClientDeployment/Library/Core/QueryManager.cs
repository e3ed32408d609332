/*
 * Splits a SQL script held as bytes into GO-separated batches, then runs those batches against a
 * SQL Server database, with each step on its own background thread. StartGetList fills two
 * parallel lists: the batch texts and, at the same index, the name of the script file each batch
 * came from. After GetListCompleted fires or IsGetListConcluded turns true, StartExecuteStripts
 * runs the batches in order, optionally inside one transaction, and reports progress, errors and
 * completion through events. Every event is raised on the worker thread, not on the caller's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.IO;

namespace ClientDeployment.Library.Core
{
    public class QueryManager
    {
        #region Events and Delegates

        /// <summary>
        /// Carries the zero-based index of the failing batch, its text, the exception message and
        /// the source file name; only ErrorFile can be changed after construction.
        /// </summary>
        public class ScriptErrorEventArgs : EventArgs
        {
            private int _scriptNumber;
            public int ScriptNumber
            {
                get { return _scriptNumber; }
            }

            private string _query = string.Empty;
            public string Query
            {
                get { return _query; }
            }


            private string _errorMessage = string.Empty;
            public string ErrorMessage
            {
                get { return _errorMessage; }
            }

            private string _errorFile = string.Empty;
            public string ErrorFile
            {
                get { return _errorFile; }
                set { _errorFile = value; }
            }

            public ScriptErrorEventArgs(int scriptNumber, string query, string errorMessage, string errorFile)
            {
                this._scriptNumber = scriptNumber;
                this._query = query;
                this._errorMessage = errorMessage;
                this._errorFile = errorFile;
            }
        }

        /// <summary>
        /// Handlers get the QueryManager itself as sender, so they can read QueryIndex, ErrorList
        /// or Queries directly.
        /// </summary>
        public delegate void ScriptErrorDelegate(QueryManager sender, ScriptErrorEventArgs e);
        public event EventHandler GetListCompleted;
        public event EventHandler ExecuteScriptsCompleted;
        public event ScriptErrorDelegate ScriptError;

        public class ExecuteScriptsProgressChangedEventArgs : EventArgs
        {
            int _scriptsCompleted;
            int _scriptsTotal;
            int _progressPercentage;

            public int ScriptsCompleted
            {
                get { return _scriptsCompleted; }
            }
            public int ScriptsTotal
            {
                get { return _scriptsTotal; }
            }
            public int ProgressPercentage
            {
                get { return _progressPercentage; }
            }

            public ExecuteScriptsProgressChangedEventArgs(int scriptsCompleted, int scriptsTotal)
            {
                _scriptsCompleted = scriptsCompleted;
                _scriptsTotal = scriptsTotal;
                // Divides as decimal so the percentage keeps its fraction, and Convert.ToInt32
                // rounds half to even: 1 of 3 gives 33.33 → 33, 2 of 3 gives 66.67 → 67, 1 of 8
                // gives 12.5 → 12. A zero total would throw, and ExecuteScriptsThread only builds
                // these when the list has at least one batch.
                _progressPercentage = Convert.ToInt32((Convert.ToDecimal(scriptsCompleted) / Convert.ToDecimal(scriptsTotal)) * 100);
            }
        }

        public delegate void ExecuteScriptsProgressChangedDelegate(QueryManager sender, ExecuteScriptsProgressChangedEventArgs e);
        public event ExecuteScriptsProgressChangedDelegate ExecuteScriptsProgressChanged;


        #endregion

        #region Fields
        private Thread _getListThread;
        private Thread _startExecuteStripts;
        private bool _isGetListConcluded = false;
        private bool _isExecuteScriptsConcluded = false;
        private bool _transactionEnabled = false;
        private int _queryIndex = 0;
        private int _totalQueries = 0;
        private byte[] _file;
        /// <summary>
        /// 18000 seconds; used only for batches sent on their own connection by
        /// ExecuteScriptWithoutTransaction.
        /// </summary>
        private int _backupTimeoutSeconds = 5 * 60 * 60;/*5 horas*/
        /// <summary>
        /// 600 seconds; used for every batch run on the shared command.
        /// </summary>
        private int _commandTimeoutSeconds = 10 * 60;/*10 minutos*/
        /// <summary>
        /// Guards only the protected setters below; the getters read without taking it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Filled by ExecuteScriptsThread with a formatted report for each failure, including
        /// failed rollbacks.
        /// </summary>
        private List<string> _errorList = new List<string>();
        private List<string> _queries = new List<string>();
        /// <summary>
        /// Kept index-aligned with _queries, because error reporting reads both lists with the same
        /// QueryIndex.
        /// </summary>
        private List<string> _nomeArquivo = new List<string>();
        private string _connectionString = string.Empty;
        #endregion

        #region Propriedades

        public bool IsGetListConcluded
        {
            get { return _isGetListConcluded; }
            protected set
            {
                lock (_lock)
                {
                    _isGetListConcluded = value;
                }
            }
        }

        public bool IsExecuteScriptsConcluded
        {
            get { return _isExecuteScriptsConcluded; }
            protected set
            {
                lock (_lock)
                {
                    _isExecuteScriptsConcluded = value;
                }
            }
        }

        public bool TransactionEnabled
        {
            get { return _transactionEnabled; }
            set { _transactionEnabled = value; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public string[] ErrorList
        {
            get { return _errorList.ToArray(); }
        }

        /// <summary>
        /// Returns the live list that the execute thread iterates; changing it while scripts run
        /// changes what gets executed.
        /// </summary>
        public List<string> Queries
        {
            get { return _queries; }
        }

        public int QueryIndex
        {
            get { return _queryIndex; }
            protected set
            {
                lock (_lock)
                {
                    _queryIndex = value;
                }
            }
        }

        public int TotalQueries
        {
            get { return _totalQueries; }
            protected set
            {
                lock (_lock)
                {
                    _totalQueries = value;
                }
            }
        }

        public byte[] File
        {
            get { return _file; }
            set { _file = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
        #endregion
        
        #region Métodos

        #region GetList

        /// <summary>
        /// Returns at once; the thread is a background thread, so it does not keep the process
        /// alive on exit.
        /// </summary>
        public void StartGetList()
        {
            ThreadStart start = new ThreadStart(GetListThread);
            _getListThread = new Thread(start);
            _getListThread.Name = "QueryManager_GetListThread";
            _getListThread.IsBackground = true;
            _getListThread.Priority = ThreadPriority.Highest;
            _getListThread.Start();
        }

        /// <summary>
        /// File must be set before this runs; the reader wraps _file directly. Clearing both lists
        /// first makes a second call rebuild them from scratch.
        /// </summary>
        protected void GetListThread()
        {
            _queries.Clear();
            _nomeArquivo.Clear();

            // Encoding.Default is the system's default code page on .NET Framework, so the bytes
            // are decoded with that encoding, not as UTF-8.
            Stream memoryStream = new MemoryStream(_file);
            TextReader sr = new StreamReader(memoryStream, System.Text.Encoding.Default);
            string query = string.Empty;
            string line = string.Empty;
            string _nomeArquivoAuxiliar = string.Empty;

            while ((line = sr.ReadLine()) != null )
            {
                line = line.Trim();

                // Only a line that is exactly GO after trimming, in any case, ends a batch; "GO 5"
                // or "GO -- x" stays inside the query text. Consecutive GO lines, blank lines
                // between them included, add no empty batch.
                if (line.ToUpper().Equals("GO"))
                {
                    if (query.Trim() != string.Empty)
                    {
                        _queries.Add(query.Trim());
                        query = string.Empty;
                        // The file name recorded for a batch is the last one seen before the GO
                        // that closes it. A batch is added only when a GO line follows it, so text
                        // after the last GO line never reaches _queries.
                        _nomeArquivo.Add(_nomeArquivoAuxiliar);
                    }
                }
                else
                {
                    if (line.Contains("Script File"))
                    {
                        // The file name is the text between the first pair of single quotes; a
                        // marker line with no quote keeps the previous name.
                        string[] textoScript = line.Split('\'');
                        if (textoScript.Length > 1 && textoScript[1] != string.Empty)
                            _nomeArquivoAuxiliar = textoScript[1];
                    }

                    // Lines are joined with CRLF, and marker lines stay in the batch text. Each
                    // batch starts with a newline, which the Trim on add removes.
                    query += "\r\n" + line;
                }
            }
            sr.Close();

            // TotalQueries is set before IsGetListConcluded, so a caller polling the flag already
            // sees the final count.
            this.TotalQueries = _queries.Count;

            this.IsGetListConcluded = true;
            if (GetListCompleted != null)
                GetListCompleted(this, new EventArgs());
        }

        #endregion

        #region ExecuteScripts

        /// <summary>
        /// Zero or negative timeouts keep the values already held, which start as the field
        /// defaults.
        /// </summary>
        public void StartExecuteStripts(int commandTimeoutSeconds, int backupTimeoutSeconds)
        {
            if (commandTimeoutSeconds > 0)
                _commandTimeoutSeconds = commandTimeoutSeconds;
            if (backupTimeoutSeconds > 0)
                _backupTimeoutSeconds = backupTimeoutSeconds;

            ThreadStart start = new ThreadStart(ExecuteScriptsThread);
            _startExecuteStripts = new Thread(start);
            _startExecuteStripts.Name = "QueryManager_ExecuteScriptsThread";
            _startExecuteStripts.IsBackground = true;
            _startExecuteStripts.Priority = ThreadPriority.Highest;
            _startExecuteStripts.Start();
        }

        /// <summary>
        /// With an empty batch list, the method raises no progress or error events and goes
        /// straight to completion. On the first failing batch, the loop stops and the batches after
        /// it are not run.
        /// </summary>
        protected void ExecuteScriptsThread()
        {
            if (_queries.Count > 0)
            {
                if (ExecuteScriptsProgressChanged != null)
                    ExecuteScriptsProgressChanged(this, new ExecuteScriptsProgressChangedEventArgs(0, _queries.Count)); 

                SqlTransaction transaction;

                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                    {
                        sqlConnection.Open();
                        // transaction is still null when TransactionEnabled is false, and every
                        // later use of it checks that flag first.
                        transaction = null;

                        if (this.TransactionEnabled)
                            transaction = sqlConnection.BeginTransaction( IsolationLevel.ReadCommitted, "ClientDeploymentScripts");

                        try
                        {
                            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                            {
                                sqlCommand.CommandTimeout = _commandTimeoutSeconds;
                                sqlCommand.CommandType = CommandType.Text;
                                if (this.TransactionEnabled)
                                    sqlCommand.Transaction = transaction;
                                
                                for (int i = 0; i < _queries.Count; i++)
                                {
                                    QueryIndex = i;

                                    // The match is case-sensitive and needs a space on both sides
                                    // of DATABASE. A matching batch runs on a separate connection,
                                    // so it is not undone by a rollback. Without a transaction,
                                    // every batch, DATABASE ones included, goes through the shared
                                    // command with the shorter timeout.
                                    if (_queries[i].Contains(" DATABASE ") && this.TransactionEnabled)
                                        ExecuteScriptWithoutTransaction(_connectionString, _queries[i], _backupTimeoutSeconds);
                                    else
                                    {
                                        sqlCommand.CommandText = _queries[i];
                                        sqlCommand.ExecuteNonQuery();
                                    }
                                    
                                    // Progress is reported after each batch completes, so the last
                                    // event has ScriptsCompleted equal to ScriptsTotal and 100
                                    // percent.
                                    if (ExecuteScriptsProgressChanged != null)
                                        ExecuteScriptsProgressChanged(this, new ExecuteScriptsProgressChangedEventArgs(i + 1, _queries.Count));
                                }
                                // Commit runs only if every batch succeeded; an exception skips it
                                // and goes to the rollback below.
                                if (this.TransactionEnabled)
                                    transaction.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // QueryIndex names the batch that was running when the exception was
                            // thrown. With a transaction, the text is headed "Commit Exception"
                            // even when a batch, not the commit, failed.
                            string errorText = string.Empty;
                            if (this.TransactionEnabled)
                                errorText = string.Format("Commit Exception. Script número: {0}\r\nQuery: {1}\r\nArquivo: {2}\r\nErro: {3}\r\n", QueryIndex, _queries[QueryIndex], _nomeArquivo[QueryIndex], ex.Message);
                            else
                                errorText = string.Format("Script número: {0}\r\nQuery: {1}\r\nArquivo: {2}\r\nErro: {3}\r\n", QueryIndex, _queries[QueryIndex], _nomeArquivo[QueryIndex], ex.Message);

                            _errorList.Add(errorText);

                            if (ScriptError != null)
                                ScriptError(this, new ScriptErrorEventArgs(QueryIndex, _queries[QueryIndex], ex.Message, _nomeArquivo[QueryIndex]));
                            // A rollback failure is only added to ErrorList; no second ScriptError
                            // event is raised for it.
                            if (this.TransactionEnabled)
                            {
                                try
                                {
                                    // Attempt to roll back the transaction. 
                                    transaction.Rollback();
                                }
                                catch (Exception ex2)
                                {
                                    errorText = string.Format("Rollback Exception. Mensagem: {0}\r\n", ex2.Message);
                                    _errorList.Add(errorText);
                                }
                            }
                        }
                        sqlConnection.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Reached when opening the connection or starting the transaction fails,
                    // before any batch runs. It reports script number 0, an empty file name, and
                    // the connection string in the Query slot.
                    string errorText = string.Format("Script número: {0}\r\nQuery: {1}\r\nErro: {2}\r\n", 0, _connectionString, ex.Message);
                    _errorList.Add(errorText);

                    if (ScriptError != null)
                        ScriptError(this, new ScriptErrorEventArgs(0, _connectionString, ex.Message, string.Empty));
                }
            }

            // Set and raised whether or not errors happened; callers must check ErrorList to know
            // if the run succeeded.
            this.IsExecuteScriptsConcluded = true;
            if (ExecuteScriptsCompleted != null)
                ExecuteScriptsCompleted(this, new EventArgs());
        }

        /// <summary>
        /// The _connectionString parameter hides the field of the same name. Each call opens its
        /// own connection, so the batch commits independently of the caller's transaction.
        /// </summary>
        private void ExecuteScriptWithoutTransaction(string _connectionString, string query, int commandTimeout)
        {
            using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
            {
                sqlConnection.Open();
                using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                {
                    sqlCommand.CommandTimeout = commandTimeout;
                    sqlCommand.CommandType = CommandType.Text;
                    sqlCommand.CommandText = query;
                    sqlCommand.ExecuteNonQuery();
                }
                sqlConnection.Close();
            }
        }
        #endregion

        #endregion
    }
}

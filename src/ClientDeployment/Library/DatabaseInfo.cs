/*
 * Immutable holder for one local database: its connection string, local name, existing version,
 * download URL and module name. All are fixed by the constructor and exposed read-only.
 */
namespace ClientDeployment.Library
{
    public class DatabaseInfo
    {
        #region Attributes
        private string _connectionString;
        private string _bancoLocalNome;
        private string _versaoExistente;
        private string _nomeModulo;
        private string _urlDownloadBanco;
        #endregion

        #region Properties
        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public string BancoLocalNome
        {
            get { return _bancoLocalNome; }
        }

        public string VersaoExistente
        {
            get { return _versaoExistente; }
        }

        public string NomeModulo
        {
            get { return _nomeModulo; }
        }

        public string UrlDownloadBanco
        {
            get { return _urlDownloadBanco; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The download URL comes before nomeModulo in the parameter list, unlike the field order.
        /// No argument is validated, so null or empty values are stored as given.
        /// </summary>
        public DatabaseInfo(string connectionString, string bancoNome, string versaoExistente, string urlDownloadBanco, string nomeModulo)
        {
            _connectionString = connectionString;
            _bancoLocalNome = bancoNome;
            _versaoExistente = versaoExistente;
            _urlDownloadBanco = urlDownloadBanco;
            _nomeModulo = nomeModulo;
        }
        #endregion
    }
}

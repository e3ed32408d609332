// Stand-in for the ClickOnce runtime (System.Deployment.Application): Mono's System.Deployment.dll
// is empty. The program counts as network deployed only when the environment variable
// CLICKONCE_UPDATE_LOCATION names the URL of its deployment manifest; the check and the update read
// the version of that manifest's assemblyIdentity against the program's version, and the update
// keeps the manifest beside the program, under its own file name, as the installed version.
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace System.Deployment.Application
{
    public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);
    public delegate void DeploymentProgressChangedEventHandler(object sender, DeploymentProgressChangedEventArgs e);

    public class ApplicationDeployment
    {
        #region Attributes
        private const string VariavelUpdateLocation = "CLICKONCE_UPDATE_LOCATION";
        private static readonly ApplicationDeployment _currentDeployment = new ApplicationDeployment();
        #endregion

        #region Events
        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;
        public event DeploymentProgressChangedEventHandler UpdateProgressChanged;
        public event AsyncCompletedEventHandler UpdateCompleted;
        #endregion

        #region Properties
        public static bool IsNetworkDeployed
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(VariavelUpdateLocation)); }
        }

        /// <summary>
        /// Returns the single instance even when IsNetworkDeployed is false, unlike the ClickOnce
        /// runtime, which then throws InvalidDeploymentException.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { return _currentDeployment; }
        }

        public Uri UpdateLocation
        {
            get { return new Uri(Environment.GetEnvironmentVariable(VariavelUpdateLocation)); }
        }

        public Version CurrentVersion
        {
            get
            {
                if (File.Exists(ManifestoInstalado))
                    return LerVersao(File.ReadAllBytes(ManifestoInstalado));
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        private string ManifestoInstalado
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(UpdateLocation.LocalPath)); }
        }
        #endregion

        #region Public Methods
        public void CheckForUpdateAsync()
        {
            // The completion event is raised on this new thread and is not marshaled back to the
            // caller's synchronization context, as the ClickOnce runtime does.
            new Thread(CheckForUpdateThread).Start();
        }

        public void UpdateAsync()
        {
            new Thread(UpdateThread).Start();
        }
        #endregion

        #region Private Methods
        private void CheckForUpdateThread()
        {
            Exception erro = null;
            Version disponivel = null;
            try
            {
                disponivel = LerVersao(BaixarManifesto());
            }
            catch (Exception ex)
            {
                erro = ex;
            }

            if (CheckForUpdateCompleted != null)
                CheckForUpdateCompleted(this, new CheckForUpdateCompletedEventArgs(erro, erro == null && disponivel > CurrentVersion, disponivel));
        }

        /// <summary>
        /// Only downloads, validates and saves the deployment manifest; no application files are
        /// fetched, unlike an update by the ClickOnce runtime.
        /// </summary>
        private void UpdateThread()
        {
            Exception erro = null;
            try
            {
                byte[] manifesto = BaixarManifesto();
                LerVersao(manifesto);
                if (UpdateProgressChanged != null)
                    UpdateProgressChanged(this, new DeploymentProgressChangedEventArgs(manifesto.Length, manifesto.Length, DeploymentProgressState.DownloadingDeploymentInformation));
                File.WriteAllBytes(ManifestoInstalado, manifesto);
            }
            catch (Exception ex)
            {
                erro = ex;
            }

            if (UpdateCompleted != null)
                UpdateCompleted(this, new AsyncCompletedEventArgs(erro, false, null));
        }

        private byte[] BaixarManifesto()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadData(UpdateLocation);
                }
            }
            catch (WebException ex)
            {
                throw new DeploymentDownloadException(ex.Message, ex);
            }
        }

        private static Version LerVersao(byte[] manifesto)
        {
            try
            {
                XmlDocument documento = new XmlDocument();
                documento.Load(new MemoryStream(manifesto));
                XmlElement identidade = (XmlElement)documento.GetElementsByTagName("assemblyIdentity", "urn:schemas-microsoft-com:asm.v1")[0];
                return new Version(identidade.GetAttribute("version"));
            }
            catch (Exception ex)
            {
                throw new InvalidDeploymentException(ex.Message, ex);
            }
        }
        #endregion
    }
}

// Stand-in for the ClickOnce runtime (System.Deployment.Application): the event arguments, states
// and exceptions that ApplicationDeployment raises.
using System.ComponentModel;

namespace System.Deployment.Application
{
    public enum DeploymentProgressState
    {
        DownloadingDeploymentInformation,
        DownloadingApplicationInformation,
        DownloadingApplicationFiles
    }

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly bool _updateAvailable;
        private readonly Version _availableVersion;

        /// <summary>
        /// Returns the flag even when Error is set, while the ClickOnce class calls
        /// RaiseExceptionIfNecessary here, so there reading it after a failed check throws.
        /// </summary>
        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
        }

        public Version AvailableVersion
        {
            get { return _availableVersion; }
        }

        public CheckForUpdateCompletedEventArgs(Exception error, bool updateAvailable, Version availableVersion)
            : base(error, false, null)
        {
            _updateAvailable = updateAvailable;
            _availableVersion = availableVersion;
        }
    }

    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        private readonly long _bytesCompleted;
        private readonly long _bytesTotal;
        private readonly DeploymentProgressState _state;

        public long BytesCompleted
        {
            get { return _bytesCompleted; }
        }

        public long BytesTotal
        {
            get { return _bytesTotal; }
        }

        public DeploymentProgressState State
        {
            get { return _state; }
        }

        public DeploymentProgressChangedEventArgs(long bytesCompleted, long bytesTotal, DeploymentProgressState state)
            : base(bytesTotal > 0 ? (int)(bytesCompleted * 100 / bytesTotal) : 0, null)
        {
            _bytesCompleted = bytesCompleted;
            _bytesTotal = bytesTotal;
            _state = state;
        }
    }

    public class DeploymentDownloadException : Exception
    {
        public DeploymentDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class InvalidDeploymentException : Exception
    {
        public InvalidDeploymentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class TrustNotGrantedException : Exception
    {
    }
}

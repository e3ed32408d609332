/*
 * Appends timestamped entries to a text file, deletes it, or reads it back whole, swallowing every
 * I/O error so logging never throws to the caller.
 */
using System;
using System.IO;

namespace ClientDeployment.Library
{
    [Serializable]
    public class DeploymentLog
    {
        #region Attributes
        private string _arquivo = string.Empty;
        #endregion

        #region Properties
        public string Arquivo
        {
            get { return _arquivo; }
        }
        #endregion

        #region Constructor
        public DeploymentLog(string arquivo)
        {
            _arquivo = arquivo;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the file in append mode on each call, creating it if missing, and writes a
        /// dd/MM/yyyy HH:mm:ss local timestamp and the message on separate lines. Failures are
        /// silently dropped.
        /// </summary>
        public void Write(string message)
        {
            try
            {
                using (StreamWriter sW = new StreamWriter(_arquivo, true))
                {
                    sW.WriteLine(string.Format("{0}\r\n{1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), message));
                    sW.Flush();
                    sW.Close();
                }
            }
            catch
            { } // Não faz nada
        }

        /// <summary>
        /// Removes the whole file, so the next Write starts a new one.
        /// </summary>
        public void Clear()
        {
            try
            {
                File.Delete(_arquivo);
            }
            catch
            { } // Não faz nada
        }

        /// <summary>
        /// Returns the full file text, or an empty string when the file cannot be read; the true
        /// argument lets the reader detect the encoding from a byte order mark.
        /// </summary>
        public override string ToString()
        {
            string toString = string.Empty;
            try
            {
                using (StreamReader sR = new StreamReader(_arquivo, true))
                {
                    toString = sR.ReadToEnd();
                    sR.Close();
                }
            }
            catch
            { } // Não faz nada

            return toString;
        }
        #endregion
    }
}

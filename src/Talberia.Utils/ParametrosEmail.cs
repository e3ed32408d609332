/*
 * Exposes four e-mail settings from appSettings: the SMTP server, the system address and its
 * password, and the development address. Each get reads the configuration again, and a key that is
 * absent gives null.
 */
using System.Configuration;

namespace Talberia.Utils
{
    /// <summary>
    /// Parâmetros de e-mail lidos do appSettings do programa que usa a biblioteca
    /// </summary>
    public static class ParametrosEmail
    {
        #region Properties
        /// <summary>
        /// Nothing is cached, so a value changed and reloaded with
        /// ConfigurationManager.RefreshSection("appSettings") is seen on the next read.
        /// </summary>
        public static string ServidorSMTPPadrao
        {
            get { return ConfigurationManager.AppSettings["ServidorSMTPPadrao"]; }
        }

        public static string SystemEmailPadrao
        {
            get { return ConfigurationManager.AppSettings["SystemEmailPadrao"]; }
        }

        public static string SystemSenhaPadrao
        {
            get { return ConfigurationManager.AppSettings["SystemSenhaPadrao"]; }
        }

        public static string EmailDesenvolvimentoPadrao
        {
            get { return ConfigurationManager.AppSettings["EmailDesenvolvimentoPadrao"]; }
        }
        #endregion
    }
}

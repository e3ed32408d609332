/*
 * Reads the connection string named Banco and the app settings, turns each command-line argument
 * of the form name:version into a DatabaseInfo with the publication URL and module, and shows a
 * DeploymentForm modally with all of them. The dialog result is then printed to the console by its
 * enum name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Windows.Forms;
using ClientDeployment.Library;

namespace ClientDeployment.Example
{
    /// <summary>
    /// Exemplo: atualiza os bancos passados na linha de comando como nome:versaoExistente
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            NameValueCollection config = ConfigurationManager.AppSettings;
            string connectionString = ConfigurationManager.ConnectionStrings["Banco"].ConnectionString;

            List<DatabaseInfo> bancos = new List<DatabaseInfo>();
            foreach (string arg in args)
            {
                // An argument without a colon leaves banco with one element, so banco[1] throws
                // IndexOutOfRangeException; any text after a second colon is dropped.
                string[] banco = arg.Split(':');
                bancos.Add(new DatabaseInfo(connectionString, banco[0], banco[1], config["UrlPublicacao"], config["Modulo"]));
            }

            DeploymentForm form = new DeploymentForm(
                config["Aplicacao"],
                config["Cliente"],
                config["Cnpj"],
                config["PastaLog"],
                bancos.ToArray(),
                bool.Parse(config["VerificarAplicacao"]),
                bool.Parse(config["VerificarUrlDisponivel"]),
                int.Parse(config["UrlConnectionTimeout"]));
            Console.WriteLine(form.ShowDialog());
        }
    }
}

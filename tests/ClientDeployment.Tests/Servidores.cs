using System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientDeployment.Tests
{
    /// <summary>
    /// The stand-ins that stubs/start runs on this machine.
    /// </summary>
    public static class Servidores
    {
        public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=master;User ID=sa;Password=sa";

        public static object Executar(string banco, string sql)
        {
            using (SqlConnection conexao = new SqlConnection(ConnectionString.Replace("master", banco)))
            {
                conexao.Open();
                using (SqlCommand comando = new SqlCommand(sql, conexao))
                {
                    return comando.ExecuteScalar();
                }
            }
        }

        public static void RecriarBanco(string banco, bool criar)
        {
            Executar("master", "DROP DATABASE IF EXISTS " + banco + " WITH (FORCE)");
            if (criar)
                Executar("master", "CREATE DATABASE " + banco);
        }
    }
}

// Stand-in for SQL Server: a TDS 7.4 endpoint on 127.0.0.1 that hands each batch to PostgreSQL
// through Npgsql. A SQL Server database is a PostgreSQL database, master.dbo.sysdatabases is a view
// in the database master, and a batch that is only "USE name" switches the session's database.
// Use: SqlServer <port> <PostgreSQL connection string>
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int porta = int.Parse(args[0]);
            string conexaoPostgres = args[1];
            PrepararMaster(conexaoPostgres);

            TcpListener listener = new TcpListener(IPAddress.Loopback, porta);
            listener.Start();
            Console.WriteLine("SQL Server (TDS) em 127.0.0.1:{0}", porta);
            while (true)
            {
                Sessao sessao = new Sessao(listener.AcceptTcpClient(), conexaoPostgres);
                Thread thread = new Thread(sessao.Executar);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private static void PrepararMaster(string conexaoPostgres)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(conexaoPostgres);
            builder.Database = "postgres";
            using (NpgsqlConnection conexao = new NpgsqlConnection(builder.ConnectionString))
            {
                conexao.Open();
                NpgsqlCommand comando = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @nome", conexao);
                comando.Parameters.AddWithValue("nome", "master");
                if ((long)comando.ExecuteScalar() == 0)
                    new NpgsqlCommand("CREATE DATABASE master", conexao).ExecuteNonQuery();
            }

            builder.Database = "master";
            using (NpgsqlConnection conexao = new NpgsqlConnection(builder.ConnectionString))
            {
                conexao.Open();
                new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS dbo; " +
                    "CREATE OR REPLACE VIEW dbo.sysdatabases AS SELECT datname::text AS name FROM pg_database WHERE NOT datistemplate", conexao).ExecuteNonQuery();
            }
        }
    }
}

// Stand-in for SQL Server: one TDS session (PRELOGIN, LOGIN7, SQL batch, transaction manager
// requests), with its own PostgreSQL connections, one for each database it has used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServer
{
    public class Sessao
    {
        #region Attributes
        private static readonly Regex UseBanco = new Regex(@"^\s*(--[^\n]*\n\s*)*USE\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _cliente;
        private readonly Stream _stream;
        private readonly string _conexaoPostgres;
        private readonly Dictionary<string, NpgsqlConnection> _conexoes = new Dictionary<string, NpgsqlConnection>();
        private readonly Dictionary<string, NpgsqlTransaction> _transacoes = new Dictionary<string, NpgsqlTransaction>();
        private readonly MemoryStream _resposta = new MemoryStream();
        private string _bancoLogin = "master";
        private string _bancoAtual;
        private bool _emTransacao;
        private long _transacaoId;
        private byte _pacoteId;
        #endregion

        #region Constructor
        public Sessao(TcpClient cliente, string conexaoPostgres)
        {
            _cliente = cliente;
            _stream = cliente.GetStream();
            _conexaoPostgres = conexaoPostgres;
        }
        #endregion

        #region Public Methods
        public void Executar()
        {
            try
            {
                byte tipo, status;
                byte[] mensagem;
                while ((mensagem = LerMensagem(out tipo, out status)) != null)
                {
                    if (tipo == 0x12)
                        PreLogin();
                    else if (tipo == 0x10)
                        Login(mensagem);
                    else
                    {
                        // reset flag of a pooled connection: back to the login database
                        if ((status & 0x18) != 0)
                            Resetar((status & 0x08) != 0);
                        // Only SQL batches, transaction manager requests and attention are
                        // handled. Any other packet type, RPC calls included, gets just an empty
                        // reply packet, whereas SQL Server would execute the call.
                        if (tipo == 0x01)
                            Lote(Encoding.Unicode.GetString(mensagem, BitConverter.ToInt32(mensagem, 0), mensagem.Length - BitConverter.ToInt32(mensagem, 0)));
                        else if (tipo == 0x0E)
                            Transacao(mensagem, BitConverter.ToInt32(mensagem, 0));
                        else if (tipo == 0x06)
                            Done(0x20, 0);
                    }
                    Enviar();
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException))
                    Console.WriteLine(ex);
            }
            finally
            {
                foreach (NpgsqlConnection conexao in _conexoes.Values)
                    conexao.Dispose();
                _cliente.Close();
            }
        }
        #endregion

        #region Messages
        private void PreLogin()
        {
            // VERSION 15.0, ENCRYPTION not supported, INSTOPT ok, MARS off
            Escrever(0x00, 0x00, 21, 0x00, 6, 0x01, 0x00, 27, 0x00, 1, 0x02, 0x00, 28, 0x00, 1, 0x04, 0x00, 29, 0x00, 1, 0xFF,
                15, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00);
        }

        /// <summary>
        /// The user name and password in LOGIN7 are never read, so any credentials are accepted,
        /// unlike SQL Server; only whether the database opens decides success.
        /// </summary>
        private void Login(byte[] mensagem)
        {
            int inicio = BitConverter.ToUInt16(mensagem, 68);
            int tamanho = BitConverter.ToUInt16(mensagem, 70);
            if (tamanho > 0)
                _bancoLogin = Encoding.Unicode.GetString(mensagem, inicio, tamanho * 2).ToLowerInvariant();
            try
            {
                Conexao(_bancoLogin);
            }
            catch (Exception ex)
            {
                Erro(4060, string.Format("Cannot open database \"{0}\" requested by the login. {1}", _bancoLogin, ex.Message));
                Done(0x02, 0);
                return;
            }
            _bancoAtual = _bancoLogin;

            Escrever(0xAD);
            EscreverUInt16(10 + 2 * "Microsoft SQL Server".Length);
            Escrever(0x01, 0x74, 0x00, 0x00, 0x04);
            EscreverBVarchar("Microsoft SQL Server");
            Escrever(15, 0, 0, 0);
            EnvChangeBanco(_bancoLogin, string.Empty);
            Escrever(0xE3, 8, 0, 7, 5);
            Escrever(Collation);
            Escrever(0);
            Done(0, 0);
        }

        private void Lote(string sql)
        {
            // A batch switches database only when it is nothing but USE, after optional line
            // comments. SQL Server also runs USE among other statements, but here such a batch
            // goes to PostgreSQL unchanged.
            Match use = UseBanco.Match(sql);
            if (use.Success)
            {
                Usar(use.Groups[2].Value.ToLowerInvariant());
                return;
            }

            try
            {
                NpgsqlTransaction transacao;
                _transacoes.TryGetValue(_bancoAtual, out transacao);
                using (NpgsqlCommand comando = new NpgsqlCommand(sql, _conexoes[_bancoAtual], transacao))
                using (NpgsqlDataReader leitor = comando.ExecuteReader())
                {
                    do
                    {
                        if (leitor.FieldCount > 0)
                            Resultado(leitor);
                    }
                    while (leitor.NextResult());
                    // One DONE carries the row count of the whole batch, whereas SQL Server sends
                    // one for each statement.
                    Done(leitor.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(leitor.RecordsAffected, 0));
                }
            }
            catch (Exception ex)
            {
                PostgresException erro = ex as PostgresException;
                // Every failure is reported as error 50000 with severity 16, not the number SQL
                // Server would give.
                Erro(50000, erro != null ? erro.MessageText : ex.Message);
                Done(0x02, 0);
            }
        }

        private void Usar(string banco)
        {
            try
            {
                NpgsqlConnection conexao = Conexao(banco);
                if (_emTransacao && !_transacoes.ContainsKey(banco))
                    _transacoes[banco] = conexao.BeginTransaction();
            }
            catch (Exception ex)
            {
                Erro(911, string.Format("Database '{0}' does not exist. {1}", banco, ex.Message));
                Done(0x02, 0);
                return;
            }
            EnvChangeBanco(banco, _bancoAtual);
            _bancoAtual = banco;
            Done(0, 0);
        }

        private void Transacao(byte[] mensagem, int inicio)
        {
            int pedido = BitConverter.ToUInt16(mensagem, inicio);
            try
            {
                if (pedido == 5)
                {
                    _emTransacao = true;
                    _transacoes[_bancoAtual] = _conexoes[_bancoAtual].BeginTransaction();
                    _transacaoId++;
                    Escrever(0xE3, 11, 0, 8, 8);
                    Escrever(BitConverter.GetBytes(_transacaoId));
                    Escrever(0);
                }
                else if (pedido == 7 || pedido == 8)
                {
                    FinalizarTransacao(pedido == 7);
                    Escrever(0xE3, 11, 0, (byte)(pedido == 7 ? 9 : 10), 0, 8);
                    Escrever(BitConverter.GetBytes(_transacaoId));
                }
                Done(0, 0);
            }
            catch (Exception ex)
            {
                Erro(3902, ex.Message);
                Done(0x02, 0);
            }
        }

        private void FinalizarTransacao(bool confirmar)
        {
            try
            {
                foreach (NpgsqlTransaction transacao in _transacoes.Values)
                {
                    if (confirmar)
                        transacao.Commit();
                    else
                        transacao.Rollback();
                }
            }
            finally
            {
                _transacoes.Clear();
                _emTransacao = false;
            }
        }

        /// <summary>
        /// The PostgreSQL connection to the login database stays open, so its session state, such
        /// as temporary tables, survives the reset, unlike SQL Server's connection reset.
        /// </summary>
        private void Resetar(bool desfazerTransacao)
        {
            if (desfazerTransacao && _emTransacao)
                FinalizarTransacao(false);
            _bancoAtual = _bancoLogin;
            if (_emTransacao)
                return;
            foreach (string banco in new List<string>(_conexoes.Keys))
            {
                if (banco != _bancoLogin)
                {
                    _conexoes[banco].Dispose();
                    _conexoes.Remove(banco);
                }
            }
        }
        #endregion

        #region Tokens
        private void Resultado(NpgsqlDataReader leitor)
        {
            // COLMETADATA: every column as NVARCHAR(4000)
            Escrever(0x81);
            EscreverUInt16(leitor.FieldCount);
            for (int i = 0; i < leitor.FieldCount; i++)
            {
                Escrever(0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F);
                Escrever(Collation);
                EscreverBVarchar(leitor.GetName(i));
            }

            long linhas = 0;
            while (leitor.Read())
            {
                Escrever(0xD1);
                for (int i = 0; i < leitor.FieldCount; i++)
                {
                    if (leitor.IsDBNull(i))
                    {
                        EscreverUInt16(0xFFFF);
                        continue;
                    }
                    string valor = Convert.ToString(leitor.GetValue(i), CultureInfo.InvariantCulture);
                    // Values longer than 4000 characters are cut, and every value goes out as its
                    // invariant-culture text, whereas SQL Server sends each column in its own
                    // type.
                    if (valor.Length > 4000)
                        valor = valor.Substring(0, 4000);
                    EscreverUInt16(2 * valor.Length);
                    Escrever(Encoding.Unicode.GetBytes(valor));
                }
                linhas++;
            }
            Done(0x11, linhas);
        }

        private void EnvChangeBanco(string novo, string antigo)
        {
            Escrever(0xE3);
            EscreverUInt16(3 + 2 * (novo.Length + antigo.Length));
            Escrever(1);
            EscreverBVarchar(novo);
            EscreverBVarchar(antigo);
        }

        private void Erro(int numero, string mensagem)
        {
            Escrever(0xAA);
            EscreverUInt16(14 + 2 * mensagem.Length);
            Escrever(BitConverter.GetBytes(numero));
            Escrever(1, 16);
            EscreverUInt16(mensagem.Length);
            Escrever(Encoding.Unicode.GetBytes(mensagem));
            Escrever(0, 0, 1, 0, 0, 0);
        }

        private void Done(int status, long linhas)
        {
            Escrever(0xFD);
            EscreverUInt16(status);
            EscreverUInt16(0);
            Escrever(BitConverter.GetBytes(linhas));
        }
        #endregion

        #region Private Methods
        private NpgsqlConnection Conexao(string banco)
        {
            NpgsqlConnection conexao;
            if (!_conexoes.TryGetValue(banco, out conexao))
            {
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(_conexaoPostgres);
                builder.Database = banco;
                conexao = new NpgsqlConnection(builder.ConnectionString);
                conexao.Open();
                _conexoes[banco] = conexao;
            }
            return conexao;
        }

        private byte[] LerMensagem(out byte tipo, out byte status)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            tipo = 0;
            status = 0;
            bool primeiro = true;
            do
            {
                if (!LerExato(cabecalho))
                    return null;
                if (primeiro)
                {
                    tipo = cabecalho[0];
                    status = cabecalho[1];
                    primeiro = false;
                }
                byte[] dados = new byte[((cabecalho[2] << 8) | cabecalho[3]) - 8];
                if (!LerExato(dados))
                    return null;
                mensagem.Write(dados, 0, dados.Length);
            }
            while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        private bool LerExato(byte[] buffer)
        {
            int lidos = 0;
            while (lidos < buffer.Length)
            {
                int n = _stream.Read(buffer, lidos, buffer.Length - lidos);
                if (n == 0)
                    return false;
                lidos += n;
            }
            return true;
        }

        private void Enviar()
        {
            byte[] dados = _resposta.ToArray();
            int posicao = 0;
            do
            {
                int tamanho = Math.Min(4088, dados.Length - posicao);
                bool ultimo = posicao + tamanho == dados.Length;
                // The SPID bytes of the packet header are always 0, where SQL Server puts the
                // session id.
                _stream.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((tamanho + 8) >> 8), (byte)(tamanho + 8), 0, 0, _pacoteId++, 0 }, 0, 8);
                _stream.Write(dados, posicao, tamanho);
                posicao += tamanho;
            }
            while (posicao < dados.Length);
            _resposta.SetLength(0);
        }

        private void Escrever(params byte[] bytes)
        {
            _resposta.Write(bytes, 0, bytes.Length);
        }

        private void EscreverUInt16(int valor)
        {
            Escrever((byte)valor, (byte)(valor >> 8));
        }

        private void EscreverBVarchar(string texto)
        {
            Escrever((byte)texto.Length);
            Escrever(Encoding.Unicode.GetBytes(texto));
        }
        #endregion
    }
}

/*
 * Runs DisponibilidadeManager against the publishing site and reads the availability it reports.
 * Verificar sets CLICKONCE_UPDATE_LOCATION, which the manager reads, starts the check, waits for
 * VerificacaoCompleted and clears the variable again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ClientDeployment.Library.Core;
using Xunit;

namespace ClientDeployment.Tests
{
    public class DisponibilidadeManagerTest
    {
        private static bool Verificar(string updateLocation, int connectionTimeout = 5000)
        {
            Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", updateLocation);
            try
            {
                DisponibilidadeManager manager = new DisponibilidadeManager();
                manager.ConnectionTimeout = connectionTimeout;
                // Stays null until VerificacaoCompleted fires; the spin below waits up to 10
                // seconds for it.
                bool? disponivel = null;
                manager.VerificacaoCompleted += delegate(DisponibilidadeManager sender, DisponibilidadeManager.VerificacaoCompletedEventArgs e) { disponivel = e.Disponivel; };
                manager.Start();
                Assert.True(SpinWait.SpinUntil(() => disponivel.HasValue, 10000));
                return disponivel.Value;
            }
            finally
            {
                Environment.SetEnvironmentVariable("CLICKONCE_UPDATE_LOCATION", null);
            }
        }

        [Fact]
        public void AvailableOnlyWhenUpdateLocationAnswers200()
        {
            Assert.True(Verificar(Servidores.Manifesto("disponivel.application", new Version(1, 0))));
            // A missing file and an unset variable must both read as unavailable rather than
            // throw.
            Assert.False(Verificar(Servidores.UrlPublicacao + "/inexistente.application"));
            Assert.False(Verificar(null));
        }

        [Fact]
        public void TimeoutOfZeroGivesUpAtOnce()
        {
            // a server that takes the connection and never answers, so no answer can come before the wait
            TcpListener mudo = new TcpListener(IPAddress.Loopback, 0);
            mudo.Start();
            try
            {
                // A zero timeout must report unavailable instead of waiting for a reply that never
                // comes.
                Assert.False(Verificar("http://127.0.0.1:" + ((IPEndPoint)mudo.LocalEndpoint).Port + "/mudo.application", 0));
            }
            finally
            {
                mudo.Stop();
            }
        }
    }
}

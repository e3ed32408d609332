/*
 * Checks that DeploymentLog gathers written messages in ToString, and that Clear deletes its file
 * and empties the text.
 */
using System.IO;
using ClientDeployment.Library;
using Xunit;

namespace ClientDeployment.Tests
{
    public class DeploymentLogTest
    {
        [Fact]
        public void WriteToStringClear()
        {
            // Path.GetTempFileName creates an empty file, so the log starts on a file that already
            // exists.
            DeploymentLog log = new DeploymentLog(Path.GetTempFileName());

            log.Write("primeira mensagem");
            log.Write("segunda mensagem");
            string texto = log.ToString();
            Assert.Contains("primeira mensagem", texto);
            Assert.Contains("segunda mensagem", texto);

            log.Clear();
            Assert.False(File.Exists(log.Arquivo));
            Assert.Equal(string.Empty, log.ToString());
        }
    }
}

using System.Text;
using System.Threading;
using ClientDeployment.Library.Core;
using Xunit;

namespace ClientDeployment.Tests
{
    public class QueryManagerTest
    {
        [Fact]
        public void GetListSplitsScriptIntoGoBatches()
        {
            QueryManager queryManager = new QueryManager();
            ManualResetEvent concluido = new ManualResetEvent(false);
            queryManager.GetListCompleted += delegate { concluido.Set(); };
            queryManager.File = Encoding.UTF8.GetBytes(
                "-- Script File '1.0.0.sql'\r\nCREATE TABLE a (id int)\r\nGO\r\n go \r\nGO 5\r\n" +
                "-- Script File '1.0.1.sql'\nINSERT INTO a VALUES (1)\ngo\nSELECT 1");

            queryManager.StartGetList();

            Assert.True(concluido.WaitOne(5000));
            Assert.True(queryManager.IsGetListConcluded);
            Assert.Equal(2, queryManager.TotalQueries);
            Assert.Equal("-- Script File '1.0.0.sql'\r\nCREATE TABLE a (id int)", queryManager.Queries[0]);
            Assert.Equal("GO 5\r\n-- Script File '1.0.1.sql'\r\nINSERT INTO a VALUES (1)", queryManager.Queries[1]);
        }
    }
}

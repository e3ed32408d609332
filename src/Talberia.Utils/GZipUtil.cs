/*
 * Decompresses a whole gzip byte array in memory and returns the plain bytes; input that is not
 * valid gzip makes the copy throw InvalidDataException.
 */
using System.IO;
using System.IO.Compression;

namespace Talberia.Utils
{
    public static class GZipUtil
    {
        #region Public Methods
        public static byte[] Decompress(byte[] arquivo)
        {
            using (GZipStream gZip = new GZipStream(new MemoryStream(arquivo), CompressionMode.Decompress))
            using (MemoryStream descompactado = new MemoryStream())
            {
                gZip.CopyTo(descompactado);
                return descompactado.ToArray();
            }
        }
        #endregion
    }
}

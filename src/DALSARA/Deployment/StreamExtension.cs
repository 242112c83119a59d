/*
 * Copies everything remaining in one stream to another through a 16 KB buffer, looping until Read
 * returns 0; stream positions are not reset and the output is not flushed.
 */
using System.IO;

namespace DALSARA.Deployment
{
    public static class StreamExtension
    {
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[16*1024];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}

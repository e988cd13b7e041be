/*
 * Buffers each response body in memory so the downstream pipeline writes to a MemoryStream instead
 * of the real body stream. When the pipeline returns, the buffered size becomes the Content-Length
 * header, and the bytes are copied to the original stream. Headers are sent during that copy,
 * which lets the OnStarting callback report the length.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TORDALIN.Local.Web.Base
{
    /// <summary>
    /// Chunked<br />
    /// https://stackoverflow.com/questions/54048196/chunked-transfer-encoding-in-http-2-and-kestrel
    /// </summary>
    public class DeChunkerMiddleware
    {
        private readonly RequestDelegate _next;

        public DeChunkerMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// DeChunk MiddleWare
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task InvokeAsync(HttpContext context)
        {
            using (var responseBody = new MemoryStream())
            {
                var originalBodyStream = context.Response.Body;
                context.Response.Body = responseBody;

                long? length = null;
                // The callback captures the local length by reference, so it sees the value
                // assigned after the pipeline returns.
                context.Response.OnStarting(() =>
                {
                    context.Response.Headers.ContentLength = length;
                    return Task.CompletedTask;
                });

                try
                {
                    await _next.Invoke(context);

                    length = context.Response.Body.Length;
                    // Rewinds the buffer so the copy starts at the first byte; without it nothing
                    // would be copied.
                    context.Response.Body.Seek(0, SeekOrigin.Begin);
                    await responseBody.CopyToAsync(originalBodyStream);
                }
                finally
                {
                    // Restores the real stream for outer middleware, even when the pipeline
                    // throws.
                    context.Response.Body = originalBodyStream;
                }
            }
        }
    }

}

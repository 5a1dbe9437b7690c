/*
 * Exercises the helper library's REST, distance, property-path, JSON and PDF calls against real
 * inputs. The REST tests start a loopback HttpListener on a port that FreePort found unused and
 * point RestHelperCore at it. Echo answers every request with a JSON copy of its method, path and
 * body, so each assertion reads, from the deserialised Reply, exactly what the client sent. Echo
 * can also record each request's content type in a shared list; the test uses it to count requests
 * and to see the upload's multipart type. The other tests call the helpers directly with known
 * inputs and check the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalveNix.FXCore.Helper;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // The public calls of the helper library (001), each as 002 uses it.
    public class HelperLibraryTests
    {
        /// <summary>
        /// Shape of Echo's JSON answer; the REST calls deserialise into it so a test can read back
        /// what the server received.
        /// </summary>
        public class Reply
        {
            public string Method { get; set; }
            public string Path { get; set; }
            public string Body { get; set; }
        }

        /// <summary>
        /// Request body for the POST calls; its PascalCase property names let the tests tell a
        /// camelCase JSON body apart from the form body, which keeps the names as declared.
        /// </summary>
        public class Login
        {
            public string UserEmail { get; set; }
            public string UserPassword { get; set; }
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port; the listener is stopped at once so
        /// that Echo, or a later retry, can bind that same port.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A loopback server that echoes each request back as JSON: method, path and body; with the
        // query "status=N" it answers that status.
        static HttpListener Echo(int port, List<string> contentTypes = null)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The accept loop runs in the background and ends when GetContextAsync throws, which
            // happens once the test's using block stops and disposes the listener.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    // The whole body is read before the reply is built, so POST, form and
                    // multipart payloads come back verbatim in Body.
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // Null when no list was passed; otherwise one entry per request, in arrival
                    // order.
                    contentTypes?.Add(ctx.Request.ContentType);
                    var json = new JObject { ["Method"] = ctx.Request.HttpMethod, ["Path"] = ctx.Request.Url.PathAndQuery, ["Body"] = body }.ToString();
                    var bytes = Encoding.UTF8.GetBytes(json);
                    // Status defaults to 200; a path such as "Login?status=500" makes the reply a
                    // 500 that still carries the echo body.
                    ctx.Response.StatusCode = int.Parse(ctx.Request.QueryString["status"] ?? "200");
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it; until then the client keeps waiting.
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public async Task RestHelperSendsEachKindOfRequest()
        {
            var port = FreePort();
            var types = new List<string>();
            using var listener = Echo(port, types);
            // The base URL ends in /api, so relative paths are appended under it:
            // "ListOS?userId=7" arrives as "/api/ListOS?userId=7".
            var rest = new RestHelperCore($"http://127.0.0.1:{port}/api");

            var get = await rest.Get<Reply>("ListOS?userId=7");
            Assert.Equal("GET", get.Method);
            Assert.Equal("/api/ListOS?userId=7", get.Path);

            var post = await rest.Post<Reply, Login>("Login", new Login { UserEmail = "a@b.c", UserPassword = "x" });
            // Post serialises the body as JSON with camelCase property names.
            Assert.Equal("{\"userEmail\":\"a@b.c\",\"userPassword\":\"x\"}", post.Body);

            var form = await rest.PostForm<Reply, Login>("Login", new Login { UserEmail = "a@b.c", UserPassword = "x" });
            // PostForm's body, as asserted, keeps the property names exactly as declared.
            Assert.Equal("{\"UserEmail\":\"a@b.c\",\"UserPassword\":\"x\"}", form.Body);

            var upload = await rest.Upload<Reply>("SaveAttachment", Encoding.UTF8.GetBytes("PNGDATA"), "foto.png", new Dictionary<string, string> { ["SchedulingId"] = "12" });
            // Requests here run one after another, so the last recorded content type belongs to
            // the upload.
            Assert.StartsWith("multipart/form-data", types.Last());
            Assert.Contains("name=File; filename=foto.png", upload.Body);
            Assert.Contains("PNGDATA", upload.Body);
            Assert.Contains("name=SchedulingId", upload.Body);

            // GetFile returns raw bytes; here they are Echo's JSON, so the request path can be
            // found in the decoded text.
            var file = await rest.GetFile("manuais/guia.pdf");
            Assert.Contains("/api/manuais/guia.pdf", Encoding.UTF8.GetString(file));

            // An error status is a failure, not a reply or a file, and the POST is sent only once.
            var sent = types.Count;
            await Assert.ThrowsAsync<HttpRequestException>(() => rest.Post<Reply, Login>("Login?status=500", new Login { UserEmail = "a@b.c" }));
            // Exactly one new content-type entry shows the failing POST reached the server once
            // and was not retried.
            Assert.Equal(sent + 1, types.Count);
            await Assert.ThrowsAsync<HttpRequestException>(() => rest.GetFile("manuais/falta.pdf?status=404"));
        }

        [Fact]
        public async Task RestHelperRetriesWhenTheServerIsNotUpYet()
        {
            var port = FreePort();
            // No /api suffix here, so the echoed path is "/ListStatus".
            var rest = new RestHelperCore($"http://127.0.0.1:{port}");
            // The first attempt finds nothing listening (HttpRequestException); the server comes
            // up before the retry, one second later.
            var call = rest.Get<Reply>("ListStatus");
            // 300 ms is well inside the one-second wait before the retry, so the listener is up by
            // then.
            await Task.Delay(300);
            using var listener = Echo(port);
            // The call began before any listener existed; awaiting it now yields the echo of the
            // retried request.
            var reply = await call;
            Assert.Equal("/ListStatus", reply.Path);
        }

        [Fact]
        public void DistanceComesInTheUnitAsked()
        {
            var saoPaulo = new Position(-23.5505, -46.6333);
            var rio = new Position(-22.9068, -43.1729);
            var math = new MathHelperCore();
            // The expected span brackets about 358 km; the mile range is the same distance, since
            // 358 / 1.609 ≈ 222.
            Assert.InRange(math.Distance(saoPaulo, rio, DistanceType.kilometros).Value, 355, 362);
            Assert.InRange(math.Distance(saoPaulo, rio, DistanceType.milhas).Value, 220, 225);
            // A missing position yields null rather than a distance.
            Assert.Null(math.Distance(null, rio, DistanceType.kilometros));
        }

        [Fact]
        public void PropertyHelperFollowsSelectorsAndPaths()
        {
            // A selector that names a property returns that property's PropertyInfo.
            Assert.Equal("UserEmail", PropertyHelperCore<Login>.GetProperty(l => l.UserEmail).Name);
            // A selector that computes a value instead of naming a property is rejected.
            Assert.Throws<InvalidOperationException>(() => PropertyHelperCore<Login>.GetProperty(l => l.UserEmail.Length + 1));
            // A dotted path is followed segment by segment: UserEmail is a string and its Length
            // is an int.
            Assert.Equal(typeof(int), PropertyHelperCore.GetNestedPropertyType(typeof(Login), "UserEmail.Length"));
            // An unknown segment yields null instead of an exception.
            Assert.Null(PropertyHelperCore.GetNestedPropertyType(typeof(Login), "UserEmail.Nothing"));
        }

        [Fact]
        public void JsonHelperTellsJsonFromText()
        {
            Assert.True(JsonHelperCore.IsJsonFormat("{\"Success\":true}"));
            // Plain message text, such as a server might send in place of JSON, is not treated as
            // JSON.
            Assert.False(JsonHelperCore.IsJsonFormat("Usuário ou senha inválidos"));
        }

        [Fact]
        public void PdfSavedFromBase64ReadsBackItsWords()
        {
            // A two-page PDF is built in memory with PdfPig, so the test needs no fixture file.
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            page.AddText("Manual do equipamento", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText("Limpeza semanal", 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            // A unique temp folder per run; it ends with a separator because the saved file's path
            // is later formed by plain concatenation.
            var folder = Path.Combine(Path.GetTempPath(), "jalvenix-pdf-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);

            // The PDF goes in as Base64 text, together with a file name and the folder it is
            // written to.
            PDFHelperCore.SavePDFBase64(Convert.ToBase64String(builder.Build()), "manual.pdf", folder);

            // Words come back one by one, in page order: the first page's three words, then the
            // second page's two.
            Assert.Equal(new[] { "Manual", "do", "equipamento", "Limpeza", "semanal" }, PDFHelperCore.ExtractTextFromPDF(folder + "manual.pdf"));
        }
    }
}

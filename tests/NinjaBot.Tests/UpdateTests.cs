/*
 * Copies the bot's build output into a temporary directory and runs it there, with HTTPS_PROXY
 * aimed at a local listener and SSL_CERT_FILE at a freshly made CA. Serve answers exactly one
 * CONNECT tunnel, performs the TLS handshake with a leaf certificate signed by that CA, and
 * returns a random body. After !update the test checks the two request lines it saw, waits for the
 * process to exit, and compares the files left behind: the old build under old/ and the new bytes
 * in place. ReadHead reads one header block at a time so the tunnel's TLS bytes stay on the
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NinjaBot.Tests
{
    /// <summary>
    /// Runs a copy of the bot's build output against its own stand-in; the download from the update
    /// URL goes through a CONNECT proxy that ends TLS for updates.example with a test CA's certificate.
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public async Task UpdateReplacesTheBuildAndRestarts()
        {
            // A private copy is used because the update rewrites files in the directory the bot
            // runs from.
            var dir = Directory.CreateTempSubdirectory("ninja-bot-").FullName;
            foreach (var file in Directory.GetFiles(BotFixture.BuildOutput, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(dir, Path.GetRelativePath(BotFixture.BuildOutput, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var oldBuild = File.ReadAllBytes(Path.Combine(dir, "Ninja Bot.dll"));
            // A fresh Guid makes the new bytes differ from every file in the build, so the final
            // comparison can only pass if the download was written.
            var newBuild = Encoding.UTF8.GetBytes("new build " + Guid.NewGuid());

            using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var caRequest = new CertificateRequest("CN=Test CA", caKey, HashAlgorithmName.SHA256);
            // Marks the certificate as a CA, with no path-length limit and the extension critical,
            // so it can sign the leaf below.
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=updates.example", key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("updates.example");
            request.CertificateExtensions.Add(names.Build());
            // The leaf is valid for one hour either side of now, with serial 01 02 03 04;
            // CopyWithPrivateKey attaches the key, because SslStream needs a private key to
            // authenticate as a server.
            using var certificate = request.Create(ca, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), new byte[] { 1, 2, 3, 4 }).CopyWithPrivateKey(key);
            File.WriteAllText(Path.Combine(dir, "test-ca.pem"), ca.ExportCertificatePem());

            // Port 0 lets the system pick a free port, and LocalEndpoint then carries that port
            // into HTTPS_PROXY.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Serve starts waiting for a connection before the bot is launched, so the bot's
            // CONNECT is accepted whenever it comes.
            var served = Serve(proxy, certificate, newBuild);
            var run = new BotFixture { WorkingDirectory = dir };
            run.Variables["HTTPS_PROXY"] = "http://" + proxy.LocalEndpoint;
            run.Variables["SSL_CERT_FILE"] = Path.Combine(dir, "test-ca.pem");
            await run.InitializeAsync();
            try
            {
                await run.Step("Tsunade", "!update", "DM to Tsunade NinjaBot: Updated");
                // Serve completes only after the body is sent, and its result joins the first line
                // of each request.
                Assert.Equal("CONNECT updates.example:443 HTTP/1.1 | GET /releases/Ninja%20Bot.exe?raw=true HTTP/1.1", await served);
                // The restart is observed as the process exiting; the token cancels the wait after
                // 30 s.
                await run.Process.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
                // The bytes that were in Ninja Bot.dll are expected under old/Ninja Bot.exe, and
                // the downloaded bytes in Ninja Bot.dll.
                Assert.Equal(oldBuild, File.ReadAllBytes(Path.Combine(dir, "old", "Ninja Bot.exe")));
                Assert.Equal(newBuild, File.ReadAllBytes(Path.Combine(dir, "Ninja Bot.dll")));
            }
            finally
            {
                // The bot is disposed before the directory is deleted, because its files live
                // there.
                await run.DisposeAsync();
                proxy.Stop();
                Directory.Delete(dir, true);
            }
        }

        static async Task<string> Serve(TcpListener proxy, X509Certificate2 certificate, byte[] body)
        {
            using var client = await proxy.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var connect = await ReadHead(stream);
            // After the 200 the same TCP stream carries the client's TLS handshake, which
            // SslStream then answers.
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            using var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(certificate);
            var get = await ReadHead(tls);
            // Content-Length and Connection: close let the client know where the body ends.
            await tls.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
            await tls.WriteAsync(body);
            return connect.Split("\r\n")[0] + " | " + get.Split("\r\n")[0];
        }

        static async Task<string> ReadHead(Stream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n") && await stream.ReadAsync(one) == 1) head.Add(one[0]);
            return Encoding.ASCII.GetString(head.ToArray());
        }
    }
}

/*
 * Exercises the running gateway end to end: the Host fixture starts the server, echoes and queues
 * every request sent to port 8081, and gathers the server's standard error into Errors. Each test
 * posts the shared request.xml with one substring replaced, then checks the reply and the queued
 * requests in arrival order.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text;
using Xunit;

// Runs ./start; port 8081 stands in for the demo service, ReplyTo and FaultTo, answering what it was given.
public class Host : IDisposable {
	public static readonly BlockingCollection<string> Received = new BlockingCollection<string>();
	public static string Errors = "";
	private readonly Process m_start = Process.Start(new ProcessStartInfo(AppContext.BaseDirectory + "../../../../start") { RedirectStandardError = true });

	public Host() {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:8081/");
		listener.Start();
		Task.Run(() => {
			while (true) {
				HttpListenerContext context = listener.GetContext();
				// The echo is the path and query, a space, then the body; e.g. "order 42" posted
				// to /?username=alice gives "/?username=alice order 42".
				string given = context.Request.Url.PathAndQuery + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
				Received.Add(given);
				context.Response.Close(Encoding.UTF8.GetBytes(given), false);
			}
		});
		m_start.ErrorDataReceived += (sender, e) => Errors += e.Data;
		m_start.BeginErrorReadLine();
		// Polls the WSDL once a second for up to 300 tries; a failed or non-success request counts
		// as not ready, and the constructor returns even if the server never answers.
		for (int i = 0; i < 300 && !new HttpClient().GetAsync("http://localhost:8080/GPGateway.asmx?wsdl").ContinueWith(t => t.IsCompletedSuccessfully && t.Result.IsSuccessStatusCode).Result; i++)
			Thread.Sleep(1000);
	}

	public void Dispose() {
		m_start.Kill(true);
	}
}

public class GatewayTests : IClassFixture<Host> {
	private static string Post(string text, string replacement) {
		StringContent request = new StringContent(File.ReadAllText(AppContext.BaseDirectory + "../../../../../shared/request.xml").Replace(text, replacement), Encoding.UTF8, "text/xml");
		request.Headers.Add("SOAPAction", "\"http://GPGW.example/GPGateway/ProcessMessage\"");
		return new HttpClient().PostAsync("http://localhost:8080/GPGateway.asmx", request).Result.Content.ReadAsStringAsync().Result;
	}

	private static void Posted(string given) {
		// Waits up to ten seconds for the next echoed request; on timeout Take throws
		// OperationCanceledException, failing the test.
		Assert.Equal(given, Host.Received.Take(new CancellationTokenSource(10000).Token));
	}

	[Fact]
	public void RoutesAndPostsTheAnswerToReplyTo() {
		Assert.Contains(">/?username=alice order 42<", Post("demo", "demo"));
		Posted("/?username=alice order 42");
		Posted("/reply /?username=alice order 42");
	}

	[Fact]
	public void AnswersGE09OrASecurityErrorPostsItToFaultToAndTracesIt() {
		Assert.Contains("GE09: Invalid Target Domain Service", Post("demo", "other"));
		Posted("/fault GE09: Invalid Target Domain Service");
		// Renaming the UsernameToken elements leaves no token for the context to read, so the
		// gateway sees no username.
		Assert.Contains("No security credentials were included", Post("UsernameToken", "Other"));
		Posted("/fault No security credentials were included in call to Gateway");
		Assert.True(SpinWait.SpinUntil(() => Host.Errors.Contains("No security credentials were included"), 10000));
	}

	[Fact]
	public void AnswersGE10WithoutMessageID() {
		// Renaming MessageID hides the header, so the context's MessageID stays null.
		Assert.Contains("GE10: Invalid SOAP Message", Post("MessageID", "Other"));
		Posted("/fault GE10: Invalid SOAP Message");
	}
}

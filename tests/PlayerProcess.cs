using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

// Runs the example player as a child process in its own folder, feeds it commands and reads what
// it prints; Dispose stops it.
public sealed class PlayerProcess : IDisposable
{
	readonly Process p;
	readonly StringBuilder output = new StringBuilder();
	readonly StringBuilder log = new StringBuilder();
	public readonly string Dir = Directory.CreateTempSubdirectory("snake").FullName;

	public PlayerProcess()
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"");
		psi.RedirectStandardInput = psi.RedirectStandardOutput = psi.RedirectStandardError = true;
		psi.WorkingDirectory = Dir;
		p = Process.Start(psi);
		p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		p.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		p.BeginOutputReadLine();
		p.BeginErrorReadLine();
	}

	public string Output { get { lock (output) return output.ToString(); } }
	public string Log { get { lock (log) return log.ToString(); } }
	public bool Exited { get { return p.WaitForExit(0); } }

	public void Send(params string[] lines)
	{
		foreach (string line in lines) p.StandardInput.WriteLine(line);
		p.StandardInput.Flush();
	}

	// Sends show after the given commands and returns what it printed.
	public string Show(params string[] before)
	{
		int from = Output.Length;
		Send(before);
		Send("show");
		string shown = string.Empty;
		waitUntil(() => (shown = Output.Substring(from)).Contains("\nfood ") || shown.StartsWith("food "), 60);
		return shown;
	}

	// True once the standard output or the log holds the text.
	public bool WaitFor(string text, double seconds)
	{
		return waitUntil(() => Output.Contains(text) || Log.Contains(text), seconds);
	}

	static bool waitUntil(Func<bool> done, double seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!done()) {
			if (DateTime.Now > end) return false;
			Thread.Sleep(50);
		}
		return true;
	}

	public void Dispose()
	{
		try {
			p.Kill(true);
			p.WaitForExit();
		} catch (InvalidOperationException) {
		}
		p.Dispose();
		try {
			Directory.Delete(Dir, true);
		} catch (IOException) {
		}
	}
}

using System.Diagnostics;
using System.IO.Pipes;
using Rebex.SftpServer.Cli;

namespace Rebex.PsLaunch.Launcher;

/// <summary>
/// Starts --exec in --working-directory with its input read from the named pipe --pipe-stdin and
/// its output (standard output and error) written to --pipe-stdout. The pipes are the caller's;
/// the launcher connects to them. --pipe-manage is the control pipe: the program is ended when the
/// caller closes it, and the launcher closes it when the program exits, with the program's exit code.
/// --cols and --rows give the program its terminal size (COLUMNS and LINES).
/// </summary>
internal static class Program
{
    public static int Main(string[] args)
    {
        var options = VerbParser.Parse<CliOptions>(new[] { typeof(CliOptions) }, args, "pslaunch");
        if (options == null)
            return 1;

        using var manage = Connect(options.ManagePipeName!);
        using var stdin = Connect(options.StdinPipeName!);
        using var stdout = Connect(options.StdoutPipeName!);

        var startInfo = new ProcessStartInfo("/bin/sh")
        {
            WorkingDirectory = options.WorkingDirectory ?? "",
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        startInfo.ArgumentList.Add("-c");
        startInfo.ArgumentList.Add(options.Exec!);
        if (options.Cols > 0)
            startInfo.Environment["COLUMNS"] = options.Cols.ToString();
        if (options.Rows > 0)
            startInfo.Environment["LINES"] = options.Rows.ToString();

        using var process = Process.Start(startInfo)!;
        var input = CopyAndClose(stdin, process.StandardInput.BaseStream);
        var output = Task.WhenAll(
            process.StandardOutput.BaseStream.CopyToAsync(stdout),
            process.StandardError.BaseStream.CopyToAsync(stdout));
        _ = WaitForCloseAsync(manage).ContinueWith(_ => { if (!process.HasExited) process.Kill(true); });

        process.WaitForExit();
        output.Wait();
        stdout.Flush();
        return process.ExitCode;
    }

    private static NamedPipeClientStream Connect(string name)
    {
        var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
        pipe.Connect(TimeSpan.FromSeconds(30));
        return pipe;
    }

    private static async Task CopyAndClose(Stream from, Stream to)
    {
        try
        {
            await from.CopyToAsync(to);
            to.Close();
        }
        catch (IOException)
        {
        }
    }

    /// <summary>Completes when the caller closes the control pipe.</summary>
    private static async Task WaitForCloseAsync(Stream manage)
    {
        var buffer = new byte[256];
        try
        {
            while (await manage.ReadAsync(buffer) > 0)
            {
            }
        }
        catch (IOException)
        {
        }
    }
}

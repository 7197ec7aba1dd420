/*
 * Builds the path of a program placed beside the test assembly and runs it through the mono
 * launcher from that folder. It writes the given input to the program's standard input and returns
 * its exit code, with standard error appended after standard output in the out parameter. A
 * program still running after timeoutMs (60 seconds by default) is killed and reported by
 * TimeoutException.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Trinethra.Tests
{
    /// <summary>Runs one of the suite's programs under Mono, as a user starts it, and returns what it printed.</summary>
    public static class ProgramRunner
    {
        public static string Path(string assemblyFile)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile);
        }

        public static int Run(string assemblyFile, string arguments, out string output, string input = "", int timeoutMs = 60000)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path(assemblyFile) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing the input stream gives the program end-of-file after the given text.
                process.StandardInput.Close();
                // Standard error drains in the background while standard output is read to its
                // end, so output filling either pipe cannot stall the program.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException(assemblyFile + " did not finish");
                }
                output += error.Result;
                return process.ExitCode;
            }
        }
    }
}

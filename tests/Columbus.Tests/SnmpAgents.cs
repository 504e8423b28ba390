/*
 * Starts two snmpd agents, one for each config file, as a shared xUnit fixture and stops them when
 * disposed. Each agent gets its own temporary persistent folder, and the constructor blocks until
 * the agent prints its version line. Dispose kills any agent still running and deletes its folder.
 */
using System.Diagnostics;

namespace Columbus.Tests;

/// <summary>
/// Runs Debian's snmpd twice, on 127.0.0.1:161 and 127.0.0.2:161, from snmpd1.conf and snmpd2.conf.
/// </summary>
public sealed class SnmpAgents : IDisposable
{
    /// <summary>
    /// Each agent is stored with its folder so Dispose can remove both together.
    /// </summary>
    private readonly List<(Process Process, string Dir)> _agents = new();

    public SnmpAgents()
    {
        foreach (var config in new[] { "snmpd1.conf", "snmpd2.conf" })
        {
            // Each agent keeps its users and engine ID in a folder of its own.
            var dir = Directory.CreateTempSubdirectory("snmpd").FullName;
            // The -Lo flag sends snmpd's log to stdout, where the readiness line below is watched
            // for.
            var info = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -C -c {Path.Combine(AppContext.BaseDirectory, config)} -I -smux -m \"\" -Lo")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.Environment["SNMP_PERSISTENT_DIR"] = dir;
            var ready = new TaskCompletionSource();
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("NET-SNMP version") == true) ready.TrySetResult(); };
            // Stderr is still read, but its lines are discarded.
            process.ErrorDataReceived += (_, _) => { };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The agent is recorded before the readiness wait, so it is in the list even if
            // startup then fails.
            _agents.Add((process, dir));
            if (!ready.Task.Wait(TimeSpan.FromSeconds(10)) || process.HasExited)
                throw new InvalidOperationException($"snmpd with {config} did not start (is 161 taken?)");
        }
    }

    public void Dispose()
    {
        foreach (var (process, dir) in _agents)
        {
            if (!process.HasExited)
                process.Kill();
            // Waiting for exit ensures the agent has stopped before its folder is deleted.
            process.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}

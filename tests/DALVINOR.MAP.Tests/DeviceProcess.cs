using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The stand-in device as a process of its own, as the README starts it: commands typed in, the
    /// screens it printed out.
    /// </summary>
    public static class DeviceProcess
    {
        /// <summary>A new user's first run: sign-in, PIN, flight profile, the inbox offer put off and the dashboard's scroll hint tapped away.</summary>
        public static string[] FirstRun(string member = "123456", string password = "Pilot#2026", string decs = "decs1234") => new[]
        {
            "type EmployeeNumber = " + member, "type DalvinorPassword = " + password, "type DecPassword = " + decs, "tap Save",
            "type PinCode = 1234", "type ConfirmPinCode = 1234", "tap Create", "tap Create", "tap Not Now", "tap overlay",
        };

        /// <summary>Runs the device on the folder against the server with these commands; returns the screens.</summary>
        public static string Run(string serverUrl, string deviceFolder, IEnumerable<string> commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DALVINOR.MAP.Device.dll"));
            start.Environment["DALVINOR_SERVER_URL"] = serverUrl;
            start.Environment["DALVINOR_DEVICE_DIR"] = deviceFolder;
            using var device = Process.Start(start);
            var errors = device.StandardError.ReadToEndAsync();
            foreach (var command in commands.Append("quit"))
                device.StandardInput.WriteLine(command);
            var screens = device.StandardOutput.ReadToEnd();
            device.WaitForExit();
            return screens;
        }
    }

    /// <summary>Tests that run the device process on a folder of their own, against a stand-in server of their own.</summary>
    public abstract class DeviceProcessTests : IAsyncLifetime
    {
        protected WebApplication _server;
        protected string _deviceFolder;

        public async Task InitializeAsync()
        {
            _deviceFolder = Directory.CreateTempSubdirectory("device").FullName;
            _server = Server.Program.Build("http://127.0.0.1:0");
            await _server.StartAsync();
        }

        public async Task DisposeAsync() => await _server.DisposeAsync();
    }
}

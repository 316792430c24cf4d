/*
 * Runs the built programs under mono as a user would and reads the current user's registry values
 * they write. It also snapshots the rengauri scheme before each test and restores it afterwards.
 * Tests run one at a time because every test changes the same key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RengaIntegration.Tests
{
    // Запуск собранных программ под mono, как их запускает пользователь
    internal static class Programs
    {
        public const string HANDLER = "RengaProtocolHandler.exe";
        /// <summary>
        /// This is the exact command value registration must write: the quoted handler path, then
        /// the "%1" URL placeholder.
        /// </summary>
        public static readonly string HandlerCommand = $"\"{PathOf(HANDLER)}\" \"%1\"";
        public const string SchemeKey = @"Software\Classes\rengauri";
        public const string CommandKey = SchemeKey + @"\shell\open\command";

        public static string PathOf(string exe) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);

        public static (int ExitCode, string Output) Run(string exe, params string[] args)
        {
            // Every argument, including the program path, is wrapped in double quotes and joined
            // with spaces.
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { PathOf(exe) }.Concat(args).Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Reading all output before waiting keeps a child with a full output pipe from
                // blocking the wait.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        public static string ReadValue(string keyPath, string name = "")
        {
            // An empty name reads the key's default value; a missing key or a non-string value
            // gives null.
            using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                return key?.GetValue(name) as string;
        }
    }

    // Сохраняет схему rengauri в реестре до теста и возвращает её после
    public abstract class RegistryTest : IDisposable
    {
        /// <summary>
        /// Base field initializers run before the derived test's constructor, so the snapshot
        /// precedes its --register call.
        /// </summary>
        private readonly string _description = Programs.ReadValue(Programs.SchemeKey);
        private readonly string _urlProtocol = Programs.ReadValue(Programs.SchemeKey, "URL Protocol");
        private readonly string _command = Programs.ReadValue(Programs.CommandKey);

        public void Dispose()
        {
            // Passing false stops deletion from throwing when the scheme is absent.
            Registry.CurrentUser.DeleteSubKeyTree(Programs.SchemeKey, false);
            // If no command was saved, the scheme stays deleted.
            if (_command == null)
                return;
            using (var key = Registry.CurrentUser.CreateSubKey(Programs.SchemeKey))
            {
                key.SetValue("", _description);
                key.SetValue("URL Protocol", _urlProtocol);
            }
            using (var command = Registry.CurrentUser.CreateSubKey(Programs.CommandKey))
                command.SetValue("", _command);
        }
    }
}

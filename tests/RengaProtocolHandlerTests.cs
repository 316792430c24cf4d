/*
 * Drives the protocol handler under mono with each command-line form. It checks the printed
 * messages, the exit code and the rengauri keys written under the current user.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace RengaIntegration.Tests
{
    public class RengaProtocolHandlerTests : RegistryTest
    {
        private const string REGISTERED = "Protocol 'rengauri' registered successfully.";

        [Fact]
        public void RegisterWritesSchemeAndUnregisterRemovesIt()
        {
            Assert.Equal(REGISTERED, Programs.Run(Programs.HANDLER, "--register").Output.Trim());
            Assert.Equal("URL:Renga Protocol", Programs.ReadValue(Programs.SchemeKey));
            // The empty "URL Protocol" value marks the key as a URL scheme.
            Assert.Equal("", Programs.ReadValue(Programs.SchemeKey, "URL Protocol"));
            Assert.Equal(Programs.HandlerCommand, Programs.ReadValue(Programs.CommandKey));

            Assert.Equal("Protocol 'rengauri' unregistered successfully.", Programs.Run(Programs.HANDLER, "--unregister").Output.Trim());
            // Unregistering removes the whole scheme key, not just its command.
            Assert.Null(Registry.CurrentUser.OpenSubKey(Programs.SchemeKey));
        }

        [Fact]
        public void InitRegistersOnlyWhenSchemeOfThisHandlerIsMissing()
        {
            Programs.Run(Programs.HANDLER, "--unregister");
            Assert.Equal(REGISTERED, Programs.Run(Programs.HANDLER, "--init").Output.Trim());
            Assert.Equal(Programs.HandlerCommand, Programs.ReadValue(Programs.CommandKey));

            // Changes a value that --init is expected not to look at; the next --init must print
            // nothing and keep the value, showing that an existing registration pointing here is
            // left alone.
            using (var key = Registry.CurrentUser.OpenSubKey(Programs.SchemeKey, true))
                key.SetValue("URL Protocol", "unchanged");
            Assert.Equal("", Programs.Run(Programs.HANDLER, "--init").Output);
            Assert.Equal("unchanged", Programs.ReadValue(Programs.SchemeKey, "URL Protocol"));

            // A command pointing at another handler path counts as missing, so --init registers
            // again and restores this handler's command.
            using (var command = Registry.CurrentUser.OpenSubKey(Programs.CommandKey, true))
                command.SetValue("", "\"/elsewhere/RengaProtocolHandler.exe\" \"%1\"");
            Assert.Equal(REGISTERED, Programs.Run(Programs.HANDLER, "--init").Output.Trim());
            Assert.Equal(Programs.HandlerCommand, Programs.ReadValue(Programs.CommandKey));
        }

        [Fact]
        public void UrlPrintsObjectIdAndEndsWhenNoRengaRuns()
        {
            var id = Guid.NewGuid();
            var result = Programs.Run(Programs.HANDLER, "rengauri://" + id);
            Assert.Equal(0, result.ExitCode);
            Assert.Equal("Run application with id = " + id, result.Output.Trim());
        }

        [Fact]
        public void MissingOrWrongArgumentsAreReported()
        {
            Assert.Equal("No params set.", Programs.Run(Programs.HANDLER).Output.Trim());
            // Unknown arguments are echoed on the next line, joined with ", ".
            Assert.Equal("Wrong parameters" + Environment.NewLine + "foo, bar", Programs.Run(Programs.HANDLER, "foo", "bar").Output.Trim());
        }
    }
}

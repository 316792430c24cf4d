/*
 * Runs the stub Pilot client under mono against the built module and checks three things: the
 * context menu lines it prints, the scheme the module registers while being composed, and the
 * balloon printed when a click finds no Renga. Expected texts come from the module's own
 * resources.
 */
using System;
using System.Linq;
using System.Resources;
using System.Threading;
using Xunit;

namespace RengaIntegration.Tests
{
    public class PilotClientTests : RegistryTest
    {
        private const string CLIENT = "PilotClient.exe";
        private const string SHOW_ITEM = "miShowObjectInRengaCommand";
        /// <summary>
        /// One random id serves the whole class, since the client only parses it as a Guid.
        /// </summary>
        private static readonly string ObjectId = Guid.NewGuid().ToString();
        private static readonly ResourceManager Texts = new ResourceManager("RengaModule.Properties.Resources", typeof(RengaModule.RengaModule).Assembly);

        // Схема уже зарегистрирована: --init при загрузке модуля ничего не печатает
        public PilotClientTests() => Programs.Run(Programs.HANDLER, "--register");

        /// <summary>
        /// Each output line is one MenuItem.ToString, followed by any balloon text, with empty
        /// lines dropped.
        /// </summary>
        private static string[] Menu(params string[] attributes) =>
            Programs.Run(CLIENT, new[] { ObjectId }.Concat(attributes).ToArray()).Output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void ComposingModuleRegistersItsMenuAndTheScheme()
        {
            Programs.Run(Programs.HANDLER, "--unregister");
            Assert.Contains(Menu("IFCAPPLICATION_ID=Renga"), line => line.StartsWith(SHOW_ITEM));
            // Polls up to 50 times at 100 ms (about 5 seconds) and stops as soon as the command
            // value appears.
            for (var i = 0; i < 50 && Programs.ReadValue(Programs.CommandKey) == null; i++)
                Thread.Sleep(100);
            Assert.Equal(Programs.HandlerCommand, Programs.ReadValue(Programs.CommandKey));
        }

        [Fact]
        public void RengaObjectsGetSeparatorAndBothItemsBeforeClientsLastItem()
        {
            long iconSize;
            using (var icon = typeof(RengaModule.RengaModule).Assembly.GetManifestResourceStream("RengaModule.Resources.Renga_logo.svg"))
                iconSize = icon.Length;
            var clientItems = new[] { "miOpen \"Open\"", "miProperties \"Properties\"" };
            // Module items go between the client's first and last items: a separator, then both
            // items with the SVG's byte length as icon size.
            var rengaItems = new[]
            {
                clientItems[0],
                "----",
                $"{SHOW_ITEM} \"{Texts.GetString("ShowObjectInRengaCommand")}\" icon {iconSize} bytes",
                $"miCopyLinkToObjectInRengaCommand \"{Texts.GetString("CopyLinkToObjectInRengaCommand")}\" icon {iconSize} bytes",
                clientItems[1]
            };
            // The test expects a case-insensitive application id, or "renga" in the file name, to
            // qualify; neither, or no attributes, leaves the client menu unchanged.
            Assert.Equal(rengaItems, Menu("IFCAPPLICATION_ID=rEnGa 8.1"));
            Assert.Equal(rengaItems, Menu("IFCAPPLICATION_ID=Revit", "FILE_NAME=house_renga.ifc"));
            Assert.Equal(clientItems, Menu("IFCAPPLICATION_ID=Revit", "FILE_NAME=house.ifc"));
            Assert.Equal(clientItems, Menu());
        }

        [Fact]
        public void ShowItemWithoutRunningRengaShowsInfoBalloon()
        {
            // The balloon is the last output line, in ShowBalloon's "[icon] title: text" form.
            Assert.Equal($"[Info] {Texts.GetString("ShowObjectInRengaTitle")}: {Texts.GetString("RengaInstanceWithSourceProjectNotFoundMessage")}",
                Menu("FILE_NAME=house.rnp", "IFCAPPLICATION_ID=Renga", SHOW_ITEM).Last());
        }
    }
}

/*
 * Adds two Renga commands to the context menu of an object node and handles their clicks. The
 * importing constructor registers the plugin as the menu provider and starts a helper executable.
 * Build adds the commands only for nodes whose attributes mention Renga. OnMenuItemClick then
 * either asks the Renga adapter to show the object or copies a link to it through UriHelper.
 */
using Welletec.Pilot.BimModules.Core;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using RengaComAdapter;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RengaModule
{
    [Export(typeof(IDataPlugin))]
    public class RengaModule : IDataPlugin, IMenu<IObjectNodeContext>
    {
        private readonly IClientInfo _clientInfo;
        private readonly IPilotDialogService _dialogService;

        /// <summary>
        /// OnMenuItemClick matches clicks against these same strings, so both places must change
        /// together.
        /// </summary>
        private const string SHOW_OBJECT_IN_RENGA_COMMAND_NAME = "miShowObjectInRengaCommand";
        private const string COPY_LINK_TO_OBJECT_IN_RENGA_COMMAND_NAME = "miCopyLinkToObjectInRengaCommand";

        private const string RENGA_ICON_NAME = "Renga_logo.svg";

        /// <summary>
        /// These are attribute keys read from the node context, and either value containing RENGA
        /// enables the commands.
        /// </summary>
        private const string MODEL_PART_IFC_APPLICATION_ID_ATTR_NAME = "IFCAPPLICATION_ID";
        private const string MODEL_PART_FILE_NAME_ATTR_NAME = "FILE_NAME";

        private const string RENGA_APP_IFC_NAME = "RENGA";

        [ImportingConstructor]
        public RengaModule(IClientInfo clientInfo,
                           IPilotServiceProvider serviceProvider,
                           IPilotDialogService dialogService)
        {
            _clientInfo = clientInfo;
            _dialogService = dialogService;

            serviceProvider.Register<IMenu<IObjectNodeContext>>(this);

            StartProtocolHandler();

        }

        private void StartProtocolHandler()
        {
            // The handler is looked for next to this plugin's own assembly; when it is absent,
            // construction goes on without it.
            var exeFilePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "RengaProtocolHandler.exe");
            if (!File.Exists(exeFilePath))
            {
                return;
            }

            // The process is started with --init and not waited on, so the constructor does not
            // block on it.
            var process = new Process()
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    FileName = exeFilePath,
                    Arguments = "--init"
                }
            };
            process.Start();
        }

        public void Build(IMenuBuilder builder, IObjectNodeContext context)
        {
            if (context.Attributes == null)
            {
                return;
            }

            if (!CanProvideCommands(context.Attributes))
            {
                return;
            }

            var icon = IconLoader.GetIcon(RENGA_ICON_NAME);
            // Count is read again before each insert, so the separator and the two items go in
            // that order just ahead of the menu's last existing entry; with 5 entries they get
            // indices 4, 5 and 6.
            builder.AddSeparator(builder.Count - 1);
            builder.AddItem(SHOW_OBJECT_IN_RENGA_COMMAND_NAME, builder.Count - 1)
                .WithHeader(Properties.Resources.ShowObjectInRengaCommand)
                .WithIcon(icon);
            builder.AddItem(COPY_LINK_TO_OBJECT_IN_RENGA_COMMAND_NAME, builder.Count - 1)
                .WithHeader(Properties.Resources.CopyLinkToObjectInRengaCommand)
                .WithIcon(icon);
        }

        public void OnMenuItemClick(string name, IObjectNodeContext context)
        {
            // Names other than the two command names fall through and do nothing.
            if (name == SHOW_OBJECT_IN_RENGA_COMMAND_NAME)
            {
                ShowObjectInRenga(context.ObjectNodeId);
                return;
            }

            if (name == COPY_LINK_TO_OBJECT_IN_RENGA_COMMAND_NAME)
            {
                UriHelper.CopyObjectUriToClipboard(context.ObjectNodeId, _clientInfo.ConnectionString);
                return;
            }
        }

        private void ShowObjectInRenga(Guid id)
        {
            // A false result from the adapter is reported as an info balloon with the not-found
            // message.
            if (!Adapter.ShowObjectInRenga(id))
            {
                _dialogService.ShowBalloon(Properties.Resources.ShowObjectInRengaTitle,
                    Properties.Resources.RengaInstanceWithSourceProjectNotFoundMessage,
                    PilotBalloonIcon.Info);
            }
        }

        private bool CanProvideCommands(IReadOnlyDictionary<string, object> attributes)
        {
            // The match is case-insensitive through ToUpper: an id such as Renga Professional
            // becomes RENGA PROFESSIONAL and matches. The file name is tried only when the id is
            // absent or does not match.
            if (attributes.TryGetValue(MODEL_PART_IFC_APPLICATION_ID_ATTR_NAME, out var applicationId))
            {
                if (applicationId.ToString().ToUpper().Contains(RENGA_APP_IFC_NAME))
                {
                    return true;
                }
            }

            if (attributes.TryGetValue(MODEL_PART_FILE_NAME_ATTR_NAME, out var fileName))
            {
                if (fileName.ToString().ToUpper().Contains(RENGA_APP_IFC_NAME))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

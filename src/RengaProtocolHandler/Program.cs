using System;
using Microsoft.Win32;
using RengaComAdapter;

namespace RengaProtocolHandler
{
    /// <summary>
    /// Программа обработки URL запроса по схеме "rengauri://".
    /// В случае, если схема не зарегестрирована в системе, необходимо запустить exe файл с ключом "--init"
    /// </summary>
    class Program
    {
        /// <summary>
        /// URL запрос по схеме "rengauri://".
        /// В случае, если схема не зарегестрирована в системе, необходимо запустить exe файл с ключом "--init"
        /// </summary>
        private const string SCHEMA = "rengauri";

        /// <summary>
        /// Точка входа программы RengaProtocolHandler
        /// </summary>
        /// <param name="args">Проверяемый url "rengauri://"</param>
        static void Main(string[] args)
        {
            // Prints and returns with exit code 0; no mode checks the number of arguments beyond
            // the first.
            if (args.Length == 0)
            {
                Console.WriteLine("No params set.");
                return;
            }
            switch (args[0])
            {
                // EXE_PATH --init
                case "--init":
                // --init only writes when the registered command does not launch this exe. A
                // scheme that points at another copy is overwritten.
                if (IsProtocolRegistered(SCHEMA))
                    break;
                RegisterProtocol(SCHEMA, "URL:Renga Protocol");
                Console.WriteLine("Protocol '" + SCHEMA + "' registered successfully.");
                break;

                // EXE_PATH --register
                case "--register":
                // --register always rewrites the scheme, even when it is already current.
                RegisterProtocol(SCHEMA, "URL:Renga Protocol");
                Console.WriteLine("Protocol '" + SCHEMA + "' registered successfully.");
                break;

                // EXE_PATH --unregister
                case "--unregister":
                UnregisterProtocol(SCHEMA);
                Console.WriteLine("Protocol '" + SCHEMA + "' unregistered successfully.");
                break;

                default:
                // EXE_PATH "rengauri://{object_id}"
                if (!args[0].Contains(SCHEMA))
                {
                    Console.WriteLine("Wrong parameters");
                    Console.WriteLine(String.Join(", ", args));
                    break;
                }
                var objectId = HandleProtocol(args[0]);
                Console.WriteLine("Run application with id = " + objectId);
                // The exit code stays 0 whether or not the object was shown.
                ShowObjectInRenga(objectId);
                break;
            }
        }

        /// <summary>
        /// Регистрация схемы в системе
        /// </summary>
        /// <param name="protocol">Название схемы</param>
        /// <param name="description">Описание схемы</param>
        private static void RegisterProtocol(string protocol, string description)
        {
            string currentApp = System.Reflection.Assembly.GetExecutingAssembly().Location;
            using (var regkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                // Current-user classes, so registration needs no elevation and applies to this
                // user only.
                using (var parent = regkey.OpenSubKey(@"SOFTWARE\classes", true))
                {
                    var key = parent.CreateSubKey(protocol);
                    key.SetValue("", description);
                    key.DeleteValue("URL Protocol", false);
                    // The empty "URL Protocol" value is what marks the key as a URL scheme.
                    key.SetValue("URL Protocol", "");
                    // Both parts are quoted so spaces in the path or URL stay in one argument.
                    // IsProtocolRegistered compares against this exact string.
                    key.CreateSubKey("shell").CreateSubKey("open").CreateSubKey("command")
                    .SetValue("", $"\"{currentApp}\" \"%1\"");
                }
            }
        }

        /// <summary>
        /// Удаление схемы из системы
        /// </summary>
        /// <param name="protocol">Название схемы</param>
        private static void UnregisterProtocol(string protocol)
        {
            using (var regkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (var parent = regkey.OpenSubKey(@"SOFTWARE\classes", true))
                {
                    if (parent is null)
                        return;
                    // Unregistering a scheme that is absent does nothing.
                    parent.DeleteSubKeyTree(protocol, false);
                }
            }
        }

        /// <summary>
        /// Проверка на регистрацию схемы в системе
        /// </summary>
        /// <param name="protocol">Название схемы</param>
        private static bool IsProtocolRegistered(string protocol)
        {
            using (var regkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (var command = regkey.OpenSubKey($@"SOFTWARE\classes\{protocol}\shell\open\command", false))
                {
                    if (command is null)
                        return false;
                    var value = command.GetValue("") as string;
                    string currentApp = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    // Exact comparison: a different path or different quoting counts as not
                    // registered.
                    return value == $"\"{currentApp}\" \"%1\"";
                }
            }
        }

        /// <summary>
        /// Парсинг входящего URL по схеме "rengauri://"
        /// </summary>
        /// <param name="url">Входящий URL</param>
        private static string HandleProtocol(string url)
        {
            var parts = System.Text.RegularExpressions.Regex.Split(url, "/");
            return parts.Length >= 3 ? parts[2] : string.Empty;
        }

        /// <summary>
        /// Вызов Adapter'а Ренги для отображения объекта
        /// </summary>
        /// <param name="guid">guid объекта</param>
        private static void ShowObjectInRenga(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return;
            // An id that is not a GUID is ignored without any message.
            if (Guid.TryParse(guid, out Guid id))
                Adapter.ShowObjectInRenga(id);
        }
    }
}

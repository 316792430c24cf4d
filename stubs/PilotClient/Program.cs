// Заглушка клиента Pilot (хост-программы, которой на этой машине нет): делает только то, что клиент делает для RengaModule.
// Загружает модуль через MEF, строит контекстное меню объекта и выполняет выбранный пункт.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.BimModules.Core;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace PilotClient
{
    /// <summary>
    /// Клиент: отдаёт модулям свои сервисы и хранит то, что они регистрируют
    /// </summary>
    public class Client : IClientInfo, IPilotServiceProvider, IPilotDialogService
    {
        private readonly List<object> _services = new List<object>();

        public Uri ConnectionString { get; } = new Uri(ConfigurationManager.AppSettings["ConnectionString"]);

        public IEnumerable<IMenu<IObjectNodeContext>> Menus => _services.OfType<IMenu<IObjectNodeContext>>();

        /// <summary>
        /// Композиция модуля. TypeCatalog только из типов с [Export]: каталоги сборки отражают все методы,
        /// а UriHelper ссылается на WPF, которого нет в Mono
        /// </summary>
        public Client(string pluginPath)
        {
            var exports = Assembly.LoadFrom(pluginPath).GetTypes().Where(t => t.IsDefined(typeof(ExportAttribute), false));
            var container = new CompositionContainer(new TypeCatalog(exports));
            container.ComposeExportedValue<IClientInfo>(this);
            container.ComposeExportedValue<IPilotServiceProvider>(this);
            container.ComposeExportedValue<IPilotDialogService>(this);
            container.GetExportedValues<IDataPlugin>();
        }

        public void Register<T>(T service) => _services.Add(service);

        public void ShowBalloon(string title, string text, PilotBalloonIcon icon) => Console.WriteLine($"[{icon}] {title}: {text}");
    }

    /// <summary>
    /// Контекстное меню объекта: собственные пункты клиента, пункты модулей вставляются по индексу
    /// </summary>
    public class MenuBuilder : IMenuBuilder
    {
        public List<MenuItem> Items { get; } = new List<MenuItem> { new MenuItem("miOpen", "Open"), new MenuItem("miProperties", "Properties") };

        public int Count => Items.Count;

        public void AddSeparator(int index) => Items.Insert(index, new MenuItem("----", null));

        public IMenuItemBuilder AddItem(string name, int index)
        {
            var item = new MenuItem(name, null);
            Items.Insert(index, item);
            return item;
        }
    }

    public class MenuItem : IMenuItemBuilder
    {
        private readonly string _name;
        private string _header;
        private byte[] _icon;

        public MenuItem(string name, string header)
        {
            _name = name;
            _header = header;
        }

        public IMenuItemBuilder WithHeader(string header)
        {
            _header = header;
            return this;
        }

        public IMenuItemBuilder WithIcon(byte[] icon)
        {
            _icon = icon;
            return this;
        }

        public override string ToString() => _name + (_header == null ? "" : $" \"{_header}\"") + (_icon == null ? "" : $" icon {_icon.Length} bytes");
    }

    static class Program
    {
        /// <summary>
        /// PilotClient.exe {id объекта} [атрибут=значение ...] [имя пункта меню, который нажать]
        /// </summary>
        static void Main(string[] args)
        {
            var client = new Client(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RengaModule.dll"));
            var attributes = args.Skip(1).Where(a => a.Contains("=")).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => (object)a[1]);
            var context = new ObjectNodeContext(Guid.Parse(args[0]), attributes.Count > 0 ? attributes : null);
            var menu = new MenuBuilder();
            foreach (var plugin in client.Menus)
                plugin.Build(menu, context);
            menu.Items.ForEach(Console.WriteLine);
            var click = args.Skip(1).FirstOrDefault(a => !a.Contains("="));
            if (click == null)
                return;
            foreach (var plugin in client.Menus)
                plugin.OnMenuItemClick(click, context);
        }
    }
}

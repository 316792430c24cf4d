// Заглушка SDK клиента Pilot (его нет ни на этой машине, ни в реестре пакетов): только типы и члены, которые использует RengaModule.
using System;

namespace Welletec.Pilot.SDK
{
    public interface IDataPlugin
    {
    }

    public interface IClientInfo
    {
        Uri ConnectionString { get; }
    }

    public interface IPilotServiceProvider
    {
        void Register<T>(T service);
    }

    public enum PilotBalloonIcon
    {
        Info
    }

    public interface IPilotDialogService
    {
        void ShowBalloon(string title, string text, PilotBalloonIcon icon);
    }
}

namespace Welletec.Pilot.SDK.Menu
{
    public interface IMenu<TContext>
    {
        void Build(IMenuBuilder builder, TContext context);
        void OnMenuItemClick(string name, TContext context);
    }

    public interface IMenuBuilder
    {
        int Count { get; }
        void AddSeparator(int index);
        IMenuItemBuilder AddItem(string name, int index);
    }

    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(string header);
        IMenuItemBuilder WithIcon(byte[] icon);
    }
}

// Заглушка COM API Renga (САПР, которой на этой машине нет): только интерфейсы и члены, которые вызывает RengaComAdapter.
using System;

namespace Renga
{
    public interface Application
    {
        IProject Project { get; }
        object ActiveView { get; }
        ISelection Selection { get; }
        int GetMainWindowHandle();
    }

    public interface IProject
    {
        IModel Model { get; }
    }

    public interface IModel
    {
        int GetIdFromUniqueId(Guid uniqueId);
    }

    public interface IModelView
    {
        void SetObjectsVisibility(int[] objectIds, bool visible);
        void ShowObjects(int[] objectIds);
    }

    public interface ISelection
    {
        void SetSelectedObjects(int[] objectIds);
    }
}

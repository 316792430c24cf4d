using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Renga;

namespace RengaComAdapter
{
    public static class Adapter
    {
        private const string RENGA_MONIKER_DISPLAY_NAME = "RENGA";

        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;

        [DllImport("ole32.dll")]
        private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(System.IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool IsIconic(System.IntPtr handle);

        /// <summary>
        /// Tries each running Renga instance in turn and acts on the first one whose model knows
        /// the unique id and whose active view is a model view. Returns false when none qualifies,
        /// which includes the case where no Renga is running.
        /// </summary>
        public static bool ShowObjectInRenga(System.Guid id)
        {
            var apps = GetRunningRengaInstances();
            foreach (var app in apps)
            {
                var model = app.Project?.Model;
                if (model == null)
                    continue;

                int objectID = model.GetIdFromUniqueId(id);
                // An id of zero or less means this model has no such object, but another instance
                // may still hold it.
                if (objectID <= 0)
                    continue;

                var activeView = app.ActiveView as IModelView;
                if (activeView == null)
                    continue;

                BringRengaWindowToFront(app);

                // IModelView.SetObjectsVisibility() and IModelView.ShowObjects() are needed
                // to display items that are hidden and not zoomed onto (e.g. items within wall).
                // Otherwise, camera is zoomed onto the object but its visibility is not ensured.
                var objectArray = new int[] { objectID };
                activeView.SetObjectsVisibility(objectArray, true);
                activeView.ShowObjects(objectArray);

                app.Selection.SetSelectedObjects(objectArray);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the entries of the running object table whose moniker display name contains
        /// RENGA, in any letter case.
        /// </summary>
        private static IEnumerable<Application> GetRunningRengaInstances()
        {
            var result = new List<Application>();

            IRunningObjectTable runningObjectTable;
            GetRunningObjectTable(0, out runningObjectTable);
            if (runningObjectTable == null)
                return result;

            IEnumMoniker enumMoniker;
            runningObjectTable.EnumRunning(out enumMoniker);
            if (enumMoniker == null)
                return result;

            enumMoniker.Reset();

            var fetchedCount = new System.IntPtr();
            var monikers = new IMoniker[1];
            // Next returns 0 (S_OK) only while a moniker was fetched. Because one moniker is
            // fetched at a time, monikers[0] is always the current entry, and the fetched-count
            // pointer may be null for a count of 1.
            while (enumMoniker.Next(1, monikers, fetchedCount) == 0)
            {
                IBindCtx bindingContext;
                CreateBindCtx(0, out bindingContext);
                if (bindingContext == null)
                    continue;

                string name;
                monikers.First().GetDisplayName(bindingContext, null, out name);
                if (!name.ToUpper().Contains(RENGA_MONIKER_DISPLAY_NAME))
                    continue;

                object app;
                runningObjectTable.GetObject(monikers.First(), out app);
                if (app == null)
                    continue;

                try
                {
                    // Objects that do not implement Application throw on this cast and are
                    // skipped.
                    result.Add((Application)app);
                }
                catch
                {
                }
            }


            return result;
        }

        private static void BringRengaWindowToFront(Application app)
        {
            var windowHandle = new System.IntPtr(app.GetMainWindowHandle());
            // A minimized window needs SW_RESTORE to come back; SW_SHOW would leave it iconic.
            ShowWindowAsync(new HandleRef(null, windowHandle), IsIconic(windowHandle) ? SW_RESTORE : SW_SHOW);
            SetForegroundWindow(windowHandle);
        }
    }
}

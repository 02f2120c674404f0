using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Windows;

namespace RentaZo
{
    public partial class App : Application
    {
        private static Storage sStorage = new Storage();

        /// <summary>
        /// The one Storage that every page reads and writes.
        /// </summary>
        public static Storage getStorage()
        {
            return sStorage;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The formatting library is embedded in the exe, so the runtime asks here for it.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => EmbeddedAssembly.Get(args.Name);
            try
            {
                EmbeddedAssembly.Load("RentaZo.RufusWrapper.dll", "RufusWrapper.dll");
            }
            catch (Exception ex)
            {
                Log.e("App", ex.ToString());
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.setBlueText(LocalStringResource.GetInstance()["ERROR_CODE"].Replace("[Error Code]", Error.ERR_DLL_NOT_FOUND.ToString()))
                    .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                    .ShowDialog();
                Shutdown();
                return;
            }
            Config.InitLog();
            new MainWindow().Show();
        }
    }
}

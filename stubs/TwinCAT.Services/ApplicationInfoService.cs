// Stand-in for the host application's information service, answering from the running process.
using System;
using System.IO;
using System.Windows.Forms;
using TwinCAT.PlugInFramework;

namespace TwinCAT.Services
{
    public class ApplicationInfoService : SingletonPlugIn<ApplicationInfoService>
    {
        public string ProductName
        {
            get { return Application.ProductName; }
        }

        public string CommonAppDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName); }
        }
    }
}

// Stand-in for the host application's plug-in framework: one shared instance per service type.
namespace TwinCAT.PlugInFramework
{
    public class SingletonPlugIn<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }
    }
}

/*
 * Static locator that builds the shared TaskCenter, DataCenter, CommunBus, LoginHandler and
 * SystemLoader on first access and reuses them afterwards. The CommunBus getter pulls in
 * TaskCenter and DataCenter, and both read SystemConfig. LoadConfig must therefore run first, or
 * they see null folder paths and the default gateway. None of the getters take a lock.
 */
using NLog;
using BrariZa.Commun;
using BrariZa.Data;
using BrariZa.Dev;
using BrariZa.Handler;
using BrariZa.Ptcl;
using BrariZa.Tsk;

namespace BrariZa.System
{
    public static class SystemContext
    {
        private static DataCenter dataCenter = null;

        private static TaskCenter taskCenter = null;

        public static CommunChannel ActiveChannel { get; set; }
        
        private static SystemLoader systemLoader = null;

        //登录处理器
        private static LoginHandler loginHandler = null;

        //通信总线
        private static CommunBus communBus = null;

        // 当前语言
        public static string CurrentLang = null;

        public static CommunBus CommunBus
        {
            get
            {
                if (communBus == null)
                {
                    communBus = new CommunBus(TaskCenter, DataCenter);
                }
                return communBus;
            }
        }

        public static LoginHandler LoginHandler
        {
            get
            {
                if (loginHandler == null)
                {
                    loginHandler = new LoginHandler();
                }
                return loginHandler;
            }
        }

        public static SystemLoader SystemLoader
        {
            get
            {
                if (systemLoader == null)
                {
                    systemLoader = new SystemLoader();
                }
                return systemLoader;
            }
        }

        public static TaskCenter TaskCenter
        {
            get
            {
                if (taskCenter == null)
                {
                    // AppMode is copied only once here. Start runs before the instance is
                    // returned, so tasks added later start being dispatched on the next tick.
                    taskCenter = new TaskCenter(SystemConfig.Ins().AppMode);
                    taskCenter.Start();
                }

                return taskCenter;
            }
        }

        public static DataCenter DataCenter
        {
            get
            {
                if (dataCenter == null)
                {
                    //进行初始化
                    DataStore fileStore = new FileDataStore(SystemConfig.Ins().DataPath);
                    // GwUrl is read once here, so changing it later does not redirect this
                    // DataCenter's HTTP store.
                    string dataUrl = SystemConfig.Ins().GwUrl + "/data/bdd/upload";
                    DataStore httpStore = new HttpDataStore(dataUrl);

                    // The file store on DataPath is added before the HTTP store.
                    dataCenter = new DataCenter();
                    dataCenter.AddStore(fileStore);
                    dataCenter.AddStore(httpStore);
                }
                return dataCenter;
            }
        }

        // 设置是否在线
        public static bool Online { get; set; }
    }
}

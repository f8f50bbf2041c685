// Stand-in for the outside libraries of the legacy server window (DvrRunTime, UinputMouse,
// NetFileLib, AvsCommon), which cannot be had. It declares those namespaces and the one class the
// window calls, NetFileLib.Wcf.Server.FileTransferHost, with only its called members.

namespace DvrRunTime
{
}

namespace UinputMouse
{
}

namespace AvsCommon
{
}

namespace NetFileLib.Wcf.Server
{
    /// <summary>
    /// The file transfer service as a single instance; stopping it drops the instance, so the next
    /// sGet() starts a new one.
    /// </summary>
    public class FileTransferHost
    {
        private static FileTransferHost instance = null;

        public static FileTransferHost sGet()
        {
            if (instance == null)
            {
                instance = new FileTransferHost();
            }
            return instance;
        }

        public void StopFileService()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}

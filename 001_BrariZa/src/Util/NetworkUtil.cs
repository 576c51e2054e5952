/*
 * Checks whether a host answers one ICMP ping within one second. Only a reply with status Success
 * counts; any exception is logged through NLog and reported as unreachable.
 */
using NLog;
using System;
using System.Net.NetworkInformation;


namespace BrariZa.Util
{
    public class NetworkUtil
    {
        /// <summary>
        /// Ping命令检测网络是否畅通
        /// </summary>
        /// <param name="pingUrl">URL</param>
        /// <returns></returns>
        static Logger logger = LogManager.GetCurrentClassLogger();
        public static bool IsNetAvailable(string pingUrl)
        {
            try
            {
                Ping pingSend = new Ping();
                // Send blocks for up to the 1000 ms timeout.
                PingReply reply = pingSend.Send(pingUrl, 1000);
                
                if (reply != null && reply.Status == IPStatus.Success)
                    return true;

                return false;

            }
            catch (Exception ex)
            {
                logger.Error(string.Format("发生错误：{0}", ex));
                return false;
            }
        }

    }

}

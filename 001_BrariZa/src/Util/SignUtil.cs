using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using BrariZa.Model;
using System.Security.Policy;

namespace BrariZa.Util
{
    public class SignUtil
    {
        /**
         *  请求参数构建 -- get方式
         *  params key为参数名
         *  value为参数值
         */
        public static String BuildGet(IDictionary<String, String> parms, Sign sign)
        {
            if (sign == null) return null;
            
            ArrayList Keys = new ArrayList();
            foreach (String key in parms.Keys)
            {
                Keys.Add(key);
            }
            Keys.Sort();

            StringBuilder sb = new StringBuilder();
            foreach (String key in Keys)
            {
                sb.Append(key);
                sb.Append(parms[key].ToString());
            }

            long now = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            long time = now + sign.DxTime;
            String testsign = DigestUtils.Md5Hex(sb.ToString() + time + sign.Secrect);
            if (sign.Token == null) sign.Token = "";
            parms.Add("token", sign.Token);
            parms.Add("time", time.ToString());
            parms.Add("sign", testsign);

            int n = 0, size = parms.Keys.Count - 1;
            sb.Clear();
            foreach (String key in parms.Keys)
            {
                String tmp = key + "=" + Uri.EscapeDataString(parms[key]);
                sb.Append(tmp);
                if (n != size) sb.Append("&");
                n++;
            }

            return sb.ToString();
        }

        public static String BuildPostJson(Dictionary<String, String> parms, Sign sign)
        {
            if (sign == null) return null;

            Dictionary<String, String> newParam = new Dictionary<String, String>();
            
            ArrayList Keys = new ArrayList();
            foreach (String key in parms.Keys)
            {
                Keys.Add(key);
            }
            Keys.Sort();

            StringBuilder sb = new StringBuilder();
            foreach (String key in Keys)
            {
                sb.Append(key);
                sb.Append(parms[key].ToString());
            }

            long now = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            long time = now + sign.DxTime;
            String testsign = DigestUtils.Md5Hex(sb.ToString() + time + sign.Secrect);
            
            if (sign.Token == null) sign.Token = "";
            newParam.Add("token", sign.Token);
            newParam.Add("time", time.ToString());
            newParam.Add("sign", testsign);
            int n = 0, size = newParam.Keys.Count - 1;
            sb.Clear();
            foreach (String key in newParam.Keys)
            {
                String tmp = key + "=" + Uri.EscapeDataString(newParam[key]);
                sb.Append(tmp);
                if (n != size)
                    sb.Append("&");
                n++;
            }
            return sb.ToString();
        }
    }
}

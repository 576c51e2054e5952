/*
 * Builds signed query strings for gateway requests. Both methods sort the parameter names, join
 * each name with its value, and append a millisecond timestamp shifted by DxTime plus Secrect. The
 * MD5 hex of that text becomes the sign value. BuildGet adds token, time and sign to the caller's
 * dictionary and returns every parameter URL-encoded; BuildPostJson returns only those three.
 */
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
            // No Sign is what IsLogin treats as logged out, so the method then returns null.
            if (sign == null) return null;
            
            ArrayList keys = new ArrayList();
            foreach (String key in parms.Keys)
            {
                keys.Add(key);
            }
            // Example: parms {b=2, a=1} gives the base string a1b2.
            keys.Sort();

            StringBuilder sb = new StringBuilder();
            foreach (String key in keys)
            {
                sb.Append(key);
                sb.Append(parms[key].ToString());
            }

            // Milliseconds since the Unix epoch in UTC; adding DxTime moves the timestamp by the
            // stored time offset.
            long now = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            long time = now + sign.DxTime;
            String signature = DigestUtils.Md5Hex(sb.ToString() + time + sign.Secrect);
            if (sign.Token == null) sign.Token = "";
            // Changes the caller's dictionary, and Add throws if it already holds token, time or
            // sign, so one dictionary cannot be signed twice.
            parms.Add("token", sign.Token);
            parms.Add("time", time.ToString());
            parms.Add("sign", signature);

            int n = 0, size = parms.Keys.Count - 1;
            sb.Clear();
            foreach (String key in parms.Keys)
            {
                sb.Append(key + "=" + Uri.EscapeDataString(parms[key]));
                if (n != size) sb.Append("&");
                n++;
            }

            return sb.ToString();
        }

        public static String BuildPostJson(Dictionary<String, String> parms, Sign sign)
        {
            if (sign == null) return null;

            // Only token, time and sign go into the returned string; the caller's values count
            // toward the signature but are left out of the result.
            Dictionary<String, String> newParam = new Dictionary<String, String>();
            
            ArrayList keys = new ArrayList();
            foreach (String key in parms.Keys)
            {
                keys.Add(key);
            }
            keys.Sort();

            StringBuilder sb = new StringBuilder();
            foreach (String key in keys)
            {
                sb.Append(key);
                sb.Append(parms[key].ToString());
            }

            long now = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            long time = now + sign.DxTime;
            String signature = DigestUtils.Md5Hex(sb.ToString() + time + sign.Secrect);
            
            if (sign.Token == null) sign.Token = "";
            newParam.Add("token", sign.Token);
            newParam.Add("time", time.ToString());
            newParam.Add("sign", signature);
            int n = 0, size = newParam.Keys.Count - 1;
            sb.Clear();
            foreach (String key in newParam.Keys)
            {
                sb.Append(key + "=" + Uri.EscapeDataString(newParam[key]));
                if (n != size)
                    sb.Append("&");
                n++;
            }
            return sb.ToString();
        }
    }
}

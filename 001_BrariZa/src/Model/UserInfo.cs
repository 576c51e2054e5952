/*
 * Current user record; SystemConfig saves it to disk, and IsLogin counts a non-null Sign as logged
 * in.
 */
using System;

namespace BrariZa.Model
{
    public class UserInfo
    {
        public string UserId { get; set; }

        public string NickName { get; set; }

        public String Password { get; set; }

        // 令牌对象
        public Sign Sign { get; set; }

        // 登录时间
        public DateTime LoginTime { get; set; }
    }
}

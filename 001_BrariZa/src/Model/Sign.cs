/*
 * Login credentials; SignUtil reads Token, DxTime and Secrect from this record to sign every
 * request.
 */
namespace BrariZa.Model
{
    public class Sign
    {
        // 接口令牌
        public string Token { get; set; }

        // 时间差（单位毫秒）
        public long DxTime { get; set; }

        // 接口密钥
        public string Secrect { get; set; }

        // 验证码
        public string Code { get; set; }
    }
}

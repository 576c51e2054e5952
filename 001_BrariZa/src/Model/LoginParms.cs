/*
 * Login request parameters; SystemLoader.AutoLogin fills every field, including the full login
 * URL, before passing the object to LoginHandler.Login.
 */
namespace BrariZa.Model
{
    public class LoginParms
    {
        public string GwUrl { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string OrginPwd { get; set; }

        public string DeviceId { get; set; }

        public string AppVersion { get; set; }

        public string DevType { get; set; }

        public string SoftType { get; set; }
    }
}

// Stand-in for the vendor's web gateway (SystemConfig.GwUrl and SoftUrl): an HTTP server on
// 127.0.0.1 answering the calls the library makes, from the data folder it is started with:
// gateway.json (users, deviceTypes, softs, orgs, rights), download/ (the firmware files SoftUrl
// points at) and uploads.txt (the pack data it receives, one JSON a line). Sign-in is a plain
// stand-in; every licence call is refused.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Gateway
{
    public class GatewayServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly JObject data;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly object lockObj = new object();

        public GatewayServer(int port, string folder)
        {
            this.folder = folder;
            data = JObject.Parse(File.ReadAllText(Path.Combine(folder, "gateway.json")));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string[] parts = req.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string path = "/" + string.Join("/", parts);
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            object answer;
            lock (lockObj)
            {
                if (path == "/verify/sign/login" && req.HttpMethod == "POST")
                {
                    answer = Login(HttpUtility.ParseQueryString(body));
                }
                else if (path == "/user/pwd" && req.HttpMethod == "POST")
                {
                    answer = ChangePassword(HttpUtility.ParseQueryString(body));
                }
                else if (parts.Length > 0 && parts[0] == "license")
                {
                    answer = Status("REFUSED", "No licence is granted by this gateway");
                }
                else if (parts.Length == 2 && parts[0] == "download")
                {
                    string file = Path.Combine(folder, "download", Path.GetFileName(parts[1]));
                    answer = File.Exists(file) ? File.ReadAllBytes(file) : null;
                }
                else if (!tokens.ContainsKey(req.QueryString["token"] ?? ""))
                {
                    answer = Status("401", "Not signed in");
                }
                else
                {
                    answer = Signed(parts, req.HttpMethod, body);
                }
            }
            Respond(context.Response, answer);
        }

        private object Signed(string[] parts, string method, string body)
        {
            string path = "/" + string.Join("/", parts);
            if (path == "/device/type/all")
            {
                return data["deviceTypes"];
            }
            if (parts.Length >= 5 && path.StartsWith("/device/soft/of/type/"))
            {
                JToken[] softs = data["softs"].Where(s => (string)s["devType"] == parts[4])
                    .OrderBy(s => (int)s["version"]).ToArray();
                if (parts.Length == 5)
                {
                    return new JArray(softs);
                }
                return softs.Length == 0 ? Status("404", "No firmware for device type " + parts[4])
                    : Ok(new JObject { ["soft"] = softs.Last() });
            }
            if (parts.Length == 3 && parts[0] == "right")
            {
                JToken right = data["rights"].FirstOrDefault(r => (string)r["devId"] == parts[1] && (string)r["devType"] == parts[2]);
                JToken org = right == null ? null : data["orgs"].FirstOrDefault(o => (string)o["code"] == (string)right["orgCode"]);
                return org == null ? Status("404", "No organisation holds this device")
                    : Ok(new JObject { ["right"] = right, ["org"] = org });
            }
            if (parts.Length == 3 && parts[0] == "org" && parts[1] == "user")
            {
                return data["orgs"].FirstOrDefault(o => (string)o["userId"] == parts[2]) ?? (object)"";
            }
            if (path == "/data/bdd/upload" && method == "POST")
            {
                File.AppendAllText(Path.Combine(folder, "uploads.txt"), body.Trim() + "\n");
                return Status("OK", null);
            }
            return null;
        }

        private JObject Login(NameValueCollection form)
        {
            JToken user = FindUser(form["userId"], form["password"]);
            if (user == null)
            {
                return Status("ERROR", "Wrong user name or password");
            }
            string token = Guid.NewGuid().ToString("N");
            string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            tokens[token] = (string)user["userId"];
            return Ok(new JObject
            {
                ["user"] = new JObject { ["userId"] = user["userId"], ["nickName"] = user["nickName"] },
                ["token"] = token,
                ["syncTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["code"] = code
            });
        }

        private JObject ChangePassword(NameValueCollection form)
        {
            JToken user = FindUser(form["userId"], form["oldPwd"]);
            if (user == null)
            {
                return Status("ERROR", "Wrong user name or old password");
            }
            user["password"] = form["newPwd"];
            File.WriteAllText(Path.Combine(folder, "gateway.json"), data.ToString());
            return Status("OK", null);
        }

        // A password matches as given or as the SHA-256 hex of the stored one (what auto-login sends).
        private JToken FindUser(string userId, string password)
        {
            JToken user = data["users"].FirstOrDefault(u => (string)u["userId"] == userId);
            string stored = (string)user?["password"];
            if (stored == null || password == null)
            {
                return null;
            }
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(stored))).ToLowerInvariant();
            return password == stored || password == hash ? user : null;
        }

        private static JObject Ok(JObject attributes)
        {
            JObject result = Status("OK", null);
            result["attributes"] = attributes;
            return result;
        }

        private static JObject Status(string status, string message)
        {
            return new JObject { ["status"] = status, ["message"] = message };
        }

        private static void Respond(HttpListenerResponse response, object answer)
        {
            byte[] bytes;
            if (answer is byte[] file)
            {
                response.ContentType = "application/octet-stream";
                bytes = file;
            }
            else
            {
                response.ContentType = "application/json";
                response.StatusCode = answer == null ? 404 : 200;
                bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString());
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Gateway <port> <dataFolder>");
                return;
            }
            new GatewayServer(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Gateway on http://127.0.0.1:" + args[0] + "/, data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

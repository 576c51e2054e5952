/*
 * Each test gets a fresh GatewayServer on port 80, serving a folder seeded from the Data JSON and
 * one firmware file, with SystemConfig pointed at it; Dispose stops it and deletes the folder.
 * Most tests log in first through the shared LoginHandler, then call one API class and take its
 * result from a BlockingCollection within five seconds. Results arrive on other threads, so tests
 * wait on events, TaskCompletionSource or SpinUntil rather than reading state right after the
 * call. SystemConfig and SystemContext are process-wide, so the constructor and Dispose reset the
 * user, the online flag and the paths they touch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrariZa.Api;
using BrariZa.Data;
using BrariZa.Handler;
using BrariZa.Model;
using BrariZa.Ptcl;
using BrariZa.System;
using BrariZa.Util;
using Gateway;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrariZa.Tests
{
    /// <summary>
    /// The gateway's jobs, called as the view models and SystemLoader call them, against the
    /// gateway stand-in on port 80 (SystemLoader counts only a GwUrl without a port as online).
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// Written with single quotes, which JObject.Parse accepts; the constructor saves it
        /// re-serialized as standard JSON. Type 3 has two firmwares listed newest first, type 5 has
        /// none, and the one right links a device id to ORG5.
        /// </summary>
        private const string Data = @"{
  'users': [ { 'userId': 'alice', 'password': 'secret1', 'nickName': 'Alice' } ],
  'deviceTypes': [ { 'id': 1, 'devType': 3, 'devTypeStr': 'BMS' }, { 'id': 2, 'devType': 9 },
                   { 'id': 3, 'devType': 10 }, { 'id': 4, 'devType': 5, 'devTypeStr': 'BMS-P' } ],
  'softs': [ { 'id': 2, 'name': 'bms_v102.bin', 'devType': 3, 'version': 102, 'versionStr': '1.02' },
             { 'id': 1, 'name': 'bms_v101.bin', 'devType': 3, 'version': 101, 'versionStr': '1.01' } ],
  'orgs': [ { 'id': 5, 'code': 'ORG5', 'name': 'Org Five', 'userId': 'alice' } ],
  'rights': [ { 'id': 7, 'devId': 'A1B2C3D4E5F6', 'devType': 3, 'orgCode': 'ORG5', 'softName': 'Five BMS' } ]
}";

        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own folder and gateway.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "gateway_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 700 bytes of i * 7 truncated to a byte, compared whole after download.
        /// </summary>
        private readonly byte[] firmware = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
        private readonly GatewayServer gateway;

        public GatewayTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "download"));
            // The file name matches the soft named bms_v102.bin, so downloading by that name finds
            // it; bms_v103.bin has no file and its download fails.
            File.WriteAllBytes(Path.Combine(folder, "download", "bms_v102.bin"), firmware);
            File.WriteAllText(Path.Combine(folder, "gateway.json"), JObject.Parse(Data).ToString());
            gateway = new GatewayServer(80, folder);
            gateway.Start();
            Configure();
            // A fresh UserInfo so no login from another test carries over.
            SystemConfig.Ins().UserInfo = new UserInfo();
        }

        public void Dispose()
        {
            gateway.Stop();
            // Online and UserInfo live on shared statics, so they are reset for the next test.
            SystemContext.Online = false;
            SystemConfig.Ins().UserInfo = new UserInfo();
            Directory.Delete(folder, true);
        }

        private void Configure()
        {
            // No port in GwUrl: the gateway listens on 80, and SystemLoader counts only such a URL
            // as online.
            SystemConfig.Ins().GwUrl = "http://127.0.0.1";
            // SoftUrl ends with a slash so a soft name can be appended directly.
            SystemConfig.Ins().SoftUrl = "http://127.0.0.1/download/";
            // The saved config goes inside the test folder and is deleted with it.
            SystemConfig.Ins().ConfigPath = Path.Combine(folder, "Config");
        }

        private static JObject SavedConfig()
        {
            // The file name is joined with a backslash, so this path form holds on Windows.
            return JObject.Parse(File.ReadAllText(SystemConfig.Ins().ConfigPath + "\\system_info.json"));
        }

        private static string Hex(byte[] hash)
        {
            // Lower-case hex, the form the program's stored hashes are compared in.
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        // As LoginVm.LoginCmd fills the parameters.
        private static LoginEventArgs Login(string user, string password)
        {
            LoginParms parms = new LoginParms();
            parms.GwUrl = SystemConfig.Ins().GwUrl + "/verify/sign/login";
            parms.UserId = user;
            parms.Password = password;
            parms.DeviceId = PCSystemInfo.GetCpuID();
            parms.DevType = "1";
            parms.SoftType = "3";
            parms.AppVersion = "1.1";
            // TrySetResult keeps only the first result if the handler fires again.
            TaskCompletionSource<LoginEventArgs> done = new TaskCompletionSource<LoginEventArgs>();
            LoginHandler.LoginEventHandler handler = (s, e) => done.TrySetResult(e);
            SystemContext.LoginHandler.LoginResult += handler;
            try
            {
                SystemContext.LoginHandler.Login(parms);
                Assert.True(done.Task.Wait(5000), "no login result");
                return done.Task.Result;
            }
            finally
            {
                // The shared LoginHandler keeps subscribers, so this one is removed whatever
                // happens.
                SystemContext.LoginHandler.LoginResult -= handler;
            }
        }

        private static ApiEventArgs Next(BlockingCollection<ApiEventArgs> results)
        {
            // Fails the test if no result arrives within five seconds.
            Assert.True(results.TryTake(out ApiEventArgs e, 5000), "no api result");
            return e;
        }

        [Fact]
        public void LoginFillsUserInfoAndSavesIt_LogoutClearsTheSign()
        {
            LoginEventArgs e = Login("alice", "secret1");

            Assert.Equal(1, e.Status);
            UserInfo ui = SystemConfig.Ins().UserInfo;
            Assert.Equal("alice", ui.UserId);
            Assert.Equal("Alice", ui.NickName);
            string code = ui.Sign.Code;
            // The secret is the lower-case MD5 hex of the token's first six characters followed by
            // the code.
            Assert.Equal(Hex(MD5.HashData(Encoding.UTF8.GetBytes(ui.Sign.Token.Substring(0, 6) + code))), ui.Sign.Secrect);
            Assert.InRange(ui.Sign.DxTime, -2000, 2000);
            // The password is kept as the SHA-256 hex of the plain text; the saved file puts six
            // digits in front of that hash.
            string hash = Hex(SHA256.HashData(Encoding.UTF8.GetBytes("secret1")));
            Assert.Equal(hash, ui.Password);
            JObject saved = SavedConfig();
            Assert.Matches("^[0-9]{6}" + hash + "$", (string)saved["UserInfo"]["Password"]);
            Assert.Equal(ui.Sign.Token, (string)saved["UserInfo"]["Sign"]["Token"]);
            Assert.Equal("http://127.0.0.1", (string)saved["GwUrl"]);

            SystemConfig.Ins().Logout();

            Assert.False(SystemConfig.Ins().IsLogin());
            // Logout saves the config with the sign set to null.
            Assert.Equal(JTokenType.Null, SavedConfig()["UserInfo"]["Sign"].Type);
        }

        [Fact]
        public void LoginWithWrongPasswordGivesTheGatewaysMessage()
        {
            LoginEventArgs e = Login("alice", "wrong");

            Assert.Equal(0, e.Status);
            Assert.Equal("Wrong user name or password", e.Message);
            Assert.False(SystemConfig.Ins().IsLogin());
        }

        [Fact]
        public void StartLogsInWithTheSavedCredentials()
        {
            Login("alice", "secret1");
            // The token is kept so the restart can be shown to log in again rather than reuse it.
            string oldToken = SystemConfig.Ins().UserInfo.Sign.Token;
            // Saved again before the restart, as TopToolbarVm's app mode switch does.
            SystemConfig.Ins().UpdateInfo();
            string dataPath = SystemConfig.Ins().DataPath;
            // LoadConfig reads the saved file back; ConfigPath and DataPath are set again
            // afterwards so later saves and data files stay where this run expects them.
            SystemConfig.Ins().LoadConfig();
            SystemConfig.Ins().ConfigPath = Path.Combine(folder, "Config");
            SystemConfig.Ins().DataPath = dataPath;
            Assert.Equal("http://127.0.0.1", SystemConfig.Ins().GwUrl);
            Assert.Equal(Hex(SHA256.HashData(Encoding.UTF8.GetBytes("secret1"))), SystemConfig.Ins().UserInfo.Password);
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            SystemContext.SystemLoader.LoadCompleted += (s, e) => loaded.Set();

            SystemContext.SystemLoader.Start();

            // Online is already true when Start returns, while the load finishes later within five
            // seconds.
            Assert.True(SystemContext.Online);
            Assert.True(loaded.Wait(5000));
            // A new token shows Start logged in with the saved credentials.
            Assert.NotEqual(oldToken, SystemConfig.Ins().UserInfo.Sign.Token);
        }

        [Fact]
        public void StartWithAnUnreachableGatewayStaysOffline()
        {
            // A host name longer than DNS allows: it can't be pinged and nothing is looked up.
            SystemConfig.Ins().GwUrl = "http://" + new string('g', 300);
            SystemConfig.Ins().UserInfo.UserId = "alice";
            SystemConfig.Ins().UserInfo.Password = Hex(SHA256.HashData(Encoding.UTF8.GetBytes("secret1")));
            // Online is set true first so the test sees Start turn it off.
            SystemContext.Online = true;
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            SystemContext.SystemLoader.LoadCompleted += (s, e) => loaded.Set();

            SystemContext.SystemLoader.Start();

            Assert.False(SystemContext.Online);
            // No LoadCompleted within a second and no login: an offline start does not complete
            // the load.
            Assert.False(loaded.Wait(1000));
            Assert.False(SystemConfig.Ins().IsLogin());
        }

        [Fact]
        public void PasswordChangeLetsTheNewPasswordLogIn()
        {
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            UserApi api = new UserApi();
            api.ApiResult += (s, e) => results.Add(e);

            api.ModifyPassword("alice", "secret1", "newpw1");

            ApiEventArgs r = Next(results);
            Assert.Equal("mdf_pwd", r.Tag);
            Assert.Equal(1, r.Status);
            // The gateway is fresh for each test, so the changed password lasts only for this
            // test.
            Assert.Equal(0, Login("alice", "secret1").Status);
            Assert.Equal(1, Login("alice", "newpw1").Status);
        }

        [Fact]
        public void PasswordChangeWithAWrongOldPasswordGivesTheGatewaysMessage()
        {
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            UserApi api = new UserApi();
            api.ApiResult += (s, e) => results.Add(e);

            api.ModifyPassword("alice", "wrong", "newpw1");

            ApiEventArgs r = Next(results);
            Assert.Equal(0, r.Status);
            Assert.Equal("Wrong user name or old password", r.Message);
            // A refused change leaves the old password working.
            Assert.Equal(1, Login("alice", "secret1").Status);
        }

        [Fact]
        public void LoadDeviceTypeKeepsTheGatewaysTypesLessNineAndTen()
        {
            Login("alice", "secret1");
            // Cleared first so the SpinUntil below waits for the new list rather than an old one.
            SystemConfig.Ins().DevTypeList = null;

            SystemContext.SystemLoader.LoadDeviceType();

            Assert.True(SpinWait.SpinUntil(() => SystemConfig.Ins().DevTypeList != null, 5000));
            // Types 9 and 10 from the gateway are dropped and the rest keep the gateway's order.
            Assert.Equal(new[] { 3, 5 }, SystemConfig.Ins().DevTypeList.Select(t => t.DevType));
            Assert.Equal("BMS", SystemConfig.Ins().DevTypeList[0].DevTypeStr);
        }

        [Fact]
        public void LatestFirmwareIsFoundAndDownloadedAsBurnSoftVmDoes()
        {
            Login("alice", "secret1");
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            DeviceSoftApi api = new DeviceSoftApi();
            api.ApiResult += (s, e) => results.Add(e);

            api.LoadLatestDeviceSoft(SystemConfig.Ins().GwUrl + "/device/soft/of/type/" + 3 + "/latest", 3);

            // Tag "0" marks the latest-firmware result and "1" a download, as the checks below
            // show.
            ApiEventArgs latest = Next(results);
            Assert.Equal("0", latest.Tag);
            DeviceSoft soft = Assert.IsType<DeviceSoft>(latest.Result);
            // Version 1.02 is found although it is listed first in the gateway data.
            Assert.Equal("1.02", soft.VersionStr);
            string target = Path.Combine(folder, "fw.bin");

            api.DownloadSoft(SystemConfig.Ins().SoftUrl + soft.Name, target);

            ApiEventArgs done = Next(results);
            Assert.Equal("1", done.Tag);
            // A finished download reports the target path as its result.
            Assert.Equal(target, done.Result);
            Assert.Equal(firmware, File.ReadAllBytes(target));

            api.DownloadSoft(SystemConfig.Ins().SoftUrl + "bms_v103.bin", Path.Combine(folder, "fw103.bin"));

            ApiEventArgs failed = Next(results);
            // A missing file gives status 0 with the download tag.
            Assert.Equal((0, "1"), (failed.Status, failed.Tag));
        }

        [Fact]
        public void LatestFirmwareOfATypeWithoutFirmwareRaisesTheGatewaysMessage()
        {
            Login("alice", "secret1");
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            DeviceSoftApi api = new DeviceSoftApi();
            api.ApiResult += (s, e) => results.Add(e);

            api.LoadLatestDeviceSoft(SystemConfig.Ins().GwUrl + "/device/soft/of/type/" + 5 + "/latest", 5);

            ApiEventArgs none = Next(results);
            Assert.Equal(0, none.Status);
            Assert.Equal("0", none.Tag);
            // Type 5 has no firmware in the gateway data, so the gateway's message is passed on
            // with status 0.
            Assert.Equal("No firmware for device type 5", none.Message);
        }

        [Fact]
        public void LoadDeviceSoftListsTheTypesFirmwareLatestLast()
        {
            Login("alice", "secret1");
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            DeviceSoftApi api = new DeviceSoftApi();
            api.ApiResult += (s, e) => results.Add(e);

            api.LoadDeviceSoft(SystemConfig.Ins().GwUrl + "/device/soft/of/type/3", 3);

            List<DeviceSoft> softs = Assert.IsType<List<DeviceSoft>>(Next(results).Result);
            // The gateway lists 102 before 101; the list comes back with 101 first and the latest
            // last.
            Assert.Equal(new[] { 101, 102 }, softs.Select(s => s.Version));
        }

        [Fact]
        public void OrgLookUpsGiveTheDevicesRightAndOrgAndTheUsersOrg()
        {
            Login("alice", "secret1");
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            OrgApi api = new OrgApi();
            api.ApiResult += (s, e) => results.Add(e);

            // The right for this device id and type names ORG5, which leads to the org shown
            // below.
            api.GetOrgInfoOfDeviceByRight("A1B2C3D4E5F6", 3);

            ApiEventArgs byRight = Next(results);
            Assert.Equal(1, byRight.Status);
            ResponseResult resp = Assert.IsType<ResponseResult>(byRight.Result);
            Assert.Equal("Five BMS", Assert.IsType<OrgRight>(resp.Attributes["right"]).SoftName);
            Assert.Equal("Org Five", Assert.IsType<Org>(resp.Attributes["org"]).Name);

            api.GetOrgByUserId("alice");

            ApiEventArgs byUser = Next(results);
            Assert.Equal("0", byUser.Tag);
            // The user's org is found by the org's userId.
            Assert.Equal("ORG5", Assert.IsType<Org>(byUser.Result).Code);
        }

        [Fact]
        public void OnlineACompletePackIsPostedFiveSecondsAfterItWasFirstSeen()
        {
            Login("alice", "secret1");
            // Online is set so the upload store posts.
            SystemContext.Online = true;
            // Built as SystemContext.DataCenter builds its upload store.
            DataCenter dc = new DataCenter();
            dc.AddStore(new HttpDataStore(SystemConfig.Ins().GwUrl + "/data/bdd/upload"));
            string uploads = Path.Combine(folder, "uploads.txt");
            EvbebexMsg echo = new EvbebexMsg { Identifier = "00", Payload = new EchoData { DeviceId = "A1B2C3D4E5F6" } };
            EvbebexMsg bdd = new EvbebexMsg { Identifier = "00", Payload = new BmsData { Volt = 5230, Electric = -1500, Soc = 9550, ChgMos = true, ProtectStatus = new ProtectStatus() } };
            EvbebexMsg bidd = new EvbebexMsg { Identifier = "00", Payload = new BmsVoltsData { Volt = new List<int> { 3300, 3301 } } };

            // Echo, basic data and cell volts together make the complete pack; the posted record
            // joins their fields.
            dc.AddData("COM1", echo);
            dc.AddData("COM1", bdd);
            dc.AddData("COM1", bidd);
            // Timing starts once the pack is complete, since the post is expected five to eight
            // seconds later.
            Stopwatch seen = Stopwatch.StartNew();
            // Polling goes on feeding basic data until the store posts.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                dc.AddData("COM1", bdd);
                Thread.Sleep(200);
                return File.Exists(uploads);
            }, 8000));

            Assert.InRange(seen.ElapsedMilliseconds, 5000, 8000);
            JObject posted = JObject.Parse(File.ReadLines(uploads).First());
            Assert.Equal("A1B2C3D4E5F6", (string)posted["bmsId"]);
            Assert.Equal(5230, (int)posted["packVolt"]);
            Assert.Equal(-1500, (int)posted["current"]);
            Assert.Equal("3300,3301", (string)posted["volts"]);
            // mosInput follows ChgMos (true gives 1) and mosOutput DsgMos, left false here.
            Assert.Equal(1, (int)posted["mosInput"]);
            Assert.Equal(0, (int)posted["mosOutput"]);
        }

        [Fact]
        public void LicenceGainAndVerifyAreRefused()
        {
            Login("alice", "secret1");
            BlockingCollection<ApiEventArgs> results = new BlockingCollection<ApiEventArgs>();
            LicenseApi api = new LicenseApi();
            api.ApiResult += (s, e) => results.Add(e);
            BlockingCollection<HandlerEventArgs> verified = new BlockingCollection<HandlerEventArgs>();
            SnVerifyHandler verifier = new SnVerifyHandler();
            verifier.VerifyResult += (s, e) => verified.Add(e);

            // As GrantSnVm builds it: type, the chip ids and the soft version.
            api.GetDeviceLicense(SystemConfig.Ins().GwUrl + "/license/gain/type/3/chip/11/22/33/v/102");
            // The verify call runs alongside the gain call; each result is read from its own
            // collection.
            verifier.Verify("A1B2C3D4E5F6", "112233", "1234567890123456");

            ApiEventArgs gain = Next(results);
            Assert.Equal(0, gain.Status);
            Assert.Equal("No licence is granted by this gateway", gain.Message);
            // Both the gain and the verify are refused with the same gateway message.
            Assert.True(verified.TryTake(out HandlerEventArgs verify, 5000));
            Assert.Equal(0, verify.Status);
            Assert.Equal("No licence is granted by this gateway", verify.Message);
        }
    }
}

/*
 * Exercises PDA login and the file endpoints of the service logic against a freshly seeded test
 * database. Each login case expects a status code and a message with no session key. The image
 * test round-trips a bitmap through SaveImg and GetImg. The other tests read a defect image and
 * the upgrade package from folders under the application base directory.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Brisalin.IBOSS.PRD.Basics.BaseResources;
using Brisalin.IBOSS.PRD.WCF.DataModels;
using Xunit;
using Logic = Brisalin.IBOSS.PRD.Service.PDAModuleLogic.PDAModuleLogic;

namespace PDAModuleLogic.Tests
{
    /// <summary>
    /// PDA登录、应用文件
    /// </summary>
    public class LoginAndFilesTests
    {
        public LoginAndFilesTests()
        {
            // xUnit builds a new instance for every test, so this seeding runs before each one; no
            // script names are passed here.
            TestDatabase.Seed();
        }

        /// <summary>
        /// The rows walk the checks in order: unknown account, unknown user, wrong password,
        /// disabled user and locked user. The last row has valid credentials for U10 and still
        /// fails on the server lock check, so no row here gets a session key.
        /// </summary>
        [Theory]
        [InlineData("NONE", "U10", "pw10", LoginStatus.AccountNotFound, "帐套不存在")]
        [InlineData("ACC1", "U99", "pw10", LoginStatus.UserNotExsit, "该帐套不存在该用户")]
        [InlineData("ACC1", "U10", "pw20", LoginStatus.UserPasswordError, "用户密码不正确")]
        [InlineData("ACC1", "U13", "pw13", LoginStatus.UserIsShudDone, "用户停用")]
        [InlineData("ACC1", "U12", "pw12", LoginStatus.UserIsLocked, "用户被锁死")]
        [InlineData("ACC1", "U10", "pw10", LoginStatus.NOFIND_SERVER, "没有找到加服务器密锁")]
        public void LoginChecksAccountUserPasswordThenTheLicenceKey(string account, string user, string password, LoginStatus status, string message)
        {
            PDALoginResult result = Logic.DoPDALogin(new LoginRequestEntity { AccountCode = account, UserCode = user, Password = password });

            Assert.Equal((int)status, result.Status);
            Assert.Equal(message, result.Message);
            Assert.Null(result.SessionKey);
        }

        [Fact]
        public void SavedImageIsReadBackWithItsSize()
        {
            string current = Directory.GetCurrentDirectory();
            // The current directory moves to the temp folder around the calls, so a relative path
            // from SaveImg resolves there. The finally block puts it back even when a call throws.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            MemoryStream upload = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(24, 16))
            {
                bitmap.Save(upload, ImageFormat.Png);
            }
            // Rewind so SaveImg reads the PNG from its first byte.
            upload.Position = 0;

            string path;
            MemoryStream download = new MemoryStream();
            try
            {
                // The returned path lies under SYSTEM_TEMP_PATH and ends in .jpg although a PNG
                // was uploaded. The 24 by 16 size checked below shows that the image's dimensions
                // come back unchanged.
                path = Logic.SaveImg(upload);
                Logic.GetImg(path).CopyTo(download);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
            download.Position = 0;

            Assert.StartsWith(Constant.SYSTEM_TEMP_PATH + "/", path);
            Assert.EndsWith(".jpg", path);
            using (Image image = Image.FromStream(download))
            {
                Assert.Equal(new Size(24, 16), image.Size);
            }
        }

        [Fact]
        public void DefectImageIsReadInsideTheApplicationFolderOnly()
        {
            // The file goes beside the test binaries because the relative path
            // "DefectImage/d1.jpg" passed below is expected to resolve against the application
            // base directory.
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "DefectImage"));
            File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "DefectImage", "d1.jpg"), new byte[] { 1, 2, 3 });

            using (Stream stream = Logic.BindDefectImage("DefectImage/d1.jpg"))
            {
                Assert.Equal(3, stream.Length);
            }
            // A path that climbs out with ".." is rejected with ArgumentException instead of being
            // read.
            Assert.Throws<ArgumentException>(() => Logic.BindDefectImage("../Config.ini"));
        }

        [Fact]
        public void AutoUpgradeSendsTheConfiguredApk()
        {
            // AutoUpgrade takes no argument, and the test expects it to stream exactly the bytes
            // written to Upgrade/PDA.apk.
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Upgrade"));
            File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "Upgrade", "PDA.apk"), new byte[] { 80, 75, 3, 4 });

            using (Stream stream = Logic.AutoUpgrade())
            {
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                Assert.Equal(new byte[] { 80, 75, 3, 4 }, bytes.ToArray());
            }
        }
    }
}

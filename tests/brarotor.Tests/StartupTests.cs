using System;
using System.IO;
using System.Reflection;
using System.Text;
using BraroTor.Client.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraroTor.Tests
{
    [Collection("brarotor")]
    public class StartupTests
    {
        private readonly ClientFixture _fixture;

        public StartupTests(ClientFixture fixture)
        {
            _fixture = fixture;
            _fixture.NewServiceInterface();
        }

        private static void FirstRun(bool first)
        {
            typeof(Settings).GetProperty("IsNewCreated").SetValue(null, first);
        }

        private static JObject Saved()
        {
            return JObject.Parse(File.ReadAllText(GlobalInfo.AppDataFolder + "vpn.settings"));
        }

        [Fact]
        public void Switches_are_written_into_the_settings()
        {
            GlobalInfo.Settings = new SettingsData { Token = "token" };
            GlobalInfo.IsDebugMode = false;

            Assert.True(new AppStartup().HandleCommandLine(new[] { "brarotor.exe", "-debug", "-tray", "-a", "{\"ref\":\"a1\"}", "-u", "uuid-1", "-iap" }));

            Assert.True(GlobalInfo.IsDebugMode);
            Assert.True(GlobalInfo.Settings.StartMinimized);
            var saved = Saved();
            Assert.Equal("{\"ref\":\"a1\"}", (string)saved["AdditionalJson"]);
            Assert.Equal("uuid-1", (string)saved["UUID"]);
            Assert.True((bool)saved["IAP"]);
            GlobalInfo.IsDebugMode = false;
        }

        [Fact]
        public void The_installer_data_of_i_is_taken_on_the_first_run_only()
        {
            string installer = WriteSignedProgram("{\"ref\":\"installer\"}");
            var args = new[] { "brarotor.exe", "-i", Convert.ToBase64String(Encoding.ASCII.GetBytes(installer)) };
            try
            {
                GlobalInfo.Settings = new SettingsData();
                FirstRun(false);
                new AppStartup().HandleCommandLine(args);
                Assert.Null(GlobalInfo.Settings.AdditionalJson);

                FirstRun(true);
                new AppStartup().HandleCommandLine(args);
                Assert.Equal("{\"ref\":\"installer\"}", (string)Saved()["AdditionalJson"]);
            }
            finally
            {
                FirstRun(false);
                File.Delete(installer);
            }
        }

        [Fact]
        public void Switches_lacking_their_value_or_a_token_change_nothing()
        {
            GlobalInfo.Settings = new SettingsData { UUID = "kept" };
            FirstRun(true);
            try
            {
                Assert.True(new AppStartup().HandleCommandLine(new[] { "brarotor.exe", "-tray", "-u", "-a", " ", "-i" }));
            }
            finally
            {
                FirstRun(false);
            }

            Assert.False(GlobalInfo.Settings.StartMinimized);
            Assert.Equal("kept", GlobalInfo.Settings.UUID);
            Assert.Null(GlobalInfo.Settings.AdditionalJson);
        }

        [Fact]
        public void A_hibernation_launch_ends_the_run_unless_autostart_is_on()
        {
            GlobalInfo.Settings = new SettingsData { AutosStart = false };
            Assert.False(new AppStartup().HandleCommandLine(new[] { "brarotor.exe", "hibernation" }));

            GlobalInfo.Settings.AutosStart = true;
            Assert.True(new AppStartup().HandleCommandLine(new[] { "brarotor.exe", "hibernation" }));
        }

        [Fact]
        public void The_log_shortcut_is_looked_up_under_the_name_it_is_made_with()
        {
            // Making a shortcut needs Windows Script Host; an existing one must not be made again.
            string shortcut = Path.Combine(Path.GetDirectoryName(typeof(AppStartup).Assembly.Location), "debuglog.lnk");
            File.WriteAllText(shortcut, "");
            try
            {
                new AppStartup().CreateLogShortcut();
            }
            finally
            {
                File.Delete(shortcut);
            }
        }

        /// <summary>
        /// A PE32 skeleton whose certificate table (16 bytes at 0x200) is followed by the data.
        /// </summary>
        private static string WriteSignedProgram(string appended)
        {
            var file = new byte[0x210];
            file[0] = (byte)'M';
            file[1] = (byte)'Z';
            BitConverter.GetBytes(0x80).CopyTo(file, 0x3C);
            BitConverter.GetBytes(0x00004550).CopyTo(file, 0x80);
            BitConverter.GetBytes((ushort)0x10b).CopyTo(file, 0x80 + 24);
            BitConverter.GetBytes(0x200).CopyTo(file, 0x80 + 24 + 96 + 32);
            BitConverter.GetBytes(16).CopyTo(file, 0x80 + 24 + 96 + 36);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            File.AppendAllText(path, appended);
            return path;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Calmedor.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Json_round_trips_through_a_file()
        {
            var path = Path.GetTempFileName();
            JsonHelper.SerializeToFile(new Dictionary<string, int> { ["port"] = 443 }, path);

            Assert.Equal(443, JsonHelper.DeserializeFromFile<Dictionary<string, int>>(path)["port"]);
            Assert.Equal(new[] { 1, 2 }, JsonHelper.DeserializeFromBytes<int[]>(JsonHelper.SerializeToBytes(new[] { 1, 2 })));
        }

        [Fact]
        public void Hash_gives_lower_case_hex()
        {
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashHelper.GetSha256().ComputeHash("abc"));
        }

        [Fact]
        public void SafeDelete_removes_a_folder_with_its_files_and_ignores_a_missing_path()
        {
            var folder = Path.Combine(Path.GetTempPath(), "calmedor-del-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "x"), "x");

            IOHelper.SafeDelete(folder);
            IOHelper.SafeDelete(folder);

            Assert.False(Directory.Exists(folder));
        }

        [Theory]
        [InlineData("a-b-b", "b", "c", "a-c-b")]
        [InlineData("a-b", "x", "c", "a-b")]
        public void ReplaceFirst_replaces_only_the_first_match(string text, string search, string replace, string expected)
        {
            Assert.Equal(expected, text.ReplaceFirst(search, replace));
        }

        [Fact]
        public void FixedSizedQueue_drops_the_oldest()
        {
            var queue = new FixedSizedQueue<int>(3);
            for (var i = 1; i <= 5; i++)
                queue.Enqueue(i);

            Assert.Equal(new[] { 3, 4, 5 }, queue.ToArray());
        }

        [Fact]
        public void SafeRunner_swallows_the_failure_and_gives_the_fallback()
        {
            SafeRunner.Catch(() => throw new InvalidOperationException());

            Assert.Equal("fallback", SafeRunner.Catch<string>(() => throw new InvalidOperationException(), "fallback"));
        }

        [Fact]
        public void ProcessHelper_returns_when_the_child_writes_much_to_standard_error()
        {
            // 200000 bytes on standard error fill its pipe before standard output ends.
            var run = System.Threading.Tasks.Task.Run(() => ProcessHelper.Start("/bin/sh", "-c \"yes e | head -c 200000 1>&2; echo done\""));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, run.Result.ExitCode);
            Assert.StartsWith("done", run.Result.Output);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Calmedor.Common.Tests
{
    public class FilesCopierTests
    {
        private readonly string source;
        private readonly string destination;

        public FilesCopierTests()
        {
            var root = Path.Combine(Path.GetTempPath(), "calmedor-copy-" + Guid.NewGuid().ToString("N"));
            // The copier cuts the source folder off each full path, so it is given with its separator.
            source = Path.Combine(root, "src") + Path.DirectorySeparatorChar;
            destination = Path.Combine(root, "dst");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(source, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "new b");
            File.WriteAllText(Path.Combine(destination, "a.txt"), "old a");
        }

        [Fact]
        public void Copy_puts_every_file_in_place()
        {
            new FilesCopier().Copy(source, destination, path => true);

            Assert.Equal("new a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));
            Assert.Equal(new[] { Path.Combine(destination, "a.txt") }, Directory.GetFiles(destination));
        }

        [Fact]
        public void Failed_verification_leaves_the_destination_untouched()
        {
            var error = Assert.Throws<FilesCopierException>(() =>
                new FilesCopier().Copy(source, destination, path => !path.EndsWith("b.txt")));

            Assert.Equal(FilesCopierFailure.Verify, error.Reason);
            Assert.Equal("old a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(destination, "sub")));
        }

        [Fact]
        public void Failed_copy_restores_every_original_file()
        {
            Directory.CreateDirectory(Path.Combine(destination, "sub"));
            File.WriteAllText(Path.Combine(destination, "sub", "b.txt"), "old b");
            var copier = new FilesCopier();
            // The file copied last vanishes after the checks, so it fails after the others were copied.
            var last = Directory.GetFiles(source, "*.*", SearchOption.AllDirectories).Last();
            copier.OnCopying += (s, e) => File.Delete(last);

            var error = Assert.Throws<FilesCopierException>(() => copier.Copy(source, destination, null));

            Assert.Equal(FilesCopierFailure.Rollback, error.Reason);
            Assert.Equal("old a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("old b", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));
            Assert.Empty(Directory.GetFiles(destination, "*.temp", SearchOption.AllDirectories));
        }
    }
}

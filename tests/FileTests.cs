/*
 * Writes data to a temporary file with Bin2File and reads it back with File2Bin, in byte and
 * string modes, and checks how both report bad input.
 */
using System;
using System.IO;
using Mellaria.SAF.ServFunctions;
using Xunit;

namespace Mellaria.SAF.Tests
{
    public class FileTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own file name, which
        /// Dispose then deletes.
        /// </summary>
        private readonly string mFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

        public void Dispose()
        {
            File.Delete(mFile);
        }

        [Fact]
        public void BinaryRoundTripGivesBackTheBytesWritten()
        {
            // The bytes include both ends of the range, 0 and 255.
            var data = new byte[] { 0, 1, 254, 255, 10 };
            Assert.True(SAFServFunctions.Bin2File(mFile, data));
            Assert.Equal(data, (byte[])SAFServFunctions.File2Bin(mFile));
        }

        [Fact]
        public void TextRoundTripGivesBackTheText()
        {
            const string text = "põhivara\r\nмагазин";
            Assert.True(SAFServFunctions.Bin2File(mFile, text, SAFServFunctions.ReadMode.sString));
            Assert.Equal(text, SAFServFunctions.File2Bin(mFile, SAFServFunctions.ReadMode.sString));
        }

        [Fact]
        public void BadDataAndMissingFileFail()
        {
            // A string passed without sString mode is refused, so the file is expected to be
            // absent and reading it gives null.
            Assert.False(SAFServFunctions.Bin2File(mFile, "not bytes"));
            Assert.Null(SAFServFunctions.File2Bin(mFile));
        }
    }
}

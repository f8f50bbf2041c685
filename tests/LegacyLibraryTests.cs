/*
 * Checks two static helpers of the legacy library: loading the settings file, and rewriting
 * session records inside a prepared video file. The settings tests set the file's contents through
 * LegacySettingsFile and put the earlier file back afterwards. The video tests check that the
 * records are rewritten without changing the file's length, and that a record with too little room
 * is rejected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AVSLegacyLibrary;
using Xunit;

namespace AvsLegacySupport.Tests
{
    public class LegacyLibraryTests
    {
        [Fact]
        public void SettingsAreReadFromTheFileInTheSerializerFormat()
        {
            using (new LegacySettingsFile(LegacySettingsFile.Xml("127.0.0.1:8123", 12, false)))
            {
                // Both GetLegacySettings and GetTargetAddress read the same file, so they must
                // agree.
                AVSLegacySupportSettings settings = AVSLegacyLibrary.AVSLegacyLibrary.GetLegacySettings();
                Assert.Equal("127.0.0.1:8123", settings.TargetAddress);
                Assert.Equal(12, settings.KeepAlive);
                Assert.False(settings.Logging);
                Assert.Equal("127.0.0.1:8123", AVSLegacyLibrary.AVSLegacyLibrary.GetTargetAddress());
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("this is not xml")]
        public void SettingsFallBackToTheDefaultsWhenTheFileIsMissingOrUnreadable(string contents)
        {
            using (new LegacySettingsFile(contents))
            {
                AVSLegacySupportSettings settings = AVSLegacyLibrary.AVSLegacyLibrary.GetLegacySettings();
                AVSLegacySupportSettings defaults = new AVSLegacySupportSettings();
                Assert.Equal(defaults.TargetAddress, settings.TargetAddress);
                // The defaults are KeepAlive 5 and Logging true, both when the file is missing and
                // when it cannot be parsed.
                Assert.Equal(5, settings.KeepAlive);
                Assert.True(settings.Logging);
            }
        }

        [Fact]
        public void AdjustPreparedInfoVideoRewritesEveryRecordInPlace()
        {
            string prepared = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "preparedInfoVideo.264");
            string session = Guid.NewGuid().ToString();
            // Code page 1252 maps each byte to one character, so string lengths and offsets below
            // are byte counts.
            Encoding latin = Encoding.GetEncoding(1252);
            string original = File.ReadAllText(prepared, latin);

            string written = AVSLegacyLibrary.AVSLegacyLibrary.AdjustPreparedInfoVideo("10.1.2.3", prepared, "127.0.0.1:8080", session);

            string content = File.ReadAllText(written, latin);
            // Equal lengths show the records were overwritten in place, padded to their old size,
            // and not inserted.
            Assert.Equal(original.Length, content.Length);
            string record = "<Recording><SessionAddress>127.0.0.1:8080</SessionAddress><SessionGuid>" + session + "</SessionGuid></Recording>";
            int records = original.Split(new[] { "<Recording>" }, StringSplitOptions.None).Length - 1;
            // The prepared file must hold at least two records, so that rewriting every record is
            // actually tested.
            Assert.True(records >= 2);
            Assert.Equal(records, content.Split(new[] { record }, StringSplitOptions.None).Length - 1);
            // The bytes before the first record are left as they were.
            Assert.Equal(original.Substring(0, original.IndexOf("<Recording")), content.Substring(0, content.IndexOf("<Recording")));
            // So are the bytes after the last record: the video data goes on right behind it.
            int tail = original.LastIndexOf("</Recording>") + "</Recording>".Length;
            Assert.Equal(original.Substring(tail), content.Substring(tail));

            string folder = Path.GetDirectoryName(written);
            // Four copies named tempVideo0 to tempVideo3, with the first argument's address as
            // suffix, must match the returned file byte for byte.
            foreach (int n in Enumerable.Range(0, 4))
            {
                Assert.Equal(File.ReadAllBytes(written), File.ReadAllBytes(Path.Combine(folder, "tempVideo" + n + "_10.1.2.3")));
            }
        }

        [Fact]
        public void AdjustPreparedInfoVideoRejectsARecordTooShortForTheData()
        {
            string prepared = Path.Combine(TestFolder.Create(), "short.264");
            // The record's contents are far shorter than the new address and guid, so the rewrite
            // cannot fit.
            File.WriteAllText(prepared, "\x01\x02<Recording>short</Recording> \x03");

            // Assert.Throws matches the exact type, so the library must throw a plain Exception.
            Exception error = Assert.Throws<Exception>(() =>
                AVSLegacyLibrary.AVSLegacyLibrary.AdjustPreparedInfoVideo("10.1.2.4", prepared, "127.0.0.1:8080", Guid.NewGuid().ToString()));
            Assert.Contains("Not enough space", error.Message);
        }
    }
}

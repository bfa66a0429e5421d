/*
 * Exercises analog stepping, ramping and conversions, byte and hex-escape copying, hex dumps, file
 * writes and listings, file event text and flag watching. Timed behavior is checked by collecting
 * reports in concurrent queues and polling them with DriverTests.waitFor. File tests work in fresh
 * temporary directories.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class SupportTests
    {
        /// <summary>
        /// A concurrent queue is used because the test thread polls and reads it while reports keep
        /// arriving through onAnalog.
        /// </summary>
        private static ConcurrentQueue<ushort> reports(SOLNOTECAnalog analog)
        {
            ConcurrentQueue<ushort> seen = new ConcurrentQueue<ushort>();
            analog.onAnalog += seen.Enqueue;
            return seen;
        }

        [Fact]
        public void AnalogHeldStopsAtMaxAndMinAndStopEndsStepping()
        {
            using SOLNOTECAnalog analog = new SOLNOTECAnalog() { Min = 1, Max = 3, startTimer = 50, incrementTimer = 50 };
            ConcurrentQueue<ushort> seen = reports(analog);
            // Holding raise steps by one per tick from 1 up to Max 3, and holding lower steps back
            // down to Min 1. Waiting for a second 1 proves the descent finished, and the exact
            // sequence 1,2,3,2,1 shows that neither limit is overshot or repeated.
            analog.Raise(true);
            Assert.True(DriverTests.waitFor(() => seen.Contains((ushort)3)));
            analog.Raise(false);
            analog.Lower(true);
            Assert.True(DriverTests.waitFor(() => seen.Count(v => v == 1) == 2));
            analog.Lower(false);
            Assert.Equal(new ushort[] { 1, 2, 3, 2, 1 }, seen);

            analog.Max = 1000;
            analog.Raise(true);
            Assert.True(DriverTests.waitFor(() => analog.uShortValue >= 5));
            // Stop halts stepping even though raise is still held, so the value must stay
            // unchanged across 200 ms.
            analog.Stop();
            ushort stopped = analog.uShortValue;
            Thread.Sleep(200);
            Assert.Equal(stopped, analog.uShortValue);
        }

        [Fact]
        public void AnalogRampsToItsTargetAndUpdateReportsOnce()
        {
            using SOLNOTECAnalog analog = new SOLNOTECAnalog();
            ConcurrentQueue<ushort> seen = reports(analog);
            analog.Ramp(40);
            Assert.True(DriverTests.waitFor(() => seen.LastOrDefault() == 40));
            // Ramping toward 40 reports only non-decreasing values.
            Assert.Equal(seen.OrderBy(v => v), seen);
            analog.updateAnalog(7);
            Assert.Equal(new ushort[] { 40, 7 }, seen.TakeLast(2));
            // updateAnalog reports the new value exactly once, after the ramp's final 40.
            Assert.Equal(1, seen.Count(v => v == 7));
        }

        [Fact]
        public void AnalogConversionsAtTheirEdges()
        {
            // Inputs below 0 clamp to 0 and inputs above 100 clamp to 65535, so -5 and 150 match
            // the 0 and 100 results.
            Assert.Equal(new ushort[] { 0, 0, 658, 32900, 65142, 65535, 65535 }, new[] { -5, 0, 1, 50, 99, 100, 150 }.Select(SOLNOTECAnalog.ToCrestron));
            // FromCrestron maps the same points back to their original percentages.
            Assert.Equal(new ushort[] { 0, 1, 50, 99, 100 }, new ushort[] { 0, 658, 32900, 65142, 65535 }.Select(SOLNOTECAnalog.FromCrestron));
            Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
            // A reversed output range maps the top input 10 to the output end -100.
            Assert.Equal(-100, SOLNOTECAnalog.Scale(10, 0, 10, 100, -100));
            // An empty input range, 3 to 3, is expected to yield the output start 7 rather than
            // fail.
            Assert.Equal(7, SOLNOTECAnalog.Scale(5, 3, 3, 7, 9));
        }

        [Fact]
        public void CopyRoundTripsBytesAndReadsHexEscapes()
        {
            byte[] all = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            // All 256 byte values must survive the conversion to a string and back.
            Assert.Equal(all, SOLNOTECCopy.StringToBytes(SOLNOTECCopy.BytesToString(all)));
            // \x41 and \x5a become A and Z, while the bad escape \xZ1 and the truncated \x4 stay
            // as literal text.
            Assert.Equal("AbZ\\xZ1\\x4", SOLNOTECCopy.ToBinaryString("\\x41b\\x5a\\xZ1\\x4"));
            Assert.Equal("zA", SOLNOTECCopy.ToBinaryString("z\\x41"));
        }

        [Fact]
        public void DumpStartsANewLineEveryTwentyBytes()
        {
            string dump = SOLNOTECDump.Hex("lead", new byte[41]);
            Assert.StartsWith("lead", dump);
            // 41 bytes split into lines of 20, 20 and 1, so the space counts 19, 19 and 0 show
            // single spaces only between bytes on a line.
            Assert.Equal(new[] { 19, 19, 0 }, dump.Split(aa.hm(-825088406)).Select(line => line.Count(c => c == ' ')));
            Assert.Equal("lead", SOLNOTECDump.Hex("lead", new byte[0]));
        }

        [Fact]
        public void FileWritesDeletesAndListsWithoutTempFiles()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            SOLNOTECFile.WriteAtomic(dir, "b", "one");
            SOLNOTECFile.WriteAtomic(dir, "b", "two");
            SOLNOTECFile.WriteAtomic(dir, "B", "x");
            SOLNOTECFile.WriteAtomic(dir, "a", "first");
            File.WriteAllText(Path.Combine(dir, "c.tmp"), "");
            SOLNOTECFile.SetFlag(dir, "a", true);
            Assert.Equal("two", File.ReadAllText(Path.Combine(dir, "b")));
            Assert.Equal("first", File.ReadAllText(Path.Combine(dir, "a")));
            // Writing "b" again replaces its contents, and "B" stays a separate file. The listing
            // is ordinal-sorted, with uppercase first, and leaves out "c.tmp". Setting a flag on
            // the existing "a" keeps its text.
            Assert.Equal(new[] { "B", "a", "b" }, SOLNOTECFile.List(dir));
            // Clearing the flag removes "a", as the later Exists and List checks confirm.
            SOLNOTECFile.SetFlag(dir, "a", false);
            SOLNOTECFile.Delete(dir, "B");
            Assert.False(SOLNOTECFile.Exists(dir, "a"));
            Assert.Equal(new[] { "b" }, SOLNOTECFile.List(dir));
            // A missing directory lists as empty rather than failing.
            Assert.Empty(SOLNOTECFile.List(Path.Combine(dir, "none")));
        }

        [Fact]
        public void FileEventTextTellsRenamesFromOtherChanges()
        {
            SOLNOTECFileEvent renamed = new SOLNOTECFileEvent() { change = SOLNOTECFileChange.Renamed, oldRelativePath = "a.tmp", relativePath = "a" };
            SOLNOTECFileEvent created = new SOLNOTECFileEvent() { change = SOLNOTECFileChange.Created, relativePath = "a" };
            // The renamed event's text includes both the old and new paths, while other changes
            // include only one path.
            Assert.Equal(string.Format(aa.hm(-825084800), SOLNOTECFileChange.Renamed, "a.tmp", "a"), renamed.ToString());
            Assert.Equal(string.Format(aa.hm(-825005479), SOLNOTECFileChange.Created, "a"), created.ToString());
        }

        [Fact]
        public void FileFlagReportsSetAndClearUntilDisposed()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            ConcurrentQueue<bool> seen = new ConcurrentQueue<bool>();
            SOLNOTECFile.SetFlag(dir, "old", true);
            // A flag that is already set reports true once on Start, giving the first true in the
            // queue.
            using (SOLNOTECFileFlag existing = new SOLNOTECFileFlag(dir, "old") { onChanged = seen.Enqueue })
                existing.Start();

            SOLNOTECFileFlag flag = new SOLNOTECFileFlag(dir, "flag") { onChanged = seen.Enqueue };
            flag.Start();
            SOLNOTECFile.SetFlag(dir, "flag", true);
            Assert.True(DriverTests.waitFor(() => flag.isSet));
            SOLNOTECFile.SetFlag(dir, "flag", false);
            Assert.True(DriverTests.waitFor(() => !flag.isSet));
            flag.Dispose();
            // After Dispose, setting the flag again must add no report within 500 ms, so the queue
            // stays true, true, false.
            SOLNOTECFile.SetFlag(dir, "flag", true);
            Thread.Sleep(500);
            Assert.Equal(new[] { true, true, false }, seen);
        }
    }
}

/*
 * xUnit tests of the defragmentation core. One test runs a defragmentation on volume 0 and checks
 * the order of the progress codes it raises. Another compares the volume list with DriveInfo. The
 * rest give hand-built inputs to the static helpers that find free runs in a volume bitmap, pick
 * fragmented files, choose a target run and convert 64-bit numbers.
 */
using JetDrive.Defragmentation;
using JetDriveDefrag.DefragCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Win32_API;
using Xunit;

namespace JetDrive.Tests {
    public class DefragCoreTests {
        [Fact]
        public void RunOnAVolumeThatCantBeOpenedBeginsWithAnalyzeStartAndEndsWithOneDefragStop() {
            Dictionary<int, DriveObject> volumes = new DefragFactory().FetchVolumes();
            Assert.NotEmpty(volumes);
            DefragCoreInterface dci = new DefragCoreInterface();
            List<DefragCoreInterface.DefragActionCode> codes = new List<DefragCoreInterface.DefragActionCode>();
            ManualResetEventSlim stopped = new ManualResetEventSlim();
            // The list is locked both here and where it is checked, because the handler and the
            // assertions may run on different threads.
            dci.defragAction += code => {
                lock (codes) {
                    codes.Add(code);
                }
                if (code == DefragCoreInterface.DefragActionCode.DefragStop) {
                    stopped.Set();
                }
            };

            dci.StartDefragmentation(volumes[0], DefragStrategies.FREE_SPACE_CONSOLIDATION_MATT, 100);

            // Waits up to 30 seconds for DefragStop, then sleeps 200 ms so that any code raised
            // after it would reach the list before the tests that it is last and occurs only once.
            Assert.True(stopped.Wait(TimeSpan.FromSeconds(30)));
            Thread.Sleep(200);
            lock (codes) {
                Assert.Equal(DefragCoreInterface.DefragActionCode.AnalyzeStart, codes.First());
                Assert.Equal(DefragCoreInterface.DefragActionCode.DefragStop, codes.Last());
                Assert.Single(codes, code => code == DefragCoreInterface.DefragActionCode.DefragStop);
            }
        }

        [Fact]
        public void FetchVolumesKeysTheReadyFixedAndRemovableDrivesByARunningIndex() {
            // Only ready fixed or removable drives are expected, in DriveInfo order, with the
            // trailing backslash removed, so "C:\" is expected as "C:".
            string[] expected = DriveInfo.GetDrives()
                .Where(drive => (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable) && drive.IsReady)
                .Select(drive => drive.Name.TrimEnd('\\')).ToArray();

            Dictionary<int, DriveObject> volumes = new DefragFactory().FetchVolumes();

            // The keys must be exactly 0 to n-1, and key i must hold the i-th expected drive.
            Assert.Equal(Enumerable.Range(0, expected.Length), volumes.Keys.OrderBy(key => key));
            Assert.Equal(expected, volumes.Keys.OrderBy(key => key).Select(key => volumes[key].driveLetter));
        }

        [Fact]
        public void FreeRunsComeFromTheClearBitsAndGoOnAcrossPiecesOfTheBitmap() {
            List<FreeClusterRun> runs = new List<FreeClusterRun>();

            // Clusters 0-3 used, 4-8 free, 9-14 used, 15 free.
            DriveObject.addFreeRuns(runs, new byte[] { 0xFF, 0x0F, 0x7E }, 1, 0, 16);
            // The next piece starts at 16: 16-18 free; the bits past its 3 clusters don't count.
            DriveObject.addFreeRuns(runs, new byte[] { 0x00 }, 0, 16, 3);

            // Reading low bit first from the second byte, 0x0F marks clusters 0-3 used and 4-7
            // free, and 0x7E leaves 8 and 15 free. That gives (4, 5). The run still open at 15 is
            // then extended by the next piece's clusters 16-18 instead of a new run being started,
            // which gives (15, 4).
            Assert.Equal(new[] { (4L, 5L), (15L, 4L) }, runs.Select(run => (Helpers.Int64FromLargeInteger(run.startLCN), run.ClusterCount)));
        }

        [Fact]
        public void OnlyFragmentedMovableNonSystemFilesAreChosenUpToThePercent() {
            FileClusters fragmented1 = file(2, true, false);
            FileClusters fragmented2 = file(3, true, false);
            List<FileClusters> files = new List<FileClusters> {
                file(1, true, false), file(2, false, false), file(2, true, true), fragmented1, fragmented2
            };

            // The single-extent file, the unmovable file and the system file are all left out. At
            // 100 both fragmented files are chosen in list order; at 50 only the first of the two
            // is chosen.
            Assert.Equal(new[] { fragmented1, fragmented2 }, DefragCoreInterface.selectFragmented(files, 100));
            Assert.Equal(new[] { fragmented1 }, DefragCoreInterface.selectFragmented(files, 50));
        }

        [Fact]
        public void TheLowestFreeRunThatHoldsTheFileIsTaken() {
            FreeClusterRun small = run(10, 2);
            FreeClusterRun fits = run(20, 5);
            List<FreeClusterRun> runs = new List<FreeClusterRun> { small, fits, run(40, 50) };

            // The 2-cluster run at 10 is too small, so the run at 20, which holds exactly 5
            // clusters, is taken ahead of the larger run at 40; no run holds 51 clusters, so the
            // result is null.
            Assert.Same(fits, DefragCoreInterface.findFreeRun(runs, 5));
            Assert.Null(DefragCoreInterface.findFreeRun(runs, 51));
        }

        [Fact]
        public void LargeIntegersKeepNegativeAndLargeNumbers() {
            Assert.Equal(-1, Helpers.Int64FromLargeInteger(Helpers.LargeIntegerFromInt64(-1)));
            // 0x123456789A needs more than 32 bits, so its high half is 0x12 and the round trip
            // has to rebuild both halves.
            Assert.Equal(0x123456789AL, Helpers.Int64FromLargeInteger(Helpers.LargeIntegerFromInt64(0x123456789AL)));
        }

        private static FileClusters file(int extents, bool moveable, bool systemFile) {
            // The Extents array is sized to the extent count, so the two always agree.
            return new FileClusters { ExtentsCount = extents, Extents = new Extent[extents], Moveable = moveable, systemFile = systemFile };
        }

        private static FreeClusterRun run(long start, long count) {
            return new FreeClusterRun { startLCN = Helpers.LargeIntegerFromInt64(start), ClusterCount = count };
        }
    }
}

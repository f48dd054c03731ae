/*
 * Tests of the drive-kind probe. getDrives must return one Hdd for each DriveInfo entry, in the
 * same order. Under these test conditions both probes are expected to end in error and the kind to
 * be UNSURE. determine turns a USB flag and the seek and rotation results into a kind.
 */
using JetDrive.HddCheck;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace JetDrive.Tests {
    public class HddTypeTests {
        [Fact]
        public void GetDrivesListsEveryDriveAndLeavesItUnsureWhereTheProbeCantRun() {
            DriveInfo[] drives = DriveInfo.GetDrives();

            // With both probes in their error states, determine receives two errors and returns
            // UNSURE, which matches the last InlineData row below.
            List<Hdd> hdds = new HddType().getDrives(false);

            Assert.Equal(drives.Length, hdds.Count);
            for (int i = 0; i < hdds.Count; i++) {
                Assert.Equal(drives[i].Name, hdds[i].Drive.Name);
                Assert.Equal(Hdd.hddstate.errorseek, hdds[i].seek);
                Assert.Equal(Hdd.hddstate.errorrotation, hdds[i].rotation);
                Assert.Equal(Hdd.HddDeterminedType.UNSURE, hdds[i].determinedType);
            }
        }

        /// <summary>
        /// The rows show that a known rotation result decides the kind: no rotation gives SSD even
        /// when seeking works, and rotation gives NON_SSD. When rotation is an error, seek decides
        /// instead: cantseek gives SSD and canseek gives NON_SSD. Two errors give UNSURE. The
        /// single USB row, with cantseek and no rotation, gives PROBABLY_USB.
        /// </summary>
        [Theory]
        [InlineData(true, Hdd.hddstate.cantseek, Hdd.hddstate.norotation, Hdd.HddDeterminedType.PROBABLY_USB)]
        [InlineData(false, Hdd.hddstate.cantseek, Hdd.hddstate.errorrotation, Hdd.HddDeterminedType.SSD)]
        [InlineData(false, Hdd.hddstate.canseek, Hdd.hddstate.norotation, Hdd.HddDeterminedType.SSD)]
        [InlineData(false, Hdd.hddstate.errorseek, Hdd.hddstate.rotation, Hdd.HddDeterminedType.NON_SSD)]
        [InlineData(false, Hdd.hddstate.canseek, Hdd.hddstate.errorrotation, Hdd.HddDeterminedType.NON_SSD)]
        [InlineData(false, Hdd.hddstate.errorseek, Hdd.hddstate.errorrotation, Hdd.HddDeterminedType.UNSURE)]
        public void DetermineTellsTheKindFromTheProbes(bool usb, Hdd.hddstate seek, Hdd.hddstate rotation, Hdd.HddDeterminedType expected) {
            Assert.Equal(expected, HddType.determine(usb, seek, rotation));
        }
    }
}

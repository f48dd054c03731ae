using JetDrive.HddCheck;

namespace JetDrive.Defragmentation {
    /// <summary>
    /// A drive of the drive list with its volume.
    /// </summary>
    public class DriveObjectHdd : Hdd {
        public DriveObject driveObject;
    }
}

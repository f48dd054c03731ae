/*
 * Turns the ready fixed and removable drives into DriveObjects that hold only their letter and
 * label, for a later run to fill in.
 */
using AbLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace JetDrive.Defragmentation {
    public class DefragFactory {
        /// <summary>
        /// One volume for each ready fixed or removable drive, keyed by a running index. It logs
        /// what fails and never throws.
        /// </summary>
        public Dictionary<int, DriveObject> FetchVolumes() {
            Dictionary<int, DriveObject> volumes = new Dictionary<int, DriveObject>();
            try {
                foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                    // A drive whose label can't be read is only skipped; the drives after it are
                    // still listed.
                    try {
                        if ((drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable) && drive.IsReady) {
                            DriveObject dobj = new DriveObject();
                            // "C:\" becomes "C:", the form that OpenVolume and GetClusterGeometry
                            // extend with their own prefix or backslash.
                            dobj.driveLetter = drive.Name.TrimEnd('\\');
                            dobj.volumeName = drive.VolumeLabel;
                            // Skipped drives leave no gaps: with C: and E: ready and D: not, the
                            // keys are 0 and 1.
                            volumes.Add(volumes.Count, dobj);
                        }
                    } catch (Exception e) {
                        Log.Error("Could not read the drive " + drive.Name + ":", e);
                    }
                }
            } catch (Exception e) {
                Log.Error("Could not list the drives:", e);
            }
            return volumes;
        }
    }
}

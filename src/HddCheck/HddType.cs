using AbLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace JetDrive.HddCheck {
    /// <summary>
    /// Finds out of what kind each drive is. The probe asks Windows through WMI; where it can't,
    /// the drive keeps the error states and stays UNSURE.
    /// </summary>
    public class HddType {
        private const ushort MediaTypeHdd = 3;
        private const ushort MediaTypeSsd = 4;
        private const ushort BusTypeUsb = 7;

        /// <summary>
        /// One Hdd for each drive, with Drive set; with onlyReady, drives that aren't ready are
        /// left out. It logs what fails and never throws.
        /// </summary>
        public List<Hdd> getDrives(bool onlyReady) {
            List<Hdd> hdds = new List<Hdd>();
            try {
                foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                    Hdd hdd = new Hdd();
                    hdd.Drive = drive;
                    hdd.seek = Hdd.hddstate.errorseek;
                    hdd.rotation = Hdd.hddstate.errorrotation;
                    if (drive.IsReady) {
                        probe(hdd);
                    } else if (onlyReady) {
                        continue;
                    }
                    hdds.Add(hdd);
                }
            } catch (Exception e) {
                Log.Error("Could not list the drives:", e);
            }
            return hdds;
        }

        private void probe(Hdd hdd) {
            bool usb = false;
            try {
                hdd.volumeName = hdd.Drive.VolumeLabel;
                hdd.fileType = hdd.Drive.DriveFormat;

                string deviceId = hdd.Drive.Name.TrimEnd('\\');
                using (ManagementObject logicalDisk = new ManagementObject("Win32_LogicalDisk.DeviceID='" + deviceId + "'")) {
                    hdd.serialNumber = (string)logicalDisk["VolumeSerialNumber"];
                    foreach (ManagementObject partition in logicalDisk.GetRelated("Win32_DiskPartition")) {
                        hdd.internalDriveIndex = Convert.ToInt32(partition["DiskIndex"]);
                        hdd.parentOf = hdd.internalDriveIndex;
                    }
                }

                string query = "SELECT MediaType, SpindleSpeed, BusType FROM MSFT_PhysicalDisk WHERE DeviceId = '" + hdd.parentOf + "'";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", query)) {
                    foreach (ManagementObject physicalDisk in searcher.Get()) {
                        ushort mediaType = Convert.ToUInt16(physicalDisk["MediaType"]);
                        if (mediaType == MediaTypeSsd) {
                            hdd.seek = Hdd.hddstate.cantseek;
                        } else if (mediaType == MediaTypeHdd) {
                            hdd.seek = Hdd.hddstate.canseek;
                        }
                        // SpindleSpeed is 0 where nothing turns and uint.MaxValue where it is unknown.
                        uint spindleSpeed = Convert.ToUInt32(physicalDisk["SpindleSpeed"]);
                        if (spindleSpeed == 0) {
                            hdd.rotation = Hdd.hddstate.norotation;
                        } else if (spindleSpeed != uint.MaxValue) {
                            hdd.rotation = Hdd.hddstate.rotation;
                        }
                        usb = hdd.Drive.DriveType == DriveType.Removable || Convert.ToUInt16(physicalDisk["BusType"]) == BusTypeUsb;
                    }
                }
            } catch (Exception e) {
                Log.Error("Could not probe the drive " + hdd.Drive.Name + ":", e);
            }
            hdd.determinedType = determine(usb, hdd.seek, hdd.rotation);
        }

        /// <summary>
        /// A removable or USB disk is PROBABLY_USB; one without seek penalty or rotation an SSD;
        /// one with either a hard disk; one where both probes failed UNSURE.
        /// </summary>
        internal static Hdd.HddDeterminedType determine(bool usb, Hdd.hddstate seek, Hdd.hddstate rotation) {
            if (usb) {
                return Hdd.HddDeterminedType.PROBABLY_USB;
            }
            if (seek == Hdd.hddstate.cantseek || rotation == Hdd.hddstate.norotation) {
                return Hdd.HddDeterminedType.SSD;
            }
            if (seek == Hdd.hddstate.canseek || rotation == Hdd.hddstate.rotation) {
                return Hdd.HddDeterminedType.NON_SSD;
            }
            return Hdd.HddDeterminedType.UNSURE;
        }
    }
}

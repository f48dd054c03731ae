/*
 * Carries one volume's drive-check results: its DriveInfo, volume and serial strings, seek and
 * rotation outcomes and a determined type. Deriving from EventArgs lets it travel as event data,
 * while ToString gives a localized label and ToString(bool) a multi-line dump.
 */
using JetDrive.Helper;
using System.IO;

namespace JetDrive.HddCheck {
    public class Hdd : System.EventArgs {
        /// <summary>
        /// Seek and rotation share this enum, so either field can hold any of its six values.
        /// </summary>
        public enum hddstate {
            canseek,
            cantseek,
            rotation,
            norotation,
            errorseek,
            errorrotation
        }

        public enum HddDeterminedType {
            SSD,
            NON_SSD,
            PROBABLY_USB,
            UNSURE
        }

        public DriveInfo Drive;
        public string fileType;
        public string volumeName;
        public string serialNumber;
        public hddstate seek;
        public hddstate rotation;
        /// <summary>
        /// Starts as UNSURE, which ToString shows with the typeunsure text.
        /// </summary>
        public HddDeterminedType determinedType = HddDeterminedType.UNSURE;

        /// <summary>
        /// All three start at -1, and ToString(bool) prints parentOf as a plain number.
        /// </summary>
        public int parentOf = -1;
        public int extends = -1;
        public int internalDriveIndex = -1;

        public Hdd() {

        }

        public string ToString(bool hdddata) {
            // Values are joined with CRLF; the DriveInfo properties query the live volume, so a
            // drive that is not ready can throw here.
            return Drive.RootDirectory + "\r\n" +
            Drive.Name + "\r\n" +
            Drive.VolumeLabel + "\r\n" +
            Drive.DriveType.ToString() + "\r\n" +
            Drive.DriveFormat.ToString() + "\r\n" +
            volumeName + "\r\n" +
            fileType + "\r\n" +
            serialNumber + "\r\n" +
            parentOf + "\r\n" +
            seek.ToString() + "\r\n" +
            rotation.ToString() + "\r\n" +
            determinedType.ToString();
        }

        public override string ToString() {
            string t = "";
            // Picks one resource key per type; a key with no resource comes back as itself, giving
            // a label like "Data D:\ (nonssd)".
            switch (determinedType) {
                case HddDeterminedType.NON_SSD:
                    t = Localizer.Translate("nonssd");
                    break;
                case HddDeterminedType.PROBABLY_USB:
                    t = Localizer.Translate("probssd");
                    break;
                case HddDeterminedType.SSD:
                    t = Localizer.Translate("isssd");
                    break;
                case HddDeterminedType.UNSURE:
                    t = Localizer.Translate("typeunsure");
                    break;
            }
            return Drive.VolumeLabel + " " + Drive.Name + " (" + t + ")";
        }
    }
}

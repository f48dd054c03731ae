/*
 * Polls the drive list every five seconds on a background thread and raises drivesChanged when it
 * differs from the last snapshot, first by count and, at equal count, by each old drive's root
 * path and name. The snapshot only advances when a handler is attached, so a change seen with no
 * subscriber is reported on a later poll. The event fires on the watcher thread.
 */
using System;
using System.IO;
using System.Threading;

namespace JetDrive.Helper {
    public class DriveWatcher {
        public delegate void DrivesChanged();

        public event DrivesChanged drivesChanged;

        DriveInfo[] dis;
        bool running = false;
        Thread t;

        public DriveWatcher() {

        }

        /// <summary>
        /// Clears the flag and waits for the thread to end, which can take up to one five-second
        /// sleep.
        /// </summary>
        public void stopWatcher() {
            running = false;
            while (t != null && t.IsAlive) {
                Thread.Sleep(1);
            }
            t = null;
        }

        public void startWatcher() {
            // A second call while running does nothing; each start takes a fresh snapshot, so
            // changes made while stopped are not reported.
            if (running == false) {
                dis = DriveInfo.GetDrives();

                t = new Thread(() => {
                    while (running) {


                        Thread.Sleep(5000);
                        DriveInfo[] di2 = DriveInfo.GetDrives();

                        if (di2 != null && dis != null) {
                            if (dis.Length != di2.Length) {
                                //Refresh

                                if (drivesChanged != null) {
                                    dis = di2;
                                    drivesChanged();
                                }
                            } else {

                                //check if theyre the same
                                for (int i = 0; i < dis.Length; i++) {
                                    // With equal counts, one missing old drive is enough to
                                    // report, and the loop stops after raising.
                                    bool exists = false;
                                    for (int j = 0; j < di2.Length; j++) {
                                        if (dis[i] != null && di2[j] != null) {
                                            if (di2[j].RootDirectory.FullName.Equals(dis[i].RootDirectory.FullName) && di2[j].Name.Equals(dis[i].Name)) {
                                                exists = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!exists) {
                                        //refresh
                                        if (drivesChanged != null) {
                                            dis = di2;
                                            drivesChanged();
                                            break;
                                        }
                                    }
                                }


                            }
                        }

                    }
                });
                t.IsBackground = true;
                // Set before Start so the loop does not exit on its first check.
                running = true;
                t.Start();
            }
        }
    }
}

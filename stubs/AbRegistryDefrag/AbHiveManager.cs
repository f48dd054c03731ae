// Plain stand-in for the maker's registry library (AbRegistryDefrag): lists the loaded hives of the
// Windows registry and compacts none of them.
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace AbRegistryDefrag {
    public static class AbHiveManager {
        /// <summary>
        /// One hive for each entry of HKLM\SYSTEM\CurrentControlSet\Control\hivelist; none where
        /// there is no registry.
        /// </summary>
        public static List<AbHive> GetAllAnalyzableHives() {
            List<AbHive> hives = new List<AbHive>();
            try {
                using (RegistryKey hivelist = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\hivelist")) {
                    if (hivelist != null) {
                        foreach (string name in hivelist.GetValueNames()) {
                            hives.Add(new AbHive());
                        }
                    }
                }
            } catch (Exception) {
            }
            return hives;
        }

        public static int GetNeedForDefragging() {
            return GetAllAnalyzableHives().Count;
        }
    }
}

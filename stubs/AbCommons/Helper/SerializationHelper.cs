// Small working replacement for the maker's common library (AbCommons): objects to and from XML files.
using AbLog;
using System;
using System.IO;
using System.Xml.Serialization;

namespace AbCommons.Helper {
    public static class SerializationHelper {
        /// <summary>
        /// Writes the object as XML. A failure is logged, not thrown.
        /// </summary>
        public static void XmlSerializeToFile(object obj, string path) {
            try {
                using (StreamWriter writer = new StreamWriter(path)) {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                }
            } catch (Exception e) {
                Log.Error("Could not write " + path + ":", e);
            }
        }

        /// <summary>
        /// A file that is missing or can't be read gives default(T).
        /// </summary>
        public static T XmlDeserializeFromFile<T>(string path) {
            try {
                using (StreamReader reader = new StreamReader(path)) {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            } catch (Exception) {
                return default(T);
            }
        }
    }
}

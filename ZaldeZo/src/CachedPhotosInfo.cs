/*
 * A process-wide cache of photo dimensions and orientation keyed by string, persisted as XML in
 * Configuration.CachedDataFolder. Instance lazily calls Load, and Load deserializes the file
 * through ReadXml. AddPhotoInfo marks the cache dirty through m_Changed. Unload writes the file
 * back through WriteXml only when something was added since the last load or save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace ZaldeZo
{
    public class CachedPhotosInfo : IXmlSerializable
    {
        private Dictionary<string, PhotoInfo> m_PhotosInfo = new Dictionary<string, PhotoInfo>();
        /// <summary>
        /// Set only by AddPhotoInfo and cleared by Unload; entries read from the file in ReadXml
        /// leave it false.
        /// </summary>
        private bool m_Changed = false;
        private static object s_SyncRoot = new object();
        private static CachedPhotosInfo s_Instance = null;
        
        private CachedPhotosInfo()
        {
        }

        private static string s_CachedPhotosInfoFilename = Path.Combine(Configuration.CachedDataFolder, StringResolver.ResolveString(-446247899));

        public void AddPhotoInfo(string key, PhotoInfo info)
        {
            lock (m_PhotosInfo)
            {
                // A null info or an existing key is ignored: the first entry wins, and the dirty
                // flag is not raised.
                if (info == null || m_PhotosInfo.ContainsKey(key))
                {
                    return;
                }

                m_PhotosInfo.Add(key, info);
                m_Changed = true;
            }
        }
        
        public PhotoInfo GetPhotoInfo(string key)
        {
            lock (m_PhotosInfo)
            {
                if (m_PhotosInfo.ContainsKey(key))
                {
                    return m_PhotosInfo[key];
                }
            }
            // A key not in the cache gives null.
            return null;
        }
        
        public bool IsPhotoInfoExists(string key)
        {
            lock (m_PhotosInfo)
            {
                return this.m_PhotosInfo.ContainsKey(key);
            }
        }
         
        /// <summary>
        /// Any failure is swallowed, such as a missing file, malformed XML, or a throwing int.Parse
        /// or Enum.Parse inside ReadXml. In that case the caller gets a new empty instance, so the
        /// result is never null.
        /// </summary>
        public static CachedPhotosInfo Load()
        {
            XmlSerializer ser = null;
            CachedPhotosInfo instance = null;
            if (File.Exists(s_CachedPhotosInfoFilename))
            {
                FileStream fs = null;
                try
                {
                    ser = new XmlSerializer(typeof(CachedPhotosInfo));
                    fs = File.OpenRead(s_CachedPhotosInfoFilename);
                    instance = ser.Deserialize(fs) as CachedPhotosInfo;
                }
                catch { }
                finally
                {
                    ser = null;
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

            }
            if (instance == null)
            {
                instance = new CachedPhotosInfo();
            }
            return instance;
        }

        /// <summary>
        /// FileMode.Create truncates and rewrites the whole file, and FileShare.Read lets readers
        /// open it during the write. Errors here are not caught, so an exception leaves m_Changed
        /// true.
        /// </summary>
        public void Unload()
        {
            lock (m_PhotosInfo)
            {
                if (this.m_Changed)
                {
                    FileStream fs = new FileStream(s_CachedPhotosInfoFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
                    XmlSerializer ser = new XmlSerializer(typeof(CachedPhotosInfo));
                    ser.Serialize(fs, this);
                    fs.Close();
                    this.m_Changed = false;
                }
            }
        }
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps from the wrapper element onto the first entry. Each iteration reads one
            // entry's attributes and then ReadStartElement moves past it, until the wrapper's end
            // element.
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string key = reader.GetAttribute(StringResolver.ResolveString(-446247814));
                PhotoInfo info = new PhotoInfo();
                // int.Parse throws on a missing or non-numeric attribute, and that throw makes
                // Load fall back to an empty cache.
                info.Width = int.Parse(reader.GetAttribute(StringResolver.ResolveString(-446247878)));
                info.Height = int.Parse(reader.GetAttribute(StringResolver.ResolveString(-446247986)));
                // Expects the enum member name that WriteXml writes via ToString; for example,
                // "Rotate90FlipNone" parses back to RotateFlipType.Rotate90FlipNone.
                info.Orientation = (RotateFlipType)Enum.Parse(typeof(RotateFlipType), reader.GetAttribute(StringResolver.ResolveString(-446247983)));
                reader.ReadStartElement(StringResolver.ResolveString(-446247919));
                m_PhotosInfo.Add(key, info);
            }
        }

        /// <summary>
        /// Writes one element per entry with the key, Width, Height and Orientation as attributes,
        /// the same names that ReadXml reads. Called by XmlSerializer from Unload while Unload
        /// holds the lock.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, PhotoInfo> pair in this.m_PhotosInfo)
            {
                PhotoInfo info = pair.Value;
                writer.WriteStartElement(StringResolver.ResolveString(-446247919));
                writer.WriteAttributeString(StringResolver.ResolveString(-446247814), pair.Key);
                writer.WriteAttributeString(StringResolver.ResolveString(-446247878), info.Width.ToString());
                writer.WriteAttributeString(StringResolver.ResolveString(-446247986), info.Height.ToString());
                writer.WriteAttributeString(StringResolver.ResolveString(-446247983), info.Orientation.ToString());
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The first caller runs Load under s_SyncRoot, so concurrent first accesses share one
        /// loaded instance.
        /// </summary>
        public static CachedPhotosInfo Instance
        {
            get
            {
                lock (s_SyncRoot)
                {
                    if (s_Instance == null)
                    {
                        s_Instance = Load();
                    }
                    return s_Instance;
                }
            }
        }
    }
}

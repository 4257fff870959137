/*
 * A persisted set of photo names, stored as the keys of a dictionary and saved as an XML string
 * array in Configuration.CachedDataFolder. GetInstance creates the single instance, whose
 * constructor reads the file. Add marks the set dirty when a new name arrives. SaveToFile writes
 * all keys only when dirty. Each instance method locks on m_CachedPhotosMap.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ZaldeZo
{
	[Serializable]
	sealed class CachedPhotosList
	{
        private bool m_Changed = false;
        /// <summary>
        /// Values are always true; only the keys carry meaning.
        /// </summary>
        private Dictionary<string, bool> m_CachedPhotosMap = new Dictionary<string, bool>();
		private static string s_CachedPhotoListFilename =  System.IO.Path.Combine(Configuration.CachedDataFolder, StringResolver.ResolveString(-446247953));
		private static CachedPhotosList s_Instance = null;

		private CachedPhotosList()
		{
			LoadFromFile();
		}

        private void LoadFromFile()
        {
            lock (m_CachedPhotosMap)
            {
                string[] data = null;

                // With no file, the map stays empty.
                if (File.Exists(s_CachedPhotoListFilename))
                {
                    FileStream fs = null;
                    try
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(String[]));
                        fs = File.OpenRead(s_CachedPhotoListFilename);
                        data = ser.Deserialize(fs) as string[];
                    }
                    catch
                    {
                        // An unreadable or malformed file is treated as an empty list.
                        data = new string[0];
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }

                    foreach (string cp in data)
                    {
                        m_CachedPhotosMap.Add(cp, true);
                    }
                }
                m_Changed = false;
            }
        }

		public void SaveToFile()
		{
            lock (m_CachedPhotosMap)
			{
                if (m_Changed)
                {
                    // The keys are copied into an array because XmlSerializer handles string[] but
                    // not Dictionary.
                    string[] keys = new string[m_CachedPhotosMap.Count];
                    m_CachedPhotosMap.Keys.CopyTo(keys, 0);

                    XmlSerializer ser = new XmlSerializer(typeof(string[]));
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(s_CachedPhotoListFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
                        ser.Serialize(fs, keys);
                        fs.Close();
                    }
                    catch
                    {
                    }
                    finally
                    {

                        if (fs != null)
                        {
                            fs.Close();
                            fs = null;
                        }
                    }

                }
                // Cleared even when the write failed, so the next save writes nothing until
                // another new name is added.
                m_Changed = false;
            }
		}

		public bool Contains(string photo)
		{
            lock (m_CachedPhotosMap)
			{
				return m_CachedPhotosMap.ContainsKey(photo);
			}
		}

		public void Add(string photo)
		{
            lock (m_CachedPhotosMap)
			{
				if (!m_CachedPhotosMap.ContainsKey(photo))
				{
					m_CachedPhotosMap.Add(photo, true);
					m_Changed = true;
				}
			}
		}

		/// <summary>
		/// The first call constructs the instance and loads the file; later calls return that same
		/// object.
		/// </summary>
		public static CachedPhotosList GetInstance()
		{
			if (s_Instance == null) s_Instance = new CachedPhotosList();
			return s_Instance;
		}
	}
}

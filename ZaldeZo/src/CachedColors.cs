/*
 * A thread-safe string-keyed table of LabColor values that can be round-tripped through
 * XmlSerializer. AddColor, GetColor, ReadXml and WriteXml all lock on m_Colors. The element and
 * attribute names come from StringResolver and are the same on the read and write sides.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace ZaldeZo
{
	public class CachedColors : IXmlSerializable
	{
		private Dictionary<string, LabColor> m_Colors = new Dictionary<string, LabColor>();
		public CachedColors()
		{
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a duplicate key, so each key can be added
		/// only once.
		/// </summary>
		public void AddColor(string key, LabColor color)
		{
			lock (m_Colors)
			{
				m_Colors.Add(key, color);
			}
		}

		public LabColor GetColor(string key)
		{
			// Reads under the same lock as AddColor. Returns null for an unknown key.
			lock (m_Colors)
			{
				return (m_Colors.ContainsKey(key)) ? this.m_Colors[key] : null;
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			lock (m_Colors)
			{
				// Moves from the wrapper element to its first child, so the loop starts on an
				// entry element.
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					// Attributes are read before ReadStartElement, because that call advances past
					// the entry.
					string key = reader.GetAttribute(StringResolver.ResolveString(-446247814));
					string colorString = reader.GetAttribute(StringResolver.ResolveString(-446247936));

					reader.ReadStartElement(StringResolver.ResolveString(-446247919));

					this.m_Colors.Add(key, LabColor.FromString(colorString));
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			lock (m_Colors)
			{
				foreach (KeyValuePair<string, LabColor> pair in this.m_Colors)
				{
					// An exception for one entry, such as a null color whose ToString throws, is
					// swallowed and the loop moves on.
					try
					{
						writer.WriteStartElement(StringResolver.ResolveString(-446247919));
						writer.WriteAttributeString(StringResolver.ResolveString(-446247814), pair.Key);
						writer.WriteAttributeString(StringResolver.ResolveString(-446247936), pair.Value.ToString());
						writer.WriteEndElement();
					}
					catch { }
				}
			}
		}
	}
}

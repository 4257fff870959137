/*
 * Maps one XML response element: a status attribute, an optional error element, and any other
 * child elements, which are kept unmodelled.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ZaldeZo
{
	[Serializable]
	public class StatisticsResponseBase {
		[XmlAttribute("status", Form = XmlSchemaForm.Unqualified)]
		public StatisticsResponseStatus Status;

		[XmlElement("error", Form = XmlSchemaForm.Unqualified)]
		public StatisticsResponseError Error;

		/// <summary>
		/// NonSerialized keeps this out of binary serialization; XmlSerializer still fills it.
		/// </summary>
		[NonSerialized]
		[XmlAnyElement]
		public XmlElement[] AllElements;
	}
}

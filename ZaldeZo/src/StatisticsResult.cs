/*
 * Root of an XML statistics reply: a responses element with no namespace, a ticket attribute, and
 * repeated response children, each read as StatisticsResponseBase.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ZaldeZo
{
	[Serializable]
	[XmlRoot("responses", Namespace = "", IsNullable = false)]
	public class StatisticsResult {
		[XmlAttribute("ticket", Form = XmlSchemaForm.Unqualified)]
		public string Ticket;

		[XmlElement("response", Namespace = "", IsNullable = false)]
		public StatisticsResponseBase[] Responses;
    }
}

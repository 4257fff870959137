/*
 * Maps an XML error element: code and data_id attributes read as integers, and a message child
 * element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ZaldeZo
{
	[Serializable]
	public class StatisticsResponseError {
		[XmlAttribute("code", Form = XmlSchemaForm.Unqualified)]
		public int Code;

		[XmlAttribute("data_id", Form = XmlSchemaForm.Unqualified)]
		public int DataId;

		[XmlElement("message", Form = XmlSchemaForm.Unqualified)]
		public string Message;
	}
}

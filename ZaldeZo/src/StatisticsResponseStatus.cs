/*
 * Reply status read from the XML strings unknown, ok and failed, which map to 0, 1 and 2.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ZaldeZo
{
	[Serializable]
	public enum StatisticsResponseStatus {
		[XmlEnum("unknown")] Unknown  = 0,
		[XmlEnum("ok")]      OK       = 1,
		[XmlEnum("failed")]  Failed   = 2,
	}
}

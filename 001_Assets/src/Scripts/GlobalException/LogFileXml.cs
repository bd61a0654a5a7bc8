/*
 * The XML root for a list of log entries, serialised as an array element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public sealed class LogFileXml
{
	[XmlArray] public List<LogInfor> Logs = new List<LogInfor>();
}

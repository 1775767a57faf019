/*
 * Holds three alert-copy flags and saves two of them, CopyAlerts and Recursive, as child elements
 * of an AlertSettings element. FromXml reads them back. MatchViews is never written or read, so
 * after a round trip it keeps its current value, which is true unless it has been set.
 */
using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
	public class SPCopyAlertOptions
	{
		private bool m_bCopyAlerts;

		private bool m_bRecursive;

		private bool m_bMatchViews = true;

		public bool CopyAlerts
		{
			get
			{
				return m_bCopyAlerts;
			}
			set
			{
				m_bCopyAlerts = value;
			}
		}

		public bool MatchViews
		{
			get
			{
				return m_bMatchViews;
			}
			set
			{
				m_bMatchViews = value;
			}
		}

		public bool Recursive
		{
			get
			{
				return m_bRecursive;
			}
			set
			{
				m_bRecursive = value;
			}
		}

		public void ToXml(System.Xml.XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}
			writer.WriteStartElement("AlertSettings");
			writer.WriteStartElement("CopyAlerts");
			// bool.ToString gives "True" or "False", which bool.Parse in FromXml accepts.
			writer.WriteString(CopyAlerts.ToString());
			writer.WriteEndElement();
			writer.WriteElementString("Recursive", Recursive.ToString());
			writer.WriteEndElement();
		}

		public void FromXml(XmlNode node)
		{
			// ".//" matches descendants at any depth, so the first AlertSettings anywhere under
			// the node is used.
			System.Xml.XmlNode xmlNode = node.SelectSingleNode(".//AlertSettings");
			if (xmlNode == null)
			{
				return;
			}
			System.Xml.XmlNode copyAlertsNode = xmlNode.SelectSingleNode(".//CopyAlerts");
			// A missing element leaves the field at its current value. Text other than true or
			// false in any letter case makes bool.Parse throw a FormatException.
			if (copyAlertsNode != null)
			{
				m_bCopyAlerts = bool.Parse(copyAlertsNode.InnerText);
			}
			System.Xml.XmlNode recursiveNode = xmlNode.SelectSingleNode(".//Recursive");
			if (recursiveNode != null)
			{
				m_bRecursive = bool.Parse(recursiveNode.InnerText);
			}
		}
	}
}

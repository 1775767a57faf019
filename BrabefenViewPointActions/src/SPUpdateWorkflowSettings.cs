/*
 * Holds the check-in, approve and publish choices, each with a comment, for an item update, and
 * writes them to or reads them from an UpdateWorkflowSettings XML element. The nested XmlNames
 * constants give the same element names to ToXml and FromXml. All three flags start true and all
 * comments start empty. FromXml overwrites only the values whose elements it finds, so a partial
 * block keeps the defaults or earlier values for the rest.
 */
using System;
using System.Xml;

namespace Brabefen.ViewPoint.Actions
{
    public class SPUpdateWorkflowSettings
    {
        /// <summary>
        /// Renaming any constant changes both the written format and what FromXml finds, so XML
        /// already saved under the old name would no longer load.
        /// </summary>
        private class XmlNames
        {
            public const string UpdateWorkflowSettingsName = "UpdateWorkflowSettings";
            public const string CheckIn = "CheckIn";
            public const string CheckInComment = "CheckInComment";
            public const string Approve = "Approve";
            public const string ApproveComment = "ApproveComment";
            public const string Publish = "Publish";
            public const string PublishComment = "PublishComment";
        }

        /// <summary>
        /// Defaults apply to a new instance and survive any FromXml call whose block lacks the
        /// matching element.
        /// </summary>
        private bool m_bCheckIn = true;
        public bool CheckIn
        {
            get { return m_bCheckIn; }
            set { m_bCheckIn = value; }
        }

        private string m_sCheckInComment = "";
        public string CheckInComment
        {
            get { return m_sCheckInComment; }
            set { m_sCheckInComment = value; }
        }

        private bool m_bPublish = true;
        public bool Publish
        {
            get { return m_bPublish; }
            set { m_bPublish = value; }
        }

        private string m_sPublishComment = "";
        public string PublishComment
        {
            get { return m_sPublishComment; }
            set { m_sPublishComment = value; }
        }

        private bool m_bApprove = true;
        public bool Approve
        {
            get { return m_bApprove; }
            set { m_bApprove = value; }
        }

        private string m_sApproveComment = "";
        public string ApproveComment
        {
            get { return m_sApproveComment; }
            set { m_sApproveComment = value; }
        }

        /// <summary>
        /// A null writer makes this a silent no-op. Children go out in the order CheckIn,
        /// CheckInComment, Approve, ApproveComment, Publish, PublishComment, with flags written as
        /// "True" or "False". WriteString escapes markup characters in the comments, so a comment
        /// "a&lt;b" is stored as "a&amp;lt;b" and reads back as "a&lt;b".
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartElement(XmlNames.UpdateWorkflowSettingsName);
            writer.WriteStartElement(XmlNames.CheckIn);
            writer.WriteString(CheckIn.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(XmlNames.CheckInComment);
            writer.WriteString(CheckInComment);
            writer.WriteEndElement();

            writer.WriteStartElement(XmlNames.Approve);
            writer.WriteString(Approve.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(XmlNames.ApproveComment);
            writer.WriteString(ApproveComment);
            writer.WriteEndElement();

            writer.WriteStartElement(XmlNames.Publish);
            writer.WriteString(Publish.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement(XmlNames.PublishComment);
            writer.WriteString(PublishComment);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Lookups are by name, so the child order need not match ToXml. For example, a block
        /// holding only &lt;Publish&gt;false&lt;/Publish&gt; sets Publish to false and leaves the
        /// other five values unchanged.
        /// </summary>
        public void FromXml(XmlNode node)
        {
            // The lookup searches the given node and its descendants only; the first
            // UpdateWorkflowSettings element found there wins.
            XmlNode UpdateWorkflowSettingsNode = node.SelectSingleNode("descendant-or-self::" + XmlNames.UpdateWorkflowSettingsName);
            // A missing block leaves every property as it was.
            if (UpdateWorkflowSettingsNode == null)
                return;

            // These queries read only the direct children of this settings block.
            XmlNode checkIn = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.CheckIn);
            // Boolean.Parse throws FormatException on anything but "true"/"false" in any case.
            // Values read before the bad element stay updated.
            if (checkIn != null)
                CheckIn = Boolean.Parse(checkIn.InnerText);
            XmlNode checkInComment = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.CheckInComment);
            // An empty comment element yields an empty string, which replaces any previous
            // comment.
            if (checkInComment != null)
                CheckInComment = checkInComment.InnerText;

            XmlNode publishNode = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.Publish);
            if (publishNode != null)
                Publish = Boolean.Parse(publishNode.InnerText);
            XmlNode commentNode = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.PublishComment);
            if (commentNode != null)
                PublishComment = commentNode.InnerText;

            XmlNode approveNode = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.Approve);
            if (approveNode != null)
                Approve = Boolean.Parse(approveNode.InnerText);
            XmlNode approveCommentNode = UpdateWorkflowSettingsNode.SelectSingleNode("./" + XmlNames.ApproveComment);
            if (approveCommentNode != null)
                ApproveComment = approveCommentNode.InnerText;
        }
    }
}

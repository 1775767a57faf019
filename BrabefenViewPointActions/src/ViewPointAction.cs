/*
 * Abstract base for actions that upload data and report how many bytes went through. Each
 * LogBytesUploaded call adds to a running total and to a log counter that ResetLogByteCounter
 * clears. It reports the single upload through FireActionStatus and publishes the formatted total,
 * with its unit and thousands separators, through FireUpdateGlobalStatus. The string ToXml and
 * IsEqual build on the writer overload, and FromXml(string) parses text and hands the document to
 * the node overload.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

namespace Brabefen.ViewPoint.Actions
{
    public abstract class ViewPointAction : Action, Brabefen.Data.IXmlable
    {
        /// <summary>
        /// Doubles hold the counters so large totals do not overflow an int sum. Only
        /// log_byte_count is ever reset.
        /// </summary>
        private double total_byte_count;
        protected string m_sTotalByteCountString { get { return this.GetValueString(this.total_byte_count); } }
        private double log_byte_count;
        protected string m_sLogByteCountString { get { return this.GetValueString(this.log_byte_count); } }
        private string[] MetricDataNames = { "Bytes", "Kilobytes", "Megabytes", "Gigabytes", "Terabytes" };

        public ViewPointAction()
        {
            total_byte_count = 0;
            log_byte_count = 0;
        }

        protected void LogBytesUploaded(int bytes)
        {
            this.total_byte_count += bytes;
            this.log_byte_count += bytes;
            FireActionStatus(0, 0, "Uploaded: " + bytes + " Bytes");
            UpdateDialogueUploadedCount();
        }

        /// <summary>
        /// A zero total skips the update. Otherwise the digits before the space in GetValueString's
        /// text are grouped in threes, so a total of 1234567 gives "1234567 Bytes" and then
        /// "1,234,567 Bytes Transfered".
        /// </summary>
        protected void UpdateDialogueUploadedCount()
        {
            if (this.total_byte_count != 0)
            {
                string s = "";
                char[] ch = this.m_sTotalByteCountString.Substring(0, this.m_sTotalByteCountString.IndexOf(" ")).ToCharArray();
                for (int i = ch.Length - 1; i >= 0; i--)
                {
                    // ch.Length - i - 1 counts digits already placed to the right, so a comma goes
                    // in before every third digit but never at the very end.
                    if (((ch.Length - i - 1) % 3 == 0) && (ch.Length - i - 1 != 0))
                    {
                        s = "," + s;
                    }
                    s = ch[i] + s;
                }

                s = s + this.m_sTotalByteCountString.Substring(this.m_sTotalByteCountString.IndexOf(" ")) + " Transfered";
                this.FireUpdateGlobalStatus(s);
            }
        }

        protected void ResetLogByteCounter()
        {
            this.log_byte_count = 0;
        }

        /// <summary>
        /// Divides by 1000 while the value is at least 10^9, at most four times, so the number
        /// stays under 10^9 below Terabytes. For example, 2.5e9 bytes becomes 2500000 Kilobytes.
        /// The int cast drops the fraction.
        /// </summary>
        private string GetValueString(double value)
        {
            int i = 0;
            while (i < 4 && value >= Math.Pow(10, 9))
            {
                i++;
                value /= 1000;
            }
            int val = (int)value;
            return val + " " + this.MetricDataNames[i];
        }

        #region IXmlable Members

        /// <summary>
        /// Equality is a plain comparison of the two indented XML strings, so any difference in
        /// text or formatting counts as unequal.
        /// </summary>
        public bool IsEqual(Brabefen.Data.IXmlable xmlable)
        {
            return this.ToXml() == xmlable.ToXml();
        }

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder(100);
            StringWriter stringWriter = new StringWriter(sb);
            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            writer.Formatting = Formatting.Indented;
            this.ToXml(writer);

            return sb.ToString();
        }

        public void ToXml(XmlWriter writer)
        {
        }

        public void FromXml(string sXml)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external resources. The whole document,
            // not its root, is passed to the node overload.
            doc.XmlResolver = null;
            doc.LoadXml(sXml);
            this.FromXml(doc);
        }

        public void FromXml(XmlNode node)
        {
        }
        #endregion IXmlable
    }
}

using System.Text.RegularExpressions;

using Brabefen.Data;
using Brabefen.SharePoint;

namespace Brabefen.ViewPoint.Actions
{
    /// <summary>
    /// A search of one column of list items (Evaluate, as FilterExpression) with the text that
    /// replaces what it finds.
    /// </summary>
    public class SPReplaceExpression : FilterExpression
    {
        private string m_sReplaceValue = "";

        public string ReplaceValue
        {
            get { return m_sReplaceValue; }
            set { m_sReplaceValue = value; }
        }

        /// <summary>
        /// Sets the item's new value of Property, not yet committed: Contains replaces every
        /// occurrence of Value, StartsWith the leading Value, Equals and NotEquals the whole value.
        /// </summary>
        public void EvaluateReplace(SPListItem item)
        {
            string sText = GetText(Property.GetValue(item));
            string sNewText;
            if (Operand == FilterOperand.Contains)
                sNewText = Regex.Replace(sText, Regex.Escape(Value), ReplaceValue.Replace("$", "$$"), IsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            else if (Operand == FilterOperand.StartsWith)
                sNewText = ReplaceValue + sText.Substring(Value.Length);
            else
                sNewText = ReplaceValue;
            Property.SetValue(item, sNewText);
        }
    }
}

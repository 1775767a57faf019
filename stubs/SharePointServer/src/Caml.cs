// Stand-in for a SharePoint 2007 server: evaluates the CAML &lt;Where&gt; conditions and orders of a query.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SharePointServer
{
  internal static class Caml
  {
    /// <summary>Whether an item whose field values value(name) gives meets the condition (And, Or, Eq, Neq,
    /// Gt, Geq, Lt, Leq, Contains, BeginsWith, IsNull, IsNotNull).</summary>
    internal static bool Matches(XElement condition, Func<string, string> value)
    {
      string op = condition.Name.LocalName;
      if (op == "And")
      {
        return condition.Elements().All(c => Matches(c, value));
      }
      if (op == "Or")
      {
        return condition.Elements().Any(c => Matches(c, value));
      }
      XElement fieldRef = condition.Elements().First(e => e.Name.LocalName == "FieldRef");
      string left = value((string)fieldRef.Attribute("Name"));
      if (op == "IsNull")
      {
        return string.IsNullOrEmpty(left);
      }
      if (op == "IsNotNull")
      {
        return !string.IsNullOrEmpty(left);
      }
      XElement valueElement = condition.Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
      string right = valueElement == null ? "" : valueElement.Value;
      if (left == null)
      {
        return op == "Neq";
      }
      switch (op)
      {
        case "Eq": return CompareValues(left, right) == 0;
        case "Neq": return CompareValues(left, right) != 0;
        case "Gt": return CompareValues(left, right) > 0;
        case "Geq": return CompareValues(left, right) >= 0;
        case "Lt": return CompareValues(left, right) < 0;
        case "Leq": return CompareValues(left, right) <= 0;
        case "Contains": return left.IndexOf(right, StringComparison.OrdinalIgnoreCase) >= 0;
        case "BeginsWith": return left.StartsWith(right, StringComparison.OrdinalIgnoreCase);
        default: throw new NotSupportedException("The SharePoint stand-in does not evaluate the CAML element " + op);
      }
    }

    /// <summary>The text of a value, without the "id;#" of a lookup, user or file value.</summary>
    internal static string Text(string value)
    {
      if (value == null)
      {
        return null;
      }
      int index = value.IndexOf(";#", StringComparison.Ordinal);
      return index < 0 ? value : value.Substring(index + 2);
    }

    /// <summary>Compares as numbers, else as dates, else as text (case ignored); a missing value comes first.</summary>
    internal static int CompareValues(string a, string b)
    {
      if (a == null || b == null)
      {
        return a == null ? (b == null ? 0 : -1) : 1;
      }
      double x, y;
      if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
      {
        return x.CompareTo(y);
      }
      DateTime d, e;
      if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out e))
      {
        return d.CompareTo(e);
      }
      return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }
  }
}

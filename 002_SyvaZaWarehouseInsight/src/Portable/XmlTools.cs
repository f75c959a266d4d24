/*
 * Small helpers over LINQ to XML that read text and numbers from elements, find elements by local
 * name and set attributes. Most lookups return an empty string, 0 or null for a missing node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable
{
	public static class XmlTools
	{
		/// <summary>
		/// A missing child or empty text gives 0, while non-numeric text makes Convert.ToInt32
		/// throw FormatException.
		/// </summary>
		public static int GetInt(XElement searchFromNode, string xpath)
		{
			var result = 0;
			var val = GetText(searchFromNode, xpath);
			if (!string.IsNullOrEmpty(val))
			{
				result = Convert.ToInt32(val);
			}
			return result;
		}

		public static string GetText(XElement searchFromNode, string xpath)
		{
			var result = string.Empty;
			if (searchFromNode != null)
			{
				// Looks at direct children only and matches the full name, so a namespaced child
				// is not found by a bare name.
				var element = searchFromNode.Element((XName)xpath);
				if (element != null)
					result = Convert.ToString(element.Value);
			}
			return result;
		}

		public static string GetText(XDocument doc, string xpath)
		{
			var result = string.Empty;
			// Searches the whole document and takes the first match in document order.
			var nodes = doc.Descendants(xpath);
			if (nodes != null)
			{
				var node = nodes.FirstOrDefault();
				if (node != null)
					result = Convert.ToString(node.Value);
			}
			return result;
		}

		/// <summary>
		/// Empty values are skipped, so the result can be shorter than xpaths and its positions
		/// need not line up with them.
		/// </summary>
		public static List<string> GetAllText(XDocument doc, string[] xpaths)
		{
			var result = new List<string>();
			foreach (var xpath in xpaths)
			{
				var val = GetText(doc, xpath);
				if (!string.IsNullOrEmpty(val))
				{
					result.Add(val);
				}
			}
			return result;
		}

		public static string DecodeXML(string str)
		{
			// Decodes &amp; first, so "&amp;lt;" ends up as "<", not "&lt;".
			return str.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
		}

		public static string GetOuterXML(XElement element)
		{
			var reader = element.CreateReader();
			reader.MoveToContent();
			return reader.ReadOuterXml();
		}

		public static string GetInnerXML(XElement element)
		{
			var reader = element.CreateReader();
			reader.MoveToContent();
			return reader.ReadInnerXml();
		}

		public static XElement SelectSingleNode(XDocument doc, string localName)
		{
			// Matches on local name at any depth and in any namespace, and gives null when nothing
			// matches.
			var nodes = doc.Descendants().Where(el => el.Name.LocalName == localName);
			if (nodes != null)
				return nodes.FirstOrDefault();
			else
				return null;
		}

		public static XElement SelectSingleNode(XElement element, string localName)
		{
			XElement result = null;

			/* Only the first layer of elements is searched for the one that matches the localname. 
			 * Searching all descendants was reported to take a long time to load. */

			var nodes = element.Elements().Where(el => el.Name.LocalName == localName);
			if (nodes != null)
				result = nodes.FirstOrDefault();

			return result;
		}

		public static XElement SelectSingleNode(XElement element, string localName, string attributeName, string attributeValue)
		{
			XElement result = null;
			// A child lacking the attribute casts to null, so a null attributeValue selects the
			// first child without it.
			var nodes = element.Elements().Where(el => el.Name.LocalName == localName && (string)el.Attribute(attributeName) == attributeValue);
			if (nodes != null)
				result = nodes.FirstOrDefault();

			return result;
		}

		public static void SetAttributeValue(XElement node, string name, string value)
		{
			if (node.Attribute(name) == null)
				node.Add(new XAttribute(name, value));
			else
				node.Attribute(name).Value = value;
		}

	}
}

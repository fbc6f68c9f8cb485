using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace WelteNo.Common.Development
{
	/// <summary>
	/// Helper class which encapsulates functions for XML manipulation.
	/// </summary>
	public class XmlHelper
	{
		private XmlDocument _doc;

		private string _defaultNamespacePrefix = string.Empty;
		/// <summary>
		/// Replaced on every load, this holds the prefix mappings for XPath queries against the
		/// last loaded document.
		/// </summary>
		public XmlNamespaceManager _xmlns = new XmlNamespaceManager(new NameTable());

		/// <summary>
		///  Creates a XML document from a string.
		/// </summary>
		/// <param name="xml"></param>
		public XmlDocument CreateXmlDocument(string xml)
		{
			_doc = new XmlDocument();
			try
			{
				_doc.LoadXml(xml);
			}
			catch (Exception)
			{
				throw new Exception(
					"The text specified is not valid XML document.");
			}

			PreloadNamespaces();
			return _doc;
		}

		/// <summary>
		/// Creates an XML document from a data stream.
		/// </summary>
		/// <param name="stream"></param>
		public XmlDocument CreateXmlDocument(Stream stream)
		{
			_doc = new XmlDocument();
			try
			{
				_doc.Load(stream);
			}
			catch (Exception)
			{
				throw new Exception("The text specified is not valid XML document.");
			}

			PreloadNamespaces();
			return _doc;
		}

		private void PreloadNamespaces()
		{
			_defaultNamespacePrefix = string.Empty;

			// Built on the document's NameTable, so the manager shares the names atomised by this
			// document.
			_xmlns = new XmlNamespaceManager(_doc.NameTable);
			XPathNavigator curr = _doc.CreateNavigator();

			int cnt = 1;

			// Selects every namespace node except the built-in xml one, and skips values the
			// parent element already has in scope. Each declaration is therefore visited only
			// where it is introduced.
			var localScopeNamespaces = curr.Select("//namespace::*[name() != 'xml'][not(../../namespace::*=.)]");
			foreach (XPathNavigator n in localScopeNamespaces)
			{
				if (n.NodeType != XPathNodeType.Namespace) continue;

				// namespace prefix/uri mapping
				string prefix = n.LocalName, uri = n.Value;

				// the namespace node is defined as an attribute (e.g. xmlns:abc="http://foo.com", xmlns:="http://bar.com"), the
				// prefix found is equal to the one in the opening tag currently being processed (e.g. "abc", or string.empty).
				// This happens to be the innermost, most specific prefix that maps to the uri encountered.
				string prefixFound = n.LookupPrefix(prefix);

				// if:
				// – a namespace node (e.g. xmlns:abc="http://foo.com") is being inspected (i.e. prefix and uri are not the same)
				// – the prefixFound is not an empty string, meaning a default namespace is not being encountered
				// – the uri for the namespace prefix matches something already declared at an outer scope
				// then there is no reason to add the declaration to the root node
				if (prefixFound == uri) continue;

				// generate a prefix if one is not provided
				if (string.IsNullOrEmpty(prefix) || !string.IsNullOrEmpty(prefixFound) || (_xmlns.LookupNamespace(prefix) != null && _xmlns.LookupNamespace(prefix) != uri))
				{
					// A default namespace gets ns1, ns2, ... (cnt counts across the whole
					// document), and a clashing prefix abc becomes abc-0, abc-1, ... until it is
					// unused.
					int dupCount = 0;
					bool defaultPrefix = string.IsNullOrEmpty(prefix);
					string mangledPrefix = prefix;
					while (string.IsNullOrEmpty(prefix) || _xmlns.LookupNamespace(prefix) != null)
					{
						prefix = defaultPrefix ? $"ns{cnt++}" : $"{mangledPrefix}-{dupCount++}";
					}
					// Only the first generated default prefix is kept; it is the one that
					// FixupXpathExpressionWithDefaultNamespace inserts.
					if (defaultPrefix && string.IsNullOrEmpty(_defaultNamespacePrefix))
					{
						_defaultNamespacePrefix = prefix;
					}
				}

				// declare the prefix/namespace mapping at the document root, in the initial xmlns manager
				_xmlns.AddNamespace(prefix, n.Value);
			}
		}

		/// <summary>
		/// Fixes XPath expression to match the elements wtih namespace prefix added OR without it.
		/// </summary>
		/// <param name="expr"></param>
		public string FixupXpathExpressionWithDefaultNamespace(string expr)
		{
			// Without a default namespace, the expression is used as given.
			if (string.IsNullOrEmpty(_defaultNamespacePrefix))
			{
				return expr;
			}

			// Example: with prefix ns1, "a/b" becomes "ns1:a/ns1:b".
			string p = _defaultNamespacePrefix;
			// patch elements names in child axis:  e/f/g -> p:e/p:f/g
			expr = Regex.Replace(expr, @"^(?!::)([^/:]+)(?=/)", p + ":$1");
			expr = Regex.Replace(expr, @"/([^/:\*\(]+)(?=[/\[])", @"/" + p + ":$1");
			// patch elements names in other axes:   e/child::f/g -> e/child::p:f/g
			expr = Regex.Replace(expr, @"::([A-Za-z][^/:*]*)(?=/)", "::" + p + ":$1");
			// patch elements names in predicates:   e[f] -> e[p:f]
			expr = Regex.Replace(expr, @"\[([A-Za-z][^/:*\(]*)(?=[\[\]])", "[" + p + ":$1");
			// patch last element name in the expression:   e/f/g -> e/f/p:g
			expr = Regex.Replace(expr, @"/([A-Za-z][^/:\*\(]*)(?!<::)$", "/" + p + ":$1");
			// patch a single element name:  e -> p:e
			expr = Regex.Replace(expr, @"^([A-Za-z][^/:]*)$", p + ":$1");
			// Prefixes the first name argument of a function call when that argument is followed
			// by a comma or a closing parenthesis.
			expr = Regex.Replace(expr, @"([A-Za-z][-A-Za-z]+)\(([^/:\.,\(\)]+)(?=[,\)])", "$1(" + p + ":$2");

			return expr;
		}
	}
}

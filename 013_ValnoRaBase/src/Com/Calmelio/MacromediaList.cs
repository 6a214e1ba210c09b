/*
 * Parses a bracketed property list, as a single text line, into an XmlDocument whose root element
 * has the caller's name. Whitespace outside quotes is dropped first. The parser then works
 * recursively: ParseList strips the outer brackets, ParseSequence splits at top-level commas,
 * ParseElement turns each item into a named or elem child, and ParseValue recurses into nested
 * lists. Quoted text keeps its quotes in the XML for callers to strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Com.Calmelio
{
	public class MacromediaList
	{
		private XmlDocument _doc;

		public MacromediaList(string str, string nome)
		{
			_doc = new XmlDocument();
			var root = _doc.CreateElement(nome);
			_doc.AppendChild(root);
			str = DropSpaces(str);
			ParseList(str, root);
		}

		public XmlDocument ToXml()
		{
			return _doc;
		}

		/// <summary>
		/// Keeps whitespace only between double quotes, so [#a: "x y", #b: 2] becomes [#a:"x
		/// y",#b:2].
		/// </summary>
		private static string DropSpaces(string str)
		{
			var incommento = false;
			var sb = new StringBuilder(str.Length);
			char c;
			foreach (var c0 in str)
			{
				c = c0;
				if (c == '"')
                    incommento = !incommento;
				if ((!char.IsWhiteSpace(c)) || incommento)
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the index of the first comma that is outside quotes and at nesting depth zero
		/// for both brackets and parentheses, or the string length if there is none. For a,[b,c],d
		/// it returns 1, and for rect(1,2,3,4) it returns the full length, so the commas inside
		/// rect(...) never split an item.
		/// </summary>
		private static int GetSeparatorPos(string str)
		{
			var stk = new Stack<char>();
			var incommento = false;
			int pos = -1;
			for (int i = 0; i < str.Length && (pos == -1); i++)
			{
				switch (str[i])
				{
					case '(':
					case '[':
						if (!incommento)
							stk.Push(str[i]);
						break;
					case ']':
						if (!incommento)
						{
							if (stk.Count == 0)
								throw new ApplicationException("Errore nel parsing: parentesi [] non bilanciate nella stringa\n" + str);
							if (stk.Pop() != '[')
								throw new ApplicationException("Errore nel parsing: parentesi [] non bilanciate nella stringa\n" + str);
						}
						break;
					case ')':
						if (!incommento)
						{
							if (stk.Count == 0)
								throw new ApplicationException("Errore nel parsing: parentesi () non bilanciate nella stringa\n" + str);
							if (stk.Pop() != '(')
								throw new ApplicationException("Errore nel parsing: parentesi () non bilanciate nella stringa\n" + str);
						}
						break;
					case '"':
						incommento = !incommento;
						break;
					case ',':
						if ((!incommento) && (stk.Count == 0))
							pos = i;
						break;
					case '*':
					case '+':
					case '\\':
						break;
				}
			}
			if (pos < 0)
				pos = str.Length;
			return pos;
		}

		/// <summary>
		/// An item starting with # is split at its first colon: #nome:"x" gives element nome with
		/// value "x". Later colons stay in the value. A # item with no colon gets an empty value,
		/// and an item without # becomes an element named elem.
		/// </summary>
		private void ParseElement(string str, XmlElement xmlElement)
		{
			string n, v;
			int i;
			if (str.StartsWith("#"))
			{
				str = str.Substring(1);
				if (str.StartsWith(":") || str.EndsWith(":"))
					throw new ApplicationException("Errore nel parsing: la stringa\n" + str + "\nnon è valida.");
				i = str.IndexOf(':');
				if (i >= 0)
				{
					n = str.Substring(0, i);
					v = str.Substring(i + 1);
				}
				else
				{
					n = str;
					v = "";
				}
			}
			else
			{
				n = "elem";
				v = str;
			}
			if (n.IndexOfAny(new char[] { '[', ']', '(', ')', '#', ',', '\"' }) > 0)
				throw new ApplicationException("Errore nel parsing: il nome " + n + " non è valido.");
			var e = _doc.CreateElement(n);
			ParseValue(v, e);
			xmlElement.AppendChild(e);
		}

		private void ParseList(string str, XmlElement xmlElement)
		{
			if (!(str.StartsWith("[") && str.EndsWith("]")))
				throw new ApplicationException("Errore nel parsing: la stringa\n" + str + "\nnon è valida.");
			str = str.Substring(1, str.Length - 2);
			ParseSequence(str, xmlElement);
		}

		/// <summary>
		/// Each call parses the first item and recurses on the rest of the string. An empty string
		/// still yields one item, because the separator is at 0 and ParseElement then appends an
		/// empty elem.
		/// </summary>
		private void ParseSequence(string str, XmlElement xmlElement)
		{
			if (str.StartsWith(",") || str.EndsWith(","))
				throw new ApplicationException("Errore nel parsing: la stringa\n" + str + "\nnon è valida.");
			string elem;
			var sep = GetSeparatorPos(str);
			elem = str.Substring(0, sep);
			ParseElement(elem, xmlElement);
			if (sep < str.Length)
			{
				str = str.Substring(sep + 1);
				ParseSequence(str, xmlElement);
			}
		}

		/// <summary>
		/// Only values starting with "[" become child elements. Anything else, including rect(...)
		/// text, is stored as inner text.
		/// </summary>
		private void ParseValue(string str, XmlElement xmlElement)
		{
			if (str.StartsWith("["))
				ParseList(str, xmlElement);
			else
				xmlElement.InnerText = str;
		}
	}
}

/*
 * Holds one photo box of a gadget: two rectangles (RealRect and AntRect), the strings OrrAllin,
 * VertAllin and TipoFit, and a page number. It is built either from plain values or from a node
 * made by MacromediaList. ToString writes the bracketed list form that the same parser turns back
 * into a six-child node, so the constructor and ToString must keep the same field order. Clone
 * builds a new instance from the current field values.
 */
using System;
using System.Xml;

namespace Com.Calmelio
{
	public class BoxInfo : ICloneable
	{
		private Rect _antRect;
		private string _orrAllin;
		private int _page;
		private Rect _realRect;
		private string _tipoFit;
		private string _vertAllin;

		public BoxInfo(Rect realRect, Rect antRect, string orrAllin, string vertAllin, string tipoFit, int page)
		{
			_realRect = realRect;
			_antRect = antRect;
			_orrAllin = orrAllin;
			_vertAllin = vertAllin;
			_tipoFit = tipoFit;
			_page = page;
		}

		/// <summary>
		/// The node is one unnamed list item whose six children must come in this order: real rect,
		/// ant rect, OrrAllin, VertAllin, TipoFit, page.
		/// </summary>
		public BoxInfo(XmlNode node)
		{
			if (node.ChildNodes.Count != 6)
				throw new ApplicationException("Errore nel parsing: il boxinfo non ha 5 elementi");
			XmlNode n;

			n = node.FirstChild;
			_realRect = new Rect(n.InnerText);
			n = n.NextSibling;
			_antRect = new Rect(n.InnerText);
			n = n.NextSibling;
			// Replace drops every double quote, not only the enclosing pair, so a child whose text
			// is "x" is stored as x.
			_orrAllin = n.InnerText.Replace("\"", "");
			n = n.NextSibling;
			_vertAllin = n.InnerText.Replace("\"", "");
			n = n.NextSibling;
			_tipoFit = n.InnerText.Replace("\"", "");
			n = n.NextSibling;
			_page = int.Parse(n.InnerText.Replace("\"", ""));
		}

		public Rect AntRect
		{
			get { return _antRect; }
			set { _antRect = value; }
		}

		public string OrrAllin
		{
			get { return _orrAllin; }
			set { _orrAllin = value; }
		}

		public int Page
		{
			get { return _page; }
			set { _page = value; }
		}

		public Rect RealRect
		{
			get { return _realRect; }
			set { _realRect = value; }
		}

		public string TipoFit
		{
			get { return _tipoFit; }
			set { _tipoFit = value; }
		}

		public string VertAllin
		{
			get { return _vertAllin; }
			set { _vertAllin = value; }
		}

		#region ICloneable Members

		public object Clone()
		{
			return new BoxInfo(_realRect, _antRect, _orrAllin, _vertAllin, _tipoFit, _page);
		}

		#endregion

		/// <summary>
		/// Strings get quotes again and rects use two-decimal invariant formatting, so page 1
		/// prints as [rect(0.00, 0.00, 4.00, 3.00), rect(...), "a", "b", "c", 1].
		/// </summary>
		public override string ToString()
		{
			var ci = new System.Globalization.CultureInfo("");
			// AntRect is written with the same invariant culture as RealRect, so the line parses
			// back on any culture.
			var str = "[" + RealRect.ToString(ci) + ", " + AntRect.ToString(ci) + ", ";
			str += "\"" + OrrAllin + "\", ";
			str += "\"" + VertAllin + "\", ";
			str += "\"" + TipoFit + "\", ";
			str += Page.ToString() + "]";
			return str;
		}
	}
}

/*
 * Turns one bracketed property-list line into a gadget description and writes it back in the same
 * form. The constructor hands the line to MacromediaList, then reads each property from the
 * resulting XML with an XPath query under the gadget root. Scalar, rectangle and list readers all
 * go through the same lookup, which throws ApplicationException with the given message when a
 * property is absent. After every property is read, the constructor checks that the box lists and
 * price lists match their counts. ToString rebuilds a line that the constructor can parse again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Com.Calmelio
{
	public class Gadget
	{
		private Rect _areaStampaOA;
		private Rect _areaStampaOR;
		private Rect _areaStampaVA;
		private Rect _areaStampaVR;
		private List<BoxInfo> _boxInfoO;
		private List<BoxInfo> _boxInfoV;
		private bool _buchiFissi;
		private List<string> _carte;
		private string _categoria;
		private List<string> _colori;
		private int _dpi;
		private List<string> _effetti;
		private int _foto;
		private List<string> _grafiche;
		private string _label;
		private int _min;
		private int _monta;
		private string _nome;
		private int _pagine;
		private List<decimal> _prezziCarte;
		private List<decimal> _prezziGrafiche;
		private decimal _prezzo;
		private List<string> _taglie;
		private int _usaSfondo;

		/// <summary>
		/// Every property is required, and a missing one throws with the message passed alongside
		/// it. Nome is read first because every later message appends it.
		/// </summary>
		public Gadget(string EPstr)
		{
			MacromediaList ml = new MacromediaList(EPstr, "gadget");
			XmlDocument doc;
			doc = ml.ToXml();
			_nome = GetStrProp(doc, "nome", "Errore nel parsing: manca il nome del gadget");
			_categoria = GetStrProp(doc, "categoria", "Errore nel parsing: manca la categoria del gadget " + Nome);
			_label = GetStrProp(doc, "label", "Errore nel parsing: manca l'etichetta del gadget " + Nome);
			// Numeric properties are parsed as decimal with the invariant culture and cast to int,
			// which truncates: a value of 2.7 gives 2.
			_min = (int)GetDecProp(doc, "min", "Errore nel parsing: manca il numero minimo di foto del gadget " + Nome);
			_prezzo = GetDecProp(doc, "prezzo", "Errore nel parsing: manca il prezzo del gadget " + Nome);
			_foto = (int)GetDecProp(doc, "foto", "Errore nel parsing: manca il numero di foto del gadget " + Nome);
			_pagine = (int)GetDecProp(doc, "pagine", "Errore nel parsing: manca il numero di pagine del gadget " + Nome);
			// Any value other than exactly 1 gives false, and ToString writes the flag back as 1
			// or 0.
			_buchiFissi = (GetDecProp(doc, "buchiFissi", "Errore nel parsing: manca l'indicazione sull'uso dei buchi fissi nel gadget " + Nome) == 1);
			// The XPath picks the first and second child of the o and v lists under areaStampa, so
			// each of these lists needs at least two rect entries.
			_areaStampaOR = GetRectProp(doc, "areaStampa/o/*[1]", "Errore nel parsing: manca l'area di stampa del gadget " + Nome);
			_areaStampaOA = GetRectProp(doc, "areaStampa/o/*[2]", "Errore nel parsing: manca l'area di stampa del gadget " + Nome);
			_areaStampaVR = GetRectProp(doc, "areaStampa/v/*[1]", "Errore nel parsing: manca l'area di stampa del gadget " + Nome);
			_areaStampaVA = GetRectProp(doc, "areaStampa/v/*[2]", "Errore nel parsing: manca l'area di stampa del gadget " + Nome);
			_boxInfoO = GetBoxListProp(doc, "boxInfoO", "Errore nel parsing: manca la lista dei box orrizzontali del gadget " + Nome);
			_boxInfoV = GetBoxListProp(doc, "boxInfoV", "Errore nel parsing: manca la lista dei box verticali del gadget " + Nome);
			_dpi = (int)GetDecProp(doc, "dpi", "Errore nel parsing: manca il numero di DPI del gadget " + Nome);
			_colori = GetStrListProp(doc, "colori", "Errore nel parsing: manca l'elenco dei colori del gadget " + Nome);
			_taglie = GetStrListProp(doc, "taglie", "Errore nel parsing: manca l'elenco delle taglie del gadget " + Nome);
			_grafiche = GetStrListProp(doc, "grafiche", "Errore nel parsing: manca l'elenco delle grafiche del gadget " + Nome);
			_prezziGrafiche = GetDecListProp(doc, "prezziGrafiche", "Errore nel parsing: manca l'elenco dei prezzi delle grafiche del gadget " + Nome);
			_effetti = GetStrListProp(doc, "effetti", "Errore nel parsing: manca l'elenco degli effetti del gadget " + Nome);
			_carte = GetStrListProp(doc, "carte", "Errore nel parsing: manca l'elenco delle carte del gadget " + Nome);
			_prezziCarte = GetDecListProp(doc, "prezziCarte", "Errore nel parsing: manca l'elenco dei prezzi delle carte del gadget " + Nome);
			_usaSfondo = (int)GetDecProp(doc, "usaSfondo", "Errore nel parsing: manca l'indicazione di utilizzo dello sfondo del gadget " + Nome);
			_monta = (int)GetDecProp(doc, "monta", "Errore nel parsing: manca l'indicazione di utilizzo del montaggio del gadget " + Nome);
			// Each box list must hold exactly Foto entries: with foto 3, boxInfoO and boxInfoV
			// each need three items. Each price list must also be as long as its name list, so
			// that the two can be read index by index.
			if (BoxInfoO.Count != Foto)
				throw new ApplicationException("Errore nel parsing: In numero di box orrizzontali non corrisponde al numero di foto nel gadget " + Nome);
			if (BoxInfoV.Count != Foto)
				throw new ApplicationException("Errore nel parsing: In numero di box verticali non corrisponde al numero di foto nel gadget " + Nome);
			if (Carte.Count != PrezziCarte.Count)
				throw new ApplicationException("Errore nel parsing: In numero di prezzi delle carte non corrisponde al numero delle carte per il gadget " + Nome);
			if (Grafiche.Count != PrezziGrafiche.Count)
				throw new ApplicationException("Errore nel parsing: In numero di prezzi delle grafiche non corrisponde al numero delle grafiche per il gadget " + Nome);
		}

		public Rect AreaStampaOA
		{
			get { return _areaStampaOA; }
			set { _areaStampaOA = value; }
		}

		public Rect AreaStampaOR
		{
			get { return _areaStampaOR; }
			set { _areaStampaOR = value; }
		}

		public Rect AreaStampaVA
		{
			get { return _areaStampaVA; }
			set { _areaStampaVA = value; }
		}

		public Rect AreaStampaVR
		{
			get { return _areaStampaVR; }
			set { _areaStampaVR = value; }
		}

		public List<BoxInfo> BoxInfoO
		{
			get { return _boxInfoO; }
			set { _boxInfoO = value; }
		}

		public List<BoxInfo> BoxInfoV
		{
			get { return _boxInfoV; }
			set { _boxInfoV = value; }
		}

		public bool BuchiFissi
		{
			get { return _buchiFissi; }
			set { _buchiFissi = value; }
		}

		/// <summary>
		/// The list lookups return the instance's own List objects, so a caller that changes them
		/// changes what ToString writes.
		/// </summary>
		public List<string> Carte
		{
			get { return _carte; }
		}

		public string Categoria
		{
			get { return _categoria; }
			set { _categoria = value; }
		}

		public List<string> Colori
		{
			get { return _colori; }
		}

		public int DPI
		{
			get { return _dpi; }
			set { _dpi = value; }
		}

		public List<string> Effetti
		{
			get { return _effetti; }
		}

		public int Foto
		{
			get { return _foto; }
			set { _foto = value; }
		}

		public List<string> Grafiche
		{
			get { return _grafiche; }
		}

		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		public int Min
		{
			get { return _min; }
			set { _min = value; }
		}

		public int Monta
		{
			get { return _monta; }
			set { _monta = value; }
		}

		public string Nome
		{
			get { return _nome; }
			set { _nome = value; }
		}

		public int Pagine
		{
			get { return _pagine; }
			set { _pagine = value; }
		}

		public List<decimal> PrezziCarte
		{
			get { return _prezziCarte; }
		}

		public List<decimal> PrezziGrafiche
		{
			get { return _prezziGrafiche; }
		}

		public decimal Prezzo
		{
			get { return _prezzo; }
			set { _prezzo = value; }
		}

		public List<string> Taglie
		{
			get { return _taglie; }
		}

		public int UsaSfondo
		{
			get { return _usaSfondo; }
			set { _usaSfondo = value; }
		}

		/// <summary>
		/// Builds the nested areaStampa value in the order ToString needs: the o pair first, then
		/// the v pair, each written first rect then second rect, matching the XPath indices the
		/// constructor reads.
		/// </summary>
		private string AreaStampa
		{
			get
			{
				var ci = new System.Globalization.CultureInfo("");
				var str = "[#o: [" + AreaStampaOR.ToString(ci) + ", ";
				str += AreaStampaOA.ToString(ci) + "], #v: [";
				str += AreaStampaVR.ToString(ci) + ", ";
				str += AreaStampaVA.ToString(ci) + "]]";
				return str;
			}
		}

		/// <summary>
		/// Writes the properties with the same names and nesting the constructor reads. Prezzo uses
		/// the invariant culture and the F format, so 12.5 is written as 12.50.
		/// </summary>
		public override string ToString()
		{
			var str = "[";
			var ci = new System.Globalization.CultureInfo("");
			str += "#categoria: \"" + Categoria + "\", ";
			str += "#nome: \"" + Nome + "\", ";
			str += "#label: \"" + Label + "\", ";
			str += "#min: " + Min + ", ";
			str += "#prezzo: " + Prezzo.ToString("F", ci) + ", ";
			str += "#foto: " + Foto + ", ";
			str += "#pagine: " + Pagine + ", ";
			str += "#buchiFissi: " + (BuchiFissi ? "1" : "0") + ", ";
			str += "#areaStampa: " + AreaStampa + ", ";
			str += ListToString("boxInfoO", BoxInfoO) + ", ";
			str += ListToString("boxInfoV", BoxInfoV) + ", ";
			str += "#dpi: " + DPI + ", ";
			str += ListToString("colori", Colori) + ", ";
			str += ListToString("taglie", Taglie) + ", ";
			str += ListToString("grafiche", Grafiche) + ", ";
			str += ListToString("prezziGrafiche", PrezziGrafiche) + ", ";
			str += ListToString("effetti", Effetti) + ", ";
			str += ListToString("carte", Carte) + ", ";
			str += ListToString("prezziCarte", PrezziCarte) + ", ";
			str += "#usaSfondo: " + UsaSfondo + ", ";
			str += "#monta: " + Monta + "]";
			return str;
		}

		/// <summary>
		/// Strings are wrapped in quotes, decimals use the invariant culture and the F format, and
		/// any other type uses its own ToString. An empty list gives #nome: [], and ["a","b"] gives
		/// #nome: ["a", "b"].
		/// </summary>
		private static string ListToString<T>(string nome, List<T> lst)
		{
			var ci = new System.Globalization.CultureInfo("");
			var str = "#" + nome + ": [";
			for (int i = 0; i < lst.Count; i++)
			{
				if (typeof(T) == typeof(string))
					str += "\"";
				if (typeof(T) == typeof(decimal))
					str += ((decimal)(object)lst[i]).ToString("F", ci);
				else
					str += lst[i].ToString();
				if (typeof(T) == typeof(string))
					str += "\"";
				if (i != lst.Count - 1)
					str += ", ";
			}
			str += "]";
			return str;
		}

		/// <summary>
		/// Each child of the named node becomes one BoxInfo, so a parse error in any box makes the
		/// whole gadget fail.
		/// </summary>
		private List<BoxInfo> GetBoxListProp(XmlDocument doc, string nome, string msg)
		{
			XmlNode xno;
			xno = doc.SelectSingleNode("gadget/" + nome);
			if (xno == null)
				throw new ApplicationException(msg);
			List<BoxInfo> res = new List<BoxInfo>();
			foreach (XmlNode item in xno.ChildNodes)
				res.Add(new BoxInfo(item));

			return res;
		}

		/// <summary>
		/// Reuses the string-list reader, so quotes are stripped first, then each item is parsed
		/// with the invariant culture: "1.50" becomes 1.50, and a non-numeric item throws
		/// FormatException.
		/// </summary>
		private List<decimal> GetDecListProp(XmlDocument doc, string nome, string msg)
		{
			var ci = new System.Globalization.CultureInfo("");
			List<string> lstStr = GetStrListProp(doc, nome, msg);
			List<decimal> res = new List<decimal>();
			foreach (string s in lstStr)
				res.Add(decimal.Parse(s, ci));
			return res;
		}

		private decimal GetDecProp(XmlDocument doc, string nome, string msg)
		{
			var ci = new System.Globalization.CultureInfo("");
			var str = GetStrProp(doc, nome, msg);
			return decimal.Parse(str, ci);
		}

		/// <summary>
		/// The value keeps its rect(...) text because MacromediaList stores anything that does not
		/// start with "[" as plain text.
		/// </summary>
		private Rect GetRectProp(XmlDocument doc, string nome, string msg)
		{
			var str = GetStrProp(doc, nome, msg);
			return new Rect(str);
		}

		/// <summary>
		/// Each child's text loses one enclosing pair of quotes if it has both a leading and a
		/// trailing quote. Children without quotes are kept as they are.
		/// </summary>
		private List<string> GetStrListProp(XmlDocument doc, string nome, string msg)
		{
			XmlNode xno;
			xno = doc.SelectSingleNode("gadget/" + nome);
			if (xno == null)
				throw new ApplicationException(msg);
			List<string> res = new List<string>();
			string str;
			foreach (XmlNode item in xno.ChildNodes)
			{
				str = item.InnerText;
				if (str.StartsWith("\"") && str.EndsWith("\""))
				{
					str = str.Substring(1, str.Length - 2);
				}
				res.Add(str);
			}
			return res;
		}

		/// <summary>
		/// Looks up gadget/nome and strips one enclosing pair of quotes, so "abc" becomes abc while
		/// abc stays unchanged.
		/// </summary>
		private string GetStrProp(XmlDocument doc, string nome, string msg)
		{
			XmlNode xno;
			xno = doc.SelectSingleNode("gadget/" + nome);
			if (xno == null)
				throw new ApplicationException(msg);
			string str = xno.InnerText;
			if (str.StartsWith("\"") && str.EndsWith("\""))
			{
				str = str.Substring(1, str.Length - 2);
			}
			return str;
		}
	}
}

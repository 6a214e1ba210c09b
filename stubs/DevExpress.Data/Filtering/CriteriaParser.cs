// Part of the DevExpress.Data stand-in: the recursive-descent parser behind CriteriaOperator.Parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
	internal class CriteriaParser
	{
		private static readonly Regex Token = new Regex(@"\s*('(?:[^']|'')*'|\d+(?:\.\d+)?|\[[^\]]*\]|[A-Za-z_][\w.]*|<>|!=|<=|>=|==|[=<>()?])");
		private readonly List<string> tokens = new List<string>();
		private readonly object[] parameters;
		private int position, parameterIndex;

		public CriteriaParser(string text, object[] parameters)
		{
			this.parameters = parameters;
			int at = 0;
			for (Match m = Token.Match(text); m.Success && m.Index == at; m = m.NextMatch())
			{
				tokens.Add(m.Groups[1].Value);
				at = m.Index + m.Length;
			}
			if (text.Substring(at).Trim().Length > 0)
				throw new FormatException("Criteria syntax error at: " + text.Substring(at));
		}

		public CriteriaOperator ParseAll()
		{
			if (tokens.Count == 0)
				return null;
			CriteriaOperator result = Or();
			if (position < tokens.Count)
				throw new FormatException("Criteria syntax error at: " + tokens[position]);
			return result;
		}

		private string Peek { get { return position < tokens.Count ? tokens[position] : null; } }

		private bool Take(string token)
		{
			if (Peek == null || !string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase))
				return false;
			position++;
			return true;
		}

		private CriteriaOperator Or()
		{
			CriteriaOperator left = And();
			while (Take("OR"))
				left = new GroupOperator(GroupOperatorType.Or, left, And());
			return left;
		}

		private CriteriaOperator And()
		{
			CriteriaOperator left = Comparison();
			while (Take("AND"))
				left = new GroupOperator(GroupOperatorType.And, left, Comparison());
			return left;
		}

		private CriteriaOperator Comparison()
		{
			CriteriaOperator left = Operand();
			if (Take("IS"))
			{
				if (!Take("NULL"))
					throw new FormatException("Criteria syntax error: IS without NULL");
				return new NullOperator(left);
			}
			string[] ops = { "=", "<>", ">", "<", "<=", ">=", "==", "!=" };
			int index = Array.IndexOf(ops, Peek);
			if (index < 0)
				return left;
			position++;
			return new BinaryOperator(left, Operand(), (BinaryOperatorType)(index % 6));
		}

		private CriteriaOperator Operand()
		{
			string token = Peek;
			position++;
			if (token == null)
				throw new FormatException("Criteria syntax error: unexpected end");
			if (token == "(")
			{
				CriteriaOperator inner = Or();
				if (!Take(")"))
					throw new FormatException("Criteria syntax error: ) expected");
				return inner;
			}
			if (token == "?")
				return new OperandValue(parameterIndex < parameters.Length ? parameters[parameterIndex++] : null);
			if (token[0] == '\'')
				return new OperandValue(token.Substring(1, token.Length - 2).Replace("''", "'"));
			if (char.IsDigit(token[0]))
				return new OperandValue(token.Contains(".") ? (object)decimal.Parse(token, CultureInfo.InvariantCulture) : int.Parse(token, CultureInfo.InvariantCulture));
			if (token[0] == '[')
				return new OperandProperty(token.Substring(1, token.Length - 2));
			switch (token.ToUpperInvariant())
			{
				case "TRUE": return new OperandValue(true);
				case "FALSE": return new OperandValue(false);
				case "NULL": return new OperandValue(null);
			}
			return new OperandProperty(token);
		}
	}
}

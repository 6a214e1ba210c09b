// Stand-in for DevExpress.Data.Filtering, written from the kiosk's callers: the criteria objects
// they build (BinaryOperator, GroupOperator, NullOperator), CriteriaOperator.Parse for the syntax
// their criteria strings use ("Name = ? AND GlobalUniqueId <> ?"), and an in-memory evaluation
// that the XPO stand-in (stubs/DevExpress.Xpo) uses to filter objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DevExpress.Xpo")]

namespace DevExpress.Data.Filtering
{
	public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual }

	public enum GroupOperatorType { And, Or }

	public abstract class CriteriaOperator
	{
		/// <summary>Parses comparisons (= == <> != < > <= >=), IS NULL, AND, OR and parentheses over
		/// property names, ? parameters (taken in order from parameters) and literals.</summary>
		public static CriteriaOperator Parse(string criteria, params object[] parameters)
		{
			return new CriteriaParser(criteria, parameters ?? new object[] { null }).ParseAll();
		}

		/// <summary>Evaluates this operator for one object: property reads a property path,
		/// normalize turns a value into what is compared (a persistent object into its key).</summary>
		internal abstract object Evaluate(Func<string, object> property, Func<object, object> normalize);

		internal static bool IsTrue(CriteriaOperator op, Func<string, object> property, Func<object, object> normalize)
		{
			return op == null || true.Equals(op.Evaluate(property, normalize));
		}
	}

	public class OperandProperty : CriteriaOperator
	{
		public OperandProperty(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
		internal override object Evaluate(Func<string, object> property, Func<object, object> normalize) { return property(PropertyName); }
		public override string ToString() { return "[" + PropertyName + "]"; }
	}

	public class OperandValue : CriteriaOperator
	{
		public OperandValue(object value) { Value = value; }
		public object Value { get; private set; }
		internal override object Evaluate(Func<string, object> property, Func<object, object> normalize) { return Value; }
		public override string ToString() { return Value is string ? "'" + Value + "'" : Convert.ToString(Value); }
	}

	public class BinaryOperator : CriteriaOperator
	{
		public BinaryOperator(string propertyName, object value)
			: this(propertyName, value, BinaryOperatorType.Equal) { }

		public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
			: this(new OperandProperty(propertyName), new OperandValue(value), type) { }

		public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type)
		{
			LeftOperand = left;
			RightOperand = right;
			OperatorType = type;
		}

		public CriteriaOperator LeftOperand { get; private set; }
		public CriteriaOperator RightOperand { get; private set; }
		public BinaryOperatorType OperatorType { get; private set; }

		internal override object Evaluate(Func<string, object> property, Func<object, object> normalize)
		{
			object a = Normalize(normalize(LeftOperand.Evaluate(property, normalize)));
			object b = Normalize(normalize(RightOperand.Evaluate(property, normalize)));
			if (OperatorType == BinaryOperatorType.Equal || OperatorType == BinaryOperatorType.NotEqual)
				return Equals(a, b) == (OperatorType == BinaryOperatorType.Equal);
			if (a == null || b == null)
				return false;
			int c = a is string ? string.CompareOrdinal((string)a, Convert.ToString(b)) : ((IComparable)a).CompareTo(b);
			switch (OperatorType)
			{
				case BinaryOperatorType.Greater: return c > 0;
				case BinaryOperatorType.Less: return c < 0;
				case BinaryOperatorType.LessOrEqual: return c <= 0;
				default: return c >= 0;
			}
		}

		/// <summary>Numbers, enums and booleans compare as decimals, so 1, 1L and an enum of value 1 match.</summary>
		private static object Normalize(object value)
		{
			if (value == null || value is DBNull)
				return null;
			if (value is Enum || value is bool || (value is IConvertible && ((IConvertible)value).GetTypeCode() >= TypeCode.SByte && ((IConvertible)value).GetTypeCode() <= TypeCode.Decimal))
				return Convert.ToDecimal(value);
			return value;
		}

		public override string ToString()
		{
			string[] ops = { "=", "<>", ">", "<", "<=", ">=" };
			return LeftOperand + " " + ops[(int)OperatorType] + " " + RightOperand;
		}
	}

	public class GroupOperator : CriteriaOperator
	{
		public GroupOperator(params CriteriaOperator[] operands)
			: this(GroupOperatorType.And, operands) { }

		public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
			: this(type, (IEnumerable<CriteriaOperator>)operands) { }

		/// <summary>Null operands are left out, as a null criteria means "everything".</summary>
		public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
		{
			OperatorType = type;
			Operands = operands.Where(x => !ReferenceEquals(x, null)).ToList();
		}

		public GroupOperatorType OperatorType { get; private set; }
		public List<CriteriaOperator> Operands { get; private set; }

		internal override object Evaluate(Func<string, object> property, Func<object, object> normalize)
		{
			return OperatorType == GroupOperatorType.And
				? Operands.All(x => IsTrue(x, property, normalize))
				: Operands.Count == 0 || Operands.Any(x => IsTrue(x, property, normalize));
		}

		public override string ToString()
		{
			return "(" + string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands) + ")";
		}
	}

	public class NullOperator : CriteriaOperator
	{
		public NullOperator(string propertyName) : this(new OperandProperty(propertyName)) { }
		public NullOperator(CriteriaOperator operand) { Operand = operand; }
		public CriteriaOperator Operand { get; private set; }

		internal override object Evaluate(Func<string, object> property, Func<object, object> normalize)
		{
			object value = Operand.Evaluate(property, normalize);
			return value == null || value is DBNull;
		}

		public override string ToString() { return Operand + " Is Null"; }
	}
}

// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers):
// the mapping attributes the domain classes carry.
using System;

namespace DevExpress.Xpo
{
	public enum MapInheritanceType
	{
		OwnTable,
		ParentTable
	}

	/// <summary>The class or member is not stored.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public class NonPersistentAttribute : Attribute { }

	/// <summary>Stores a member (even a read-only or private one) under the given column name, or a
	/// class under the given table name.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public class PersistentAttribute : Attribute
	{
		public PersistentAttribute() { }
		public PersistentAttribute(string mapTo) { MapTo = mapTo; }
		public string MapTo { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class MapInheritanceAttribute : Attribute
	{
		public MapInheritanceAttribute(MapInheritanceType mapType) { MapType = mapType; }
		public MapInheritanceType MapType { get; private set; }
	}

	/// <summary>Pairs a collection with the reference (or, both sides collections, the many-to-many
	/// collection) of the other class; unnamed associations pair by type.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AssociationAttribute : Attribute
	{
		public AssociationAttribute() : this(null, null) { }
		public AssociationAttribute(string name) : this(name, null) { }
		public AssociationAttribute(string name, Type elementType) { Name = name; ElementType = elementType; }
		public string Name { get; private set; }
		public Type ElementType { get; private set; }
		public bool UseAssociationNameAsIntermediateTableName { get; set; }
	}

	/// <summary>The referenced object or collection items are saved and deleted with their owner.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AggregatedAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SizeAttribute : Attribute
	{
		public const int Unlimited = -1;
		public SizeAttribute(int size) { Size = size; }
		public int Size { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class IndexedAttribute : Attribute
	{
		public bool Unique { get; set; }
	}

	/// <summary>Accepted for the mapping; this stand-in keeps no lock field (last write wins).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class OptimisticLockingAttribute : Attribute
	{
		public OptimisticLockingAttribute(bool enabled) { Enabled = enabled; }
		public bool Enabled { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class KeyAttribute : Attribute
	{
		public KeyAttribute() { }
		public KeyAttribute(bool autoGenerate) { AutoGenerate = autoGenerate; }
		/// <summary>An int key is then numbered by the database, a Guid key made on first save.</summary>
		public bool AutoGenerate { get; private set; }
	}

	/// <summary>Names the XPDelayedProperty field behind the property; this stand-in reads the value
	/// with the rest of the row, through the property.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DelayedAttribute : Attribute
	{
		public DelayedAttribute(string fieldName) { FieldName = fieldName; }
		public string FieldName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ValueConverterAttribute : Attribute
	{
		public ValueConverterAttribute(Type converterType) { ConverterType = converterType; }
		public Type ConverterType { get; private set; }
	}
}

// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers):
// the mapping read from the persistent classes - tables, columns, keys, references, associations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
	/// <summary>Turns a member's value into the value stored in its column and back.</summary>
	public abstract class ValueConverter
	{
		public abstract Type StorageType { get; }
		public abstract object ConvertToStorageType(object value);
		public abstract object ConvertFromStorageType(object value);
	}

	public class XPDictionary
	{
		internal static readonly XPDictionary Default = new XPDictionary();
		private readonly Dictionary<Type, XPClassInfo> infos = new Dictionary<Type, XPClassInfo>();

		public XPClassInfo GetClassInfo(Type type)
		{
			lock (infos)
			{
				XPClassInfo info;
				if (!infos.TryGetValue(type, out info))
					infos[type] = info = new XPClassInfo(this, type);
				return info;
			}
		}

		/// <summary>The persistent classes of every loaded assembly that uses this one.</summary>
		public ICollection Classes
		{
			get
			{
				string me = typeof(XPDictionary).Assembly.GetName().Name;
				return AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == me))
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
					.Where(t => t.IsClass && IsPersistentClass(t) && !t.ContainsGenericParameters)
					.Select(GetClassInfo).Where(c => c.IsPersistent).ToList();
			}
		}

		/// <summary>A class whose fields name types the runtime cannot load (WPF under Mono) is
		/// skipped rather than failing the whole scan.</summary>
		private static bool IsPersistentClass(Type type)
		{
			try { return typeof(PersistentBase).IsAssignableFrom(type); }
			catch (TypeLoadException) { return false; }
		}
	}

	public class XPClassInfo
	{
		private readonly List<XPMemberInfo> members = new List<XPMemberInfo>();

		internal XPClassInfo(XPDictionary dictionary, Type type)
		{
			Dictionary = dictionary;
			ClassType = type;
			IsPersistent = !type.IsDefined(typeof(NonPersistentAttribute), false) && type != typeof(XPBaseObject) && type != typeof(PersistentBase);
			Tables = new List<string>();
			// Members of non-persistent classes go to the table of the first persistent class below them.
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(XPBaseObject) && t != typeof(PersistentBase) && t != typeof(object); t = t.BaseType)
				chain.Insert(0, t);
			var pending = new List<MemberInfo>();
			var seen = new HashSet<string>();
			foreach (Type t in chain)
			{
				foreach (MemberInfo m in t.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if ((m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0) || (m is FieldInfo && !m.Name.Contains("<")))
						if (seen.Add(m.Name))
							pending.Add(m);
				bool persistent = !t.IsDefined(typeof(NonPersistentAttribute), false);
				if (!persistent && t != type)
					continue;
				string table = null;
				if (persistent)
				{
					var map = (MapInheritanceAttribute)Attribute.GetCustomAttribute(t, typeof(MapInheritanceAttribute), false);
					var name = (PersistentAttribute)Attribute.GetCustomAttribute(t, typeof(PersistentAttribute), false);
					table = map != null && map.MapType == MapInheritanceType.ParentTable && Tables.Count > 0 ? Tables[Tables.Count - 1] : name != null && name.MapTo != null ? name.MapTo : t.Name;
					if (!Tables.Contains(table))
						Tables.Add(table);
				}
				foreach (MemberInfo m in pending)
				{
					var info = XPMemberInfo.Create(this, m, table);
					if (info != null)
						members.Add(info);
				}
				pending.Clear();
			}
			KeyProperty = members.FirstOrDefault(m => m.IsKey) ?? members.FirstOrDefault(m => m.Name == "Oid" && m.IsPersistent);
			if (KeyProperty != null)
				KeyProperty.IsKey = true;
		}

		public XPDictionary Dictionary { get; private set; }
		public Type ClassType { get; private set; }
		public bool IsPersistent { get; private set; }
		public XPMemberInfo KeyProperty { get; private set; }
		/// <summary>The tables an object of this class is stored in, the hierarchy's root table first.</summary>
		internal List<string> Tables { get; private set; }
		public string TableName { get { return IsPersistent ? Tables[Tables.Count - 1] : null; } }
		internal string RootTable { get { return Tables.Count > 0 ? Tables[0] : null; } }
		public IEnumerable<XPMemberInfo> Members { get { return members; } }

		public IEnumerable<XPMemberInfo> PersistentProperties
		{
			get { return members.Where(m => m.IsPersistent); }
		}

		public IEnumerable<XPMemberInfo> CollectionProperties
		{
			get { return members.Where(m => m.IsCollection); }
		}

		public XPMemberInfo FindMember(string name)
		{
			return members.FirstOrDefault(m => m.Name == name);
		}

		/// <summary>A new instance in the session, through its (Session) constructor or, for a class
		/// that has only a parameterless one, with the session handed to the base constructor.</summary>
		public object CreateObject(Session session)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			if (ClassType.GetConstructor(flags, null, new[] { typeof(Session) }, null) != null)
				return Activator.CreateInstance(ClassType, flags, null, new object[] { session }, null);
			Session outer = Session.Constructing;
			Session.Constructing = session;
			try { return Activator.CreateInstance(ClassType, true); }
			finally { Session.Constructing = outer; }
		}

		public override string ToString() { return ClassType.FullName; }
	}

	public class XPMemberInfo
	{
		private static readonly Type[] Scalars = {
			typeof(string), typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
			typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(byte[]) };
		private readonly MemberInfo member;
		private XPMemberInfo associated;
		private XPClassInfo elementType;
		private bool associatedResolved;

		protected XPMemberInfo(XPClassInfo owner, MemberInfo member, string table)
		{
			Owner = owner;
			this.member = member;
			Table = table;
			Name = member.Name;
			MemberType = member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
			var persistent = (PersistentAttribute)Attribute.GetCustomAttribute(member, typeof(PersistentAttribute), true);
			MappingField = persistent != null && persistent.MapTo != null ? persistent.MapTo : Name;
			var key = (KeyAttribute)Attribute.GetCustomAttribute(member, typeof(KeyAttribute), true);
			IsKey = key != null;
			IsAutoGenerated = key != null && key.AutoGenerate;
			var converter = (ValueConverterAttribute)Attribute.GetCustomAttribute(member, typeof(ValueConverterAttribute), true);
			if (converter != null)
				Converter = (ValueConverter)Activator.CreateInstance(converter.ConverterType);
			Association = (AssociationAttribute)Attribute.GetCustomAttribute(member, typeof(AssociationAttribute), true);
			Indexed = (IndexedAttribute)Attribute.GetCustomAttribute(member, typeof(IndexedAttribute), true);
			IsAggregated = HasAttribute(typeof(AggregatedAttribute));
		}

		/// <summary>Null for a member that is neither stored nor an association collection.</summary>
		internal static XPMemberInfo Create(XPClassInfo owner, MemberInfo member, string table)
		{
			var info = new XPMemberInfo(owner, member, table);
			if (Attribute.IsDefined(member, typeof(NonPersistentAttribute), true))
				return null;
			if (typeof(XPBaseCollection).IsAssignableFrom(info.MemberType))
				return info.Association != null ? info : null;
			var property = member as PropertyInfo;
			bool visible = property != null
				? property.GetGetMethod() != null && property.GetSetMethod() != null
				: ((FieldInfo)member).IsPublic && !((FieldInfo)member).IsInitOnly;
			if (!visible && !Attribute.IsDefined(member, typeof(PersistentAttribute), true))
				return null;
			Type type = info.MemberType;
			if (!(info.Converter != null || type.IsEnum || Scalars.Contains(type) || typeof(PersistentBase).IsAssignableFrom(type)))
				return null;
			info.IsPersistent = table != null;
			return info;
		}

		public string Name { get; private set; }
		public string MappingField { get; private set; }
		public Type MemberType { get; private set; }
		public XPClassInfo Owner { get; private set; }
		public bool IsKey { get; internal set; }
		internal bool IsAutoGenerated { get; private set; }
		public bool IsPersistent { get; private set; }
		public ValueConverter Converter { get; private set; }
		internal string Table { get; private set; }
		internal AssociationAttribute Association { get; private set; }
		internal IndexedAttribute Indexed { get; private set; }
		public bool IsAggregated { get; private set; }
		public bool IsCollection { get { return typeof(XPBaseCollection).IsAssignableFrom(MemberType); } }
		public bool IsAssociation { get { return Association != null; } }

		/// <summary>The class info of a referenced persistent object, else null.</summary>
		public XPClassInfo ReferenceType
		{
			get { return !IsCollection && typeof(PersistentBase).IsAssignableFrom(MemberType) ? Owner.Dictionary.GetClassInfo(MemberType) : null; }
		}

		/// <summary>The type of the column's value: the converter's type, a referenced object's key type, or the member's type.</summary>
		internal Type StorageType
		{
			get
			{
				if (Converter != null)
					return Converter.StorageType;
				XPClassInfo reference = ReferenceType;
				if (reference != null)
					return reference.KeyProperty != null ? reference.KeyProperty.StorageType : typeof(object);
				return MemberType;
			}
		}

		/// <summary>A collection's item class: XPCollection&lt;T&gt;'s T, the association's type, or the class
		/// that holds a reference in the same association.</summary>
		public XPClassInfo CollectionElementType
		{
			get
			{
				if (elementType == null && IsCollection)
					elementType = MemberType.IsGenericType ? Owner.Dictionary.GetClassInfo(MemberType.GetGenericArguments()[0])
						: Association.ElementType != null ? Owner.Dictionary.GetClassInfo(Association.ElementType)
						: Owner.Dictionary.Classes.Cast<XPClassInfo>().FirstOrDefault(c => c.Members.Any(m => IsPartner(m, this)));
				return elementType;
			}
		}

		/// <summary>The other side of the association: the reference or collection of the other class.</summary>
		public XPMemberInfo AssociatedMember
		{
			get
			{
				if (!associatedResolved && Association != null)
				{
					XPClassInfo other = IsCollection ? CollectionElementType : ReferenceType;
					associated = other == null ? null : other.Members.FirstOrDefault(m => IsPartner(this, m) && IsPartner(m, this));
					associatedResolved = true;
				}
				return associated;
			}
		}

		internal bool IsManyToMany { get { return IsCollection && AssociatedMember != null && AssociatedMember.IsCollection; } }

		/// <summary>Whether other can be the partner of m: same association name (or both unnamed) and
		/// other's item or referenced type holds m's owner.</summary>
		private static bool IsPartner(XPMemberInfo m, XPMemberInfo other)
		{
			if (other == m || other.Association == null || (m.Association.Name ?? "") != (other.Association.Name ?? ""))
				return false;
			Type target = other.IsCollection
				? (other.MemberType.IsGenericType ? other.MemberType.GetGenericArguments()[0] : other.Association.ElementType)
				: other.MemberType;
			return target == null || target.IsAssignableFrom(m.Owner.ClassType) || m.Owner.ClassType.IsAssignableFrom(target);
		}

		/// <summary>Whether both describe the same declared member (each class keeps its own member infos).</summary>
		internal bool Is(XPMemberInfo other)
		{
			return other != null && member.Equals(other.member);
		}

		public bool HasAttribute(Type attributeType)
		{
			return Attribute.IsDefined(member, attributeType, true);
		}

		public object GetValue(object theObject)
		{
			return member is PropertyInfo ? ((PropertyInfo)member).GetValue(theObject, null) : ((FieldInfo)member).GetValue(theObject);
		}

		/// <summary>Sets the value, DBNull as null and a value of another type (a column's Int64, text) converted.</summary>
		public void SetValue(object theObject, object value)
		{
			value = ChangeType(value, MemberType);
			var property = member as PropertyInfo;
			if (property == null)
				((FieldInfo)member).SetValue(theObject, value);
			else if (property.CanWrite)
				property.SetValue(theObject, value, null);
			else
				((PersistentBase)theObject).SetValueInternal(Name, value);
		}

		internal static object ChangeType(object value, Type type)
		{
			if (value is DBNull)
				return null;
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (type.IsEnum)
				return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			if (type == typeof(Guid))
				return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public override string ToString() { return Name; }
	}
}

namespace DevExpress.Xpo.Metadata.Helpers
{
	/// <summary>A column the ORM keeps for itself; this stand-in lists none among a class's properties.</summary>
	public class ServiceField : XPMemberInfo
	{
		private ServiceField() : base(null, null, null) { }
	}
}

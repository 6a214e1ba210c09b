// Part of the DevExpress.Xpo stand-in (an ORM over SQLite written from the kiosk's callers): the
// session - identity map, loading by key and by criteria, saving and deleting (deleted rows are
// marked in GCRecord until PurgeDeletedObjects), raw SQL on the same store. A plain Session writes
// at once on Save/Delete; a UnitOfWork keeps the changes until CommitChanges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
	public enum PersistentCriteriaEvaluationBehavior { BeforeTransaction, InTransaction }

	public class Session : IDisposable
	{
		[ThreadStatic]
		private static bool loading;
		/// <summary>The session CreateObject hands to a parameterless constructor.</summary>
		[ThreadStatic]
		internal static Session Constructing;
		private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		private readonly IDataLayer dataLayer;
		private readonly Dictionary<Tuple<string, object>, PersistentBase> identityMap = new Dictionary<Tuple<string, object>, PersistentBase>();
		internal readonly HashSet<PersistentBase> NewObjects = new HashSet<PersistentBase>();
		private bool committing;
		/// <summary>Objects to write, in the order they were marked.</summary>
		internal readonly List<PersistentBase> ToSave = new List<PersistentBase>();
		internal readonly List<PersistentBase> ToDelete = new List<PersistentBase>();
		/// <summary>Pending many-to-many changes: owner, its collection member, the item, added or removed.</summary>
		internal readonly List<Tuple<PersistentBase, XPMemberInfo, PersistentBase, bool>> Links = new List<Tuple<PersistentBase, XPMemberInfo, PersistentBase, bool>>();

		public Session() { }
		public Session(IDataLayer layer) { dataLayer = layer; }

		public static Session DefaultSession
		{
			get { return XpoDefault.Session ?? (XpoDefault.Session = new Session()); }
		}

		public IDataLayer DataLayer
		{
			get { return dataLayer ?? XpoDefault.DataLayer ?? throw new InvalidOperationException("XpoDefault.DataLayer is not set"); }
		}

		private SimpleDataLayer Layer { get { return (SimpleDataLayer)DataLayer; } }
		public XPDictionary Dictionary { get { return XPDictionary.Default; } }
		public IDbConnection Connection { get { return DataLayer.Connection; } }
		public bool IsConnected { get { return Connection != null && Connection.State == ConnectionState.Open; } }
		public void Connect() { Connection.Open(); }
		public void Disconnect() { Connection.Close(); }
		internal virtual bool IsUnitOfWork { get { return false; } }
		public virtual void Dispose() { }

		internal void Register(PersistentBase obj)
		{
			obj.IsLoading = loading;
			if (loading)
				return;
			NewObjects.Add(obj);
			if (IsUnitOfWork)
				MarkChanged(obj);
			obj.AfterConstruction();
		}

		public bool IsNewObject(object theObject) { return NewObjects.Contains(theObject as PersistentBase); }

		internal void MarkChanged(PersistentBase obj)
		{
			if (IsUnitOfWork && !ToSave.Contains(obj))
				ToSave.Add(obj);
		}

		#region Loading

		public T GetObjectByKey<T>(object id) { return (T)GetObjectByKey(typeof(T), id); }
		public T GetObjectByKey<T>(object id, bool alwaysGetFromDb) { return (T)GetObjectByKey(typeof(T), id); }
		public object GetObjectByKey(Type classType, object id) { return GetObjectByKey(Dictionary.GetClassInfo(classType), id); }
		public object GetObjectByKey(XPClassInfo classInfo, object id, bool alwaysGetFromDb) { return GetObjectByKey(classInfo, id); }

		public virtual object GetObjectByKey(XPClassInfo classInfo, object id)
		{
			id = ToMember(classInfo.KeyProperty, id);
			PersistentBase found;
			if (identityMap.TryGetValue(Tuple.Create(classInfo.RootTable, id), out found))
				return found.IsDeleted || !classInfo.ClassType.IsInstanceOfType(found) ? null : found;
			return Fetch(classInfo, "t0.[" + classInfo.KeyProperty.MappingField + "] = @p0", new List<object> { ToStorage(classInfo.KeyProperty, id) }, false).FirstOrDefault();
		}

		public object GetKeyValue(object theObject)
		{
			var obj = (PersistentBase)theObject;
			return obj.ClassInfo.KeyProperty.GetValue(obj);
		}

		public T FindObject<T>(CriteriaOperator criteria) { return (T)FindObject(typeof(T), criteria); }
		public T FindObject<T>(PersistentCriteriaEvaluationBehavior behavior, CriteriaOperator criteria) { return (T)FindObject(behavior, typeof(T), criteria); }
		public object FindObject(Type classType, CriteriaOperator criteria) { return FindObject(classType, criteria, false); }

		public object FindObject(Type classType, CriteriaOperator criteria, bool selectDeleted)
		{
			return Query(Dictionary.GetClassInfo(classType), criteria, false, selectDeleted).FirstOrDefault();
		}

		public object FindObject(PersistentCriteriaEvaluationBehavior behavior, Type classType, CriteriaOperator criteria)
		{
			return Query(Dictionary.GetClassInfo(classType), criteria, behavior == PersistentCriteriaEvaluationBehavior.InTransaction, false).FirstOrDefault();
		}

		/// <summary>The objects of a class that fit the criteria: those stored (filtered in SQL where the
		/// criteria translate), plus with inTransaction this session's unsaved changes.</summary>
		internal virtual List<PersistentBase> Query(XPClassInfo info, CriteriaOperator criteria, bool inTransaction, bool selectDeleted)
		{
			var args = new List<object>();
			string where = ToSql(info, criteria, args);
			if (where == null)
				args.Clear();
			var result = Fetch(info, where ?? "1=1", args, selectDeleted);
			if (where != null && !inTransaction)
				return result;
			if (inTransaction)
				result = result.Union(ToSave.Where(o => info.ClassType.IsInstanceOfType(o) && !o.IsDeleted)).ToList();
			return result.Where(o => Fit(o, criteria)).ToList();
		}

		internal bool Fit(PersistentBase obj, CriteriaOperator criteria)
		{
			return CriteriaOperator.IsTrue(criteria, path => ReadPath(obj, path), Normalize);
		}

		/// <summary>What criteria compare: a stored object's key, an unsaved object itself.</summary>
		internal virtual object Normalize(object value)
		{
			var obj = value as PersistentBase;
			return obj == null || obj.Session.IsNewObject(obj) ? value : obj.ClassInfo.KeyProperty.GetValue(obj);
		}

		internal static object ReadPath(object obj, string path)
		{
			foreach (string name in path.Split('.'))
			{
				if (obj == null)
					return null;
				var persistent = obj as PersistentBase;
				XPMemberInfo member = persistent == null ? null : persistent.ClassInfo.FindMember(name);
				if (member != null)
					obj = member.GetValue(obj);
				else
				{
					PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					obj = property != null ? property.GetValue(obj, null) : null;
				}
			}
			return obj;
		}

		/// <summary>The criteria as a WHERE clause over the class's joined tables (t0, t1...), or null
		/// where they name something that is not a column of them.</summary>
		private string ToSql(XPClassInfo info, CriteriaOperator criteria, List<object> args)
		{
			if (ReferenceEquals(criteria, null))
				return "1=1";
			var group = criteria as GroupOperator;
			if (group != null)
			{
				var parts = group.Operands.Select(o => ToSql(info, o, args)).ToList();
				return parts.Contains(null) ? null : parts.Count == 0 ? "1=1" : "(" + string.Join(group.OperatorType == GroupOperatorType.And ? " AND " : " OR ", parts) + ")";
			}
			var isNull = criteria as NullOperator;
			if (isNull != null)
			{
				string column = Column(info, isNull.Operand);
				return column == null ? null : column + " IS NULL";
			}
			var binary = criteria as BinaryOperator;
			if (binary == null)
				return null;
			bool swap = binary.LeftOperand is OperandValue;
			string name = Column(info, swap ? binary.RightOperand : binary.LeftOperand);
			var operand = (swap ? binary.LeftOperand : binary.RightOperand) as OperandValue;
			if (name == null || operand == null)
				return null;
			XPMemberInfo member = info.FindMember(((OperandProperty)(swap ? binary.RightOperand : binary.LeftOperand)).PropertyName);
			var obj = operand.Value as PersistentBase;
			if (obj != null && (obj.Session.IsNewObject(obj) || member.ReferenceType == null))
				return binary.OperatorType == BinaryOperatorType.Equal ? "1=0" : binary.OperatorType == BinaryOperatorType.NotEqual ? "1=1" : null;
			object value = ToStorage(member, operand.Value);
			if (value == null)
				return binary.OperatorType == BinaryOperatorType.Equal ? name + " IS NULL" : binary.OperatorType == BinaryOperatorType.NotEqual ? name + " IS NOT NULL" : null;
			args.Add(value);
			string op = (swap ? new[] { "=", "<>", "<", ">", ">=", "<=" } : new[] { "=", "<>", ">", "<", "<=", ">=" })[(int)binary.OperatorType];
			return name + " " + op + " @p" + (args.Count - 1);
		}

		private static string Column(XPClassInfo info, CriteriaOperator operand)
		{
			var property = operand as OperandProperty;
			XPMemberInfo member = property == null ? null : info.FindMember(property.PropertyName);
			return member == null || !member.IsPersistent ? null : "t" + info.Tables.IndexOf(member.Table) + ".[" + member.MappingField + "]";
		}

		private static string From(XPClassInfo info)
		{
			string key = info.KeyProperty.MappingField;
			return "[" + info.Tables[0] + "] t0" + string.Concat(info.Tables.Skip(1).Select((t, i) =>
				string.Format(" INNER JOIN [{0}] t{1} ON t{1}.[{2}] = t0.[{2}]", t, i + 1, key)));
		}

		/// <summary>Loads the stored objects of a class (and its subclasses) that fit a WHERE clause,
		/// each from the tables of its own class, keeping the ones already in the identity map.</summary>
		private List<PersistentBase> Fetch(XPClassInfo info, string where, List<object> args, bool selectDeleted)
		{
			Layer.EnsureSchema(info);
			string key = info.KeyProperty.MappingField;
			DataTable rows = Layer.DataStore.Select(string.Format("SELECT t0.[{0}], t0.[ObjectType] FROM {1} WHERE {2}({3})",
				key, From(info), selectDeleted ? "" : "t0.[GCRecord] IS NULL AND ", where), args.ToArray());
			var keys = rows.Rows.Cast<DataRow>().Select(r => ToMember(info.KeyProperty, r[0])).ToList();
			// A table a class shares with other classes holds their rows too: only its own are loaded.
			foreach (var group in rows.Rows.Cast<DataRow>().GroupBy(r => ResolveType(r[1] as string) ?? info.ClassType).Where(g => info.ClassType.IsAssignableFrom(g.Key)))
			{
				XPClassInfo concrete = Dictionary.GetClassInfo(group.Key);
				var missing = group.Select(r => ToMember(info.KeyProperty, r[0])).Where(k => !identityMap.ContainsKey(Tuple.Create(info.RootTable, k))).ToList();
				for (int i = 0; i < missing.Count; i += 500)
					LoadRows(concrete, missing.Skip(i).Take(500).ToList());
			}
			return keys.Select(k => { PersistentBase o; identityMap.TryGetValue(Tuple.Create(info.RootTable, k), out o); return o; })
				.Where(o => info.ClassType.IsInstanceOfType(o) && (selectDeleted || !o.IsDeleted)).ToList();
		}

		/// <summary>A new instance that the session takes as being loaded (no AfterConstruction, not new).</summary>
		internal PersistentBase CreateLoading(XPClassInfo info)
		{
			loading = true;
			try { return (PersistentBase)info.CreateObject(this); }
			finally { loading = false; }
		}

		private static Type ResolveType(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			lock (types)
			{
				Type type;
				if (!types.TryGetValue(name, out type))
					types[name] = type = Type.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Split(',')[0])).FirstOrDefault(t => t != null);
				return type;
			}
		}

		private List<XPMemberInfo> Columns(XPClassInfo info)
		{
			return info.PersistentProperties.Where(m => !m.IsKey).ToList();
		}

		private string SelectColumns(XPClassInfo info)
		{
			return string.Join(", ", new[] { "t0.[" + info.KeyProperty.MappingField + "]" }.Concat(
				Columns(info).Select(m => "t" + info.Tables.IndexOf(m.Table) + ".[" + m.MappingField + "]")));
		}

		/// <summary>Reads whole rows of one class into new objects, then their references, batched by class.</summary>
		private void LoadRows(XPClassInfo info, List<object> keys)
		{
			Layer.EnsureSchema(info);
			DataTable rows = Layer.DataStore.Select(string.Format("SELECT {0} FROM {1} WHERE t0.[{2}] IN ({3})", SelectColumns(info), From(info),
				info.KeyProperty.MappingField, string.Join(", ", keys.Select((k, i) => "@p" + i))), keys.Select(k => ToStorage(info.KeyProperty, k)).ToArray());
			var loaded = new List<Tuple<PersistentBase, DataRow>>();
			foreach (DataRow row in rows.Rows)
			{
				PersistentBase obj = CreateLoading(info);
				info.KeyProperty.SetValue(obj, ToMember(info.KeyProperty, row[0]));
				identityMap[Tuple.Create(info.RootTable, GetKeyValue(obj))] = obj;
				loaded.Add(Tuple.Create(obj, row));
			}
			Assign(info, loaded);
		}

		/// <summary>Sets the members of loading objects from their rows (references resolved by key) and ends their loading.</summary>
		private void Assign(XPClassInfo info, List<Tuple<PersistentBase, DataRow>> loaded)
		{
			List<XPMemberInfo> columns = Columns(info);
			for (int c = 0; c < columns.Count; c++)
			{
				XPMemberInfo member = columns[c];
				XPClassInfo reference = member.ReferenceType;
				if (reference == null)
				{
					foreach (var item in loaded)
						member.SetValue(item.Item1, ToMember(member, item.Item2[c + 1]));
					continue;
				}
				var wanted = loaded.Select(item => item.Item2[c + 1]).Where(k => !(k is DBNull)).Select(k => ToMember(reference.KeyProperty, k))
					.Where(k => !identityMap.ContainsKey(Tuple.Create(reference.RootTable, k))).Distinct().ToList();
				for (int i = 0; i < wanted.Count; i += 500)
				{
					var chunk = wanted.Skip(i).Take(500).ToList();
					Fetch(reference, "t0.[" + reference.KeyProperty.MappingField + "] IN (" + string.Join(", ", chunk.Select((k, j) => "@p" + j)) + ")",
						chunk.Select(k => ToStorage(reference.KeyProperty, k)).ToList(), false);
				}
				foreach (var item in loaded)
					member.SetValue(item.Item1, item.Item2[c + 1] is DBNull ? null : GetObjectByKey(reference, item.Item2[c + 1]));
			}
			foreach (var item in loaded)
			{
				item.Item1.IsLoading = false;
				item.Item1.OnLoaded();
			}
		}

		/// <summary>A column value as the member's type (through its converter; a reference's key as the key's type).</summary>
		internal static object ToMember(XPMemberInfo member, object value)
		{
			if (member.Converter != null)
				return member.Converter.ConvertFromStorageType(value is DBNull ? null : value);
			return XPMemberInfo.ChangeType(value, member.ReferenceType != null ? member.ReferenceType.KeyProperty.MemberType : member.MemberType);
		}

		/// <summary>A member's value as stored in its column.</summary>
		private static object ToStorage(XPMemberInfo member, object value)
		{
			if (member.Converter != null)
				value = member.Converter.ConvertToStorageType(value);
			var obj = value as PersistentBase;
			if (obj != null)
				value = obj.ClassInfo.KeyProperty.GetValue(obj);
			if (value is Enum)
				return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
			if (value is uint || value is ulong)
				return Convert.ToInt64(value);
			return value;
		}

		public virtual void Reload(object theObject)
		{
			var obj = (PersistentBase)theObject;
			foreach (XPBaseCollection collection in obj.Collections.Values)
				collection.Reload();
			ToSave.Remove(obj);
			if (IsNewObject(obj))
				return;
			XPClassInfo info = obj.ClassInfo;
			DataTable rows = Layer.DataStore.Select(string.Format("SELECT {0} FROM {1} WHERE t0.[{2}] = @p0", SelectColumns(info), From(info), info.KeyProperty.MappingField),
				new[] { ToStorage(info.KeyProperty, GetKeyValue(obj)) });
			if (rows.Rows.Count == 0)
				return;
			obj.IsLoading = true;
			Assign(info, new List<Tuple<PersistentBase, DataRow>> { Tuple.Create(obj, rows.Rows[0]) });
		}

		internal virtual List<PersistentBase> StoredLinks(PersistentBase owner, XPMemberInfo member)
		{
			if (IsNewObject(owner))
				return new List<PersistentBase>();
			XPMemberInfo other = member.AssociatedMember;
			Layer.EnsureLinkTable(member.Association.Name, member, other);
			DataTable rows = Layer.DataStore.Select(string.Format("SELECT [{0}] FROM [{1}] WHERE [{2}] = @p0", other.Name, member.Association.Name, member.Name),
				new[] { ToStorage(owner.ClassInfo.KeyProperty, GetKeyValue(owner)) });
			XPClassInfo items = member.CollectionElementType;
			return rows.Rows.Cast<DataRow>().Select(r => GetObjectByKey(items, r[0])).OfType<PersistentBase>().Distinct().ToList();
		}

		public void DropIdentityMap()
		{
			identityMap.Clear();
		}

		/// <summary>The items of a many-to-many collection: the stored links plus this session's pending ones.</summary>
		internal List<PersistentBase> LoadLinks(PersistentBase owner, XPMemberInfo member)
		{
			List<PersistentBase> result = StoredLinks(owner, member);
			XPMemberInfo other = member.AssociatedMember;
			foreach (var link in Links)
			{
				PersistentBase item = link.Item1 == owner && link.Item2.Is(member) ? link.Item3 : link.Item3 == owner && link.Item2.Is(other) ? link.Item1 : null;
				if (item != null && link.Item4 && !result.Contains(item))
					result.Add(item);
				else if (item != null && !link.Item4)
					result.Remove(item);
			}
			return result.Where(o => !o.IsDeleted).ToList();
		}

		#endregion

		#region Changes

		public void Save(object theObject)
		{
			MarkForSave((PersistentBase)theObject, new HashSet<PersistentBase>());
			if (!IsUnitOfWork && !committing)
				CommitChanges();
		}

		/// <summary>Marks the object and, through its aggregated references and loaded collections, its parts.</summary>
		private void MarkForSave(PersistentBase obj, HashSet<PersistentBase> seen)
		{
			if (obj == null || obj.IsDeleted || !seen.Add(obj))
				return;
			if (!ToSave.Contains(obj))
				ToSave.Add(obj);
			foreach (XPMemberInfo member in obj.ClassInfo.Members.Where(m => m.IsAggregated))
			{
				XPBaseCollection collection;
				if (!member.IsCollection)
					MarkForSave(member.GetValue(obj) as PersistentBase, seen);
				else if (obj.Collections.TryGetValue(member.Name, out collection) && collection.IsLoaded)
					foreach (PersistentBase item in collection)
						MarkForSave(item, seen);
			}
		}

		public void Delete(object theObject)
		{
			var obj = (PersistentBase)theObject;
			if (obj.IsDeleted)
				return;
			obj.OnDeleting();
			obj.IsDeleted = true;
			foreach (XPMemberInfo member in obj.ClassInfo.Members.Where(m => m.IsAssociation || m.IsAggregated))
			{
				if (member.IsManyToMany)
					foreach (PersistentBase item in ((XPBaseCollection)member.GetValue(obj)).Cast<PersistentBase>().ToList())
						Links.Add(Tuple.Create(obj, member, item, false));
				else if (member.IsCollection && member.IsAggregated)
					foreach (PersistentBase item in ((XPBaseCollection)member.GetValue(obj)).Cast<PersistentBase>().ToList())
						Delete(item);
				else if (member.IsAggregated && member.GetValue(obj) is PersistentBase)
					Delete(member.GetValue(obj));
				else if (!member.IsCollection)
					MoveBetweenCollections(obj, member, member.GetValue(obj) as PersistentBase, null);
			}
			if (IsNewObject(obj))
				ToSave.Remove(obj);
			else if (!ToDelete.Contains(obj))
				ToDelete.Add(obj);
			if (!IsUnitOfWork && !committing)
				CommitChanges();
			obj.OnDeleted();
		}

		public void Delete(IEnumerable objects)
		{
			foreach (object obj in objects.Cast<object>().ToList())
				Delete(obj);
		}

		/// <summary>Keeps loaded association collections in step when a reference changes.</summary>
		internal void MoveBetweenCollections(PersistentBase obj, XPMemberInfo member, PersistentBase oldOwner, PersistentBase newOwner)
		{
			XPMemberInfo collectionMember = member.ReferenceType != null ? member.AssociatedMember : null;
			if (collectionMember == null)
				return;
			XPBaseCollection collection;
			if (oldOwner != null && oldOwner.Collections.TryGetValue(collectionMember.Name, out collection))
				collection.Forget(obj);
			if (newOwner != null && newOwner.Collections.TryGetValue(collectionMember.Name, out collection))
				collection.Remember(obj);
		}

		/// <summary>Runs OnSaving of the objects to save; what those hooks save or delete joins this commit.</summary>
		internal void CallOnSaving()
		{
			committing = true;
			try
			{
				for (int i = 0; i < ToSave.Count; i++)
					if (!ToSave[i].IsDeleted)
						ToSave[i].OnSaving();
			}
			finally { committing = false; }
		}

		public virtual void CommitChanges()
		{
			CallOnSaving();
			var saving = ToSave.Concat(Links.SelectMany(l => new[] { l.Item1, l.Item3 }).Where(IsNewObject)).Distinct()
				.Where(o => !o.IsDeleted && o.ClassInfo.IsPersistent).ToList();
			// Unsaved objects that saved ones refer to (or link to) are saved with them.
			for (int i = 0; i < saving.Count; i++)
				foreach (XPMemberInfo member in saving[i].ClassInfo.PersistentProperties.Where(m => m.ReferenceType != null))
				{
					var target = member.GetValue(saving[i]) as PersistentBase;
					if (target != null && IsNewObject(target) && !target.IsDeleted && !saving.Contains(target))
						saving.Add(target);
				}
			if (saving.Count == 0 && ToDelete.Count == 0 && Links.Count == 0)
				return;
			var statements = new List<SqlStatement>();
			var identities = new Dictionary<PersistentBase, IdentityRef>();
			Func<XPMemberInfo, object, object> value = (member, v) =>
			{
				var target = v as PersistentBase;
				return target != null && identities.ContainsKey(target) ? identities[target] : ToStorage(member, v);
			};
			foreach (PersistentBase obj in saving.Where(IsNewObject))
			{
				XPClassInfo info = obj.ClassInfo;
				XPMemberInfo key = info.KeyProperty;
				Layer.EnsureSchema(info);
				if (key.IsAutoGenerated && key.MemberType == typeof(Guid) && Guid.Empty.Equals(key.GetValue(obj)))
					key.SetValue(obj, Guid.NewGuid());
				bool identity = key.IsAutoGenerated && key.MemberType != typeof(Guid);
				string type = info.ClassType.FullName + ", " + info.ClassType.Assembly.GetName().Name;
				statements.Add(identity
					? new SqlStatement("INSERT INTO [" + info.Tables[0] + "] ([ObjectType]) VALUES (@p0)", new object[] { type }, true)
					: new SqlStatement("INSERT INTO [" + info.Tables[0] + "] ([" + key.MappingField + "], [ObjectType]) VALUES (@p0, @p1)", new[] { ToStorage(key, key.GetValue(obj)), type }));
				if (identity)
					identities[obj] = new IdentityRef(statements.Count - 1);
				foreach (string table in info.Tables.Skip(1))
					statements.Add(new SqlStatement("INSERT INTO [" + table + "] ([" + key.MappingField + "]) VALUES (@p0)", new[] { value(key, obj) }));
			}
			foreach (PersistentBase obj in saving)
			{
				XPClassInfo info = obj.ClassInfo;
				foreach (string table in info.Tables)
				{
					var members = info.PersistentProperties.Where(m => m.Table == table && !m.IsKey).ToList();
					if (members.Count > 0)
						statements.Add(new SqlStatement(string.Format("UPDATE [{0}] SET {1} WHERE [{2}] = @p{3}", table, string.Join(", ", members.Select((m, i) => "[" + m.MappingField + "] = @p" + i)),
							info.KeyProperty.MappingField, members.Count), members.Select(m => value(m, m.GetValue(obj))).Concat(new[] { value(info.KeyProperty, obj) }).ToArray()));
				}
			}
			foreach (PersistentBase obj in ToDelete)
				statements.Add(new SqlStatement("UPDATE [" + obj.ClassInfo.Tables[0] + "] SET [GCRecord] = 1 WHERE [" + obj.ClassInfo.KeyProperty.MappingField + "] = @p0",
					new[] { ToStorage(obj.ClassInfo.KeyProperty, GetKeyValue(obj)) }));
			foreach (var link in Links.Where(l => !(IsNewObject(l.Item1) && l.Item1.IsDeleted) && !(IsNewObject(l.Item3) && l.Item3.IsDeleted)))
			{
				XPMemberInfo other = link.Item2.AssociatedMember;
				Layer.EnsureLinkTable(link.Item2.Association.Name, link.Item2, other);
				statements.Add(new SqlStatement(string.Format(link.Item4 ? "INSERT INTO [{0}] ([{1}], [{2}]) VALUES (@p0, @p1)" : "DELETE FROM [{0}] WHERE [{1}] = @p0 AND [{2}] = @p1",
					link.Item2.Association.Name, link.Item2.Name, other.Name), new[] { value(link.Item1.ClassInfo.KeyProperty, link.Item1), value(other.Owner.KeyProperty, link.Item3) }));
			}
			object[] results = Layer.DataStore.Modify(statements.ToArray());
			foreach (var identity in identities)
				identity.Key.ClassInfo.KeyProperty.SetValue(identity.Key, ToMember(identity.Key.ClassInfo.KeyProperty, results[identity.Value.Statement]));
			foreach (PersistentBase obj in saving)
			{
				NewObjects.Remove(obj);
				identityMap[Tuple.Create(obj.ClassInfo.RootTable, GetKeyValue(obj))] = obj;
			}
			ToSave.Clear();
			ToDelete.Clear();
			Links.Clear();
			foreach (PersistentBase obj in saving)
				obj.OnSaved();
		}

		/// <summary>Removes for good the rows marked deleted, in every persistent class's tables.</summary>
		public void PurgeDeletedObjects()
		{
			var statements = new List<SqlStatement>();
			foreach (XPClassInfo info in Dictionary.Classes.Cast<XPClassInfo>().Where(c => c.KeyProperty != null))
			{
				Layer.EnsureSchema(info);
				string key = info.KeyProperty.MappingField, root = info.Tables[0];
				foreach (string table in info.Tables.Skip(1))
					statements.Add(new SqlStatement(string.Format("DELETE FROM [{0}] WHERE [{1}] IN (SELECT [{1}] FROM [{2}] WHERE [GCRecord] IS NOT NULL)", table, key, root), null));
			}
			foreach (string root in Dictionary.Classes.Cast<XPClassInfo>().Where(c => c.KeyProperty != null).Select(c => c.Tables[0]).Distinct())
				statements.Add(new SqlStatement("DELETE FROM [" + root + "] WHERE [GCRecord] IS NOT NULL", null));
			Layer.DataStore.Modify(statements.ToArray());
		}

		/// <summary>Creates or completes the tables of the persistent classes in the assemblies.</summary>
		public void UpdateSchema(params Assembly[] assemblies)
		{
			foreach (XPClassInfo info in Dictionary.Classes.Cast<XPClassInfo>().Where(c => c.KeyProperty != null && assemblies.Contains(c.ClassType.Assembly)))
				Layer.EnsureSchema(info);
		}

		#endregion

		#region Raw SQL

		public int ExecuteNonQuery(string sql)
		{
			return Convert.ToInt32(Layer.DataStore.Modify(new[] { new SqlStatement(sql, null) })[0]);
		}

		public object ExecuteScalar(string sql)
		{
			DataTable table = Layer.DataStore.Select(sql, null);
			return table.Rows.Count == 0 || table.Rows[0][0] is DBNull ? null : table.Rows[0][0];
		}

		public SelectedData ExecuteQuery(string sql)
		{
			return new SelectedData(Layer.DataStore.Select(sql, null));
		}

		#endregion

		public NestedUnitOfWork BeginNestedUnitOfWork()
		{
			return new NestedUnitOfWork(this);
		}
	}

	public class UnitOfWork : Session
	{
		public UnitOfWork() { }
		public UnitOfWork(IDataLayer layer) : base(layer) { }
		internal override bool IsUnitOfWork { get { return true; } }
	}
}

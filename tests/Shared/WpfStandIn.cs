// Test helper, no part of the product: Mono has no WPF (PresentationCore, PresentationFramework, ...).
// When Mono asks for such an assembly and finds none, a dynamic assembly of that name answers. It
// holds the types that the assemblies beside the tests name from it, each of the kind their
// metadata shows (class, struct, enum, interface, delegate), with the members they reference,
// whose bodies return default values. Where the real WPF resolves, Mono never asks: nothing happens.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

/// <summary>xunit's framework, but the stand-ins are installed first ([assembly: Xunit.TestFramework] in each project).</summary>
public class WpfStandInFramework : Xunit.Sdk.XunitTestFramework
{
	public WpfStandInFramework(Xunit.Abstractions.IMessageSink sink) : base(sink) { WpfStandIn.Install(); }
}

internal static class WpfStandIn
{
	private class StandIn
	{
		public string Assembly, Name;
		public bool Value, Interface, Attribute, Delegate, Members;
		public TypeBuilder Builder;
		public ConstructorBuilder Initializer;
		public readonly HashSet<string> Defined = new HashSet<string>();
	}

	private static bool installed;
	private static Dictionary<string, ModuleBuilder> modules;
	private static readonly Dictionary<string, StandIn> standIns = new Dictionary<string, StandIn>();

	/// <summary>
	/// Mono remembers a failed assembly load, so this must run before anything loads a WPF-naming
	/// type or reads the attributes of an assembly that names WPF (ThemeInfo): WpfStandInFramework
	/// runs it before xunit discovers the tests; test classes call it too.
	/// </summary>
	public static void Install()
	{
		if (installed)
			return;
		installed = true;
		AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
		{
			string name = new AssemblyName(e.Name).Name;
			if (!IsWpf(name))
				return null;
			lock (standIns)
			{
				if (modules == null)
					Build();
				return Module(name).Assembly;
			}
		};
	}

	private static bool IsWpf(string name) => name.StartsWith("Presentation") || name.StartsWith("UIAutomation") || name == "ReachFramework"
		|| name == "System.Printing" || name == "WindowsFormsIntegration" || name == "System.Windows.Controls.Ribbon";

	private static ModuleBuilder Module(string name)
	{
		if (!modules.TryGetValue(name, out var module))
			modules[name] = module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run).DefineDynamicModule(name);
		return module;
	}

	/// <summary>Reads what the assemblies in the tests' folder name from WPF, then makes it.</summary>
	private static void Build()
	{
		modules = new Dictionary<string, ModuleBuilder>();
		string folder = Path.GetDirectoryName(new Uri(typeof(WpfStandIn).Assembly.CodeBase).LocalPath);
		var files = Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")).Select(file => new PEReader(File.OpenRead(file))).ToList();
		var readers = new List<MetadataReader>();
		foreach (var pe in files)
			Try(() => readers.Add(pe.GetMetadataReader()));
		readers.RemoveAll(md => !md.AssemblyReferences.Any(r => IsWpf(md.GetString(md.GetAssemblyReference(r).Name))));
		var provider = new Types();
		readers.ForEach(md => Kinds(md, provider));
		foreach (var standIn in standIns.Values)
			Define(standIn);
		provider.Resolving = true;
		foreach (var md in readers)
			foreach (var reference in md.MemberReferences.Select(md.GetMemberReference))
				Try(() => DefineMember(md, reference, provider));
		// A delegate needs an Invoke: where none is referenced, that of an event handler.
		foreach (var standIn in standIns.Values.Where(s => s.Delegate && !s.Defined.Any(d => d.StartsWith("Invoke("))))
			Method(standIn, "Invoke", true, typeof(void), new[] { typeof(object), typeof(EventArgs) });
		foreach (var standIn in standIns.Values.Where(s => s.Initializer != null))
			standIn.Initializer.GetILGenerator().Emit(OpCodes.Ret);
		foreach (var standIn in standIns.Values.OrderBy(s => s.Value ? 0 : 1))
			Try(() => standIn.Builder.CreateType());
		files.ForEach(pe => pe.Dispose());
	}

	/// <summary>What can't be read or made is left out.</summary>
	private static void Try(Action action) { try { action(); } catch (Exception) { } }

	/// <summary>Each WPF type's kind: a value type where a signature says so, an interface a type implements, an attribute, a delegate.</summary>
	private static void Kinds(MetadataReader md, Types provider)
	{
		foreach (var handle in md.TypeReferences)
			Find(md, handle);
		foreach (var type in md.TypeDefinitions.Select(md.GetTypeDefinition))
			foreach (var standIn in type.GetInterfaceImplementations().Select(i => Find(md, md.GetInterfaceImplementation(i).Interface)).Where(s => s != null))
				standIn.Interface = true;
		foreach (var attribute in md.CustomAttributes.Select(md.GetCustomAttribute).Where(a => a.Constructor.Kind == HandleKind.MemberReference))
			foreach (var standIn in new[] { Find(md, md.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent) }.Where(s => s != null))
				standIn.Attribute = true;
		foreach (var reference in md.MemberReferences.Select(md.GetMemberReference))
		{
			var parent = Find(md, reference.Parent);
			if (parent != null)
				parent.Members = true;
			Try(() =>
			{
				if (reference.GetKind() == MemberReferenceKind.Field)
					reference.DecodeFieldSignature(provider, null);
				else if (reference.DecodeMethodSignature(provider, null).ParameterTypes.SequenceEqual(new[] { typeof(object), typeof(IntPtr) }) && parent != null && md.GetString(reference.Name) == ".ctor")
					parent.Delegate = true;
			});
		}
		foreach (var method in md.MethodDefinitions)
			Try(() => md.GetMethodDefinition(method).DecodeSignature(provider, null));
		foreach (var field in md.FieldDefinitions)
			Try(() => md.GetFieldDefinition(field).DecodeSignature(provider, null));
		for (int i = 1; i <= md.GetTableRowCount(TableIndex.StandAloneSig); i++)
			Try(() => md.GetStandaloneSignature(MetadataTokens.StandaloneSignatureHandle(i)).DecodeLocalSignature(provider, null));
		for (int i = 1; i <= md.GetTableRowCount(TableIndex.TypeSpec); i++)
			Try(() => md.GetTypeSpecification(MetadataTokens.TypeSpecificationHandle(i)).DecodeSignature(provider, null));
	}

	/// <summary>The stand-in of a reference to a WPF type (generic and nested ones are left out), or null.</summary>
	private static StandIn Find(MetadataReader md, EntityHandle handle)
	{
		if (handle.Kind != HandleKind.TypeReference)
			return null;
		var reference = md.GetTypeReference((TypeReferenceHandle)handle);
		if (reference.ResolutionScope.Kind != HandleKind.AssemblyReference)
			return null;
		string assembly = md.GetString(md.GetAssemblyReference((AssemblyReferenceHandle)reference.ResolutionScope).Name);
		string space = md.GetString(reference.Namespace), name = (space.Length == 0 ? "" : space + ".") + md.GetString(reference.Name);
		if (!IsWpf(assembly) || name.Contains('`'))
			return null;
		if (!standIns.TryGetValue(assembly + "!" + name, out var standIn))
			standIns[assembly + "!" + name] = standIn = new StandIn { Assembly = assembly, Name = name };
		return standIn;
	}

	/// <summary>
	/// An interface, a delegate, a struct, an enum (a value type nothing calls a member of), or a
	/// class with a public constructor: an attribute, by its name a TypeConverter, EventArgs or
	/// PropertyMetadata, a media type a Freezable, else a DependencyObject (Mono's WindowsBase has
	/// these), so that calls to real base members find one.
	/// </summary>
	private static void Define(StandIn standIn)
	{
		var attributes = TypeAttributes.Public | (standIn.Interface ? TypeAttributes.Interface | TypeAttributes.Abstract
			: standIn.Value || standIn.Delegate ? TypeAttributes.Sealed : 0);
		var parent = standIn.Interface ? null : standIn.Value ? (standIn.Members ? typeof(ValueType) : typeof(Enum))
			: standIn.Delegate ? typeof(MulticastDelegate) : standIn.Attribute ? typeof(Attribute) : standIn.Name.EndsWith("Converter") ? typeof(TypeConverter)
			: standIn.Name.EndsWith("EventArgs") ? typeof(EventArgs) : Type.GetType("System.Windows." + (standIn.Name.EndsWith("PropertyMetadata") ? "PropertyMetadata"
			: standIn.Name.StartsWith("System.Windows.Media.") ? "Freezable" : "DependencyObject")
			+ ", WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false) ?? typeof(object);
		standIn.Builder = Module(standIn.Assembly).DefineType(standIn.Name, attributes, parent);
		if (parent == typeof(Enum))
			standIn.Builder.DefineField("value__", typeof(int), FieldAttributes.Private | FieldAttributes.SpecialName | FieldAttributes.RTSpecialName);
		else if (!standIn.Interface && !standIn.Value && !standIn.Delegate)
			Constructor(standIn, Type.EmptyTypes);
		if (parent?.Name == "Freezable")
			foreach (var name in new[] { "CreateInstanceCore", "FreezeCore" })
			{
				// Calls to Freezable's own members (CanFreeze, Freeze) land here: Mono's CreateInstanceCore is abstract, its FreezeCore throws.
				var method = parent.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
				var il = standIn.Builder.DefineMethod(name, MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray()).GetILGenerator();
				il.Emit(name == "FreezeCore" ? OpCodes.Ldc_I4_0 : OpCodes.Ldnull);
				il.Emit(OpCodes.Ret);
			}
	}

	private static void Constructor(StandIn standIn, Type[] parameters)
	{
		if (!standIn.Defined.Add(".ctor(" + string.Join<Type>(",", parameters) + ")"))
			return;
		var constructor = standIn.Builder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName, CallingConventions.HasThis, parameters);
		if (standIn.Delegate)
		{
			constructor.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
			return;
		}
		var il = constructor.GetILGenerator();
		if (!standIn.Value)
		{
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, standIn.Builder.BaseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
		}
		il.Emit(OpCodes.Ret);
	}

	/// <summary>A field (static, as WPF's public fields are), a constructor or a method of the referenced signature.</summary>
	private static void DefineMember(MetadataReader md, MemberReference reference, Types provider)
	{
		var standIn = Find(md, reference.Parent);
		string name = md.GetString(reference.Name);
		if (standIn == null)
			return;
		if (reference.GetKind() == MemberReferenceKind.Field)
		{
			var type = reference.DecodeFieldSignature(provider, null);
			if (type == null || standIn.Interface || !standIn.Defined.Add(name))
				return;
			var field = standIn.Builder.DefineField(name, type, FieldAttributes.Public | FieldAttributes.Static);
			if (type.FullName != "System.Windows.DependencyProperty")
				return;
			// A dependency property field holds one registered (of type object), so code that uses it finds one.
			var il = (standIn.Initializer = standIn.Initializer ?? standIn.Builder.DefineTypeInitializer()).GetILGenerator();
			il.Emit(OpCodes.Ldstr, name.EndsWith("Property") ? name.Substring(0, name.Length - 8) : name);
			foreach (var owner in new[] { typeof(object), standIn.Builder })
			{
				il.Emit(OpCodes.Ldtoken, owner);
				il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			}
			il.Emit(OpCodes.Call, type.GetMethod("Register", new[] { typeof(string), typeof(Type), typeof(Type) }));
			il.Emit(OpCodes.Stsfld, field);
			return;
		}
		var signature = reference.DecodeMethodSignature(provider, null);
		var parameters = signature.ParameterTypes.ToArray();
		if (signature.ReturnType == null || parameters.Contains(null) || signature.GenericParameterCount > 0 || signature.ReturnType.IsByRef)
			return;
		if (name == ".ctor")
			Constructor(standIn, parameters);
		else
			Method(standIn, name, signature.Header.IsInstance, signature.ReturnType, parameters);
	}

	/// <summary>A method that returns the default value; not virtual, as a stand-in does not know its WPF base.</summary>
	private static void Method(StandIn standIn, string name, bool instance, Type returnType, Type[] parameters)
	{
		if ((standIn.Interface && !instance) || !standIn.Defined.Add((instance ? "" : "static ") + name + "(" + string.Join<Type>(",", parameters) + ")" + returnType))
			return;
		var method = standIn.Builder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.HideBySig | (instance ? 0 : MethodAttributes.Static)
			| (standIn.Interface || standIn.Delegate ? MethodAttributes.Virtual | MethodAttributes.NewSlot : 0) | (standIn.Interface ? MethodAttributes.Abstract : 0), returnType, parameters);
		if (standIn.Delegate)
			method.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
		else if (!standIn.Interface)
		{
			var il = method.GetILGenerator();
			ConstructorInfo collection = instance && name.StartsWith("get_") ? NewCollection(returnType) : null;
			if (collection != null)
				il.Emit(OpCodes.Newobj, collection);
			else if (returnType != typeof(void))
				il.Emit(OpCodes.Ldloc, il.DeclareLocal(returnType));
			il.Emit(OpCodes.Ret);
		}
	}

	/// <summary>A getter of a generic collection (e.g. MergedDictionaries) answers an empty one, so callers can clear and add.</summary>
	private static ConstructorInfo NewCollection(Type type)
	{
		if (!type.IsGenericType || type.IsInterface || type.IsAbstract) return null;
		var definition = type.GetGenericTypeDefinition().GetConstructor(Type.EmptyTypes);
		if (definition == null) return null;
		return type.GetGenericArguments().Any(a => a is TypeBuilder) ? TypeBuilder.GetConstructor(type, definition) : type.GetConstructor(Type.EmptyTypes);
	}

	/// <summary>The types of signatures: while kinds are read, only value types are noted; then stand-ins and real types.</summary>
	private class Types : ISignatureTypeProvider<Type, object>
	{
		public bool Resolving;

		public Type GetTypeFromReference(MetadataReader md, TypeReferenceHandle handle, byte rawTypeKind)
		{
			var standIn = Find(md, handle);
			if (standIn != null && rawTypeKind == (byte)SignatureTypeKind.ValueType)
				standIn.Value = true;
			if (standIn != null || !Resolving)
				return standIn?.Builder;
			var reference = md.GetTypeReference(handle);
			string name = md.GetString(reference.Name), space = md.GetString(reference.Namespace);
			if (reference.ResolutionScope.Kind == HandleKind.TypeReference)
				return GetTypeFromReference(md, (TypeReferenceHandle)reference.ResolutionScope, 0)?.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
			if (reference.ResolutionScope.Kind != HandleKind.AssemblyReference)
				return null;
			var assembly = md.GetAssemblyReference((AssemblyReferenceHandle)reference.ResolutionScope);
			var assemblyName = new AssemblyName(md.GetString(assembly.Name)) { Version = assembly.Version, CultureName = md.GetString(assembly.Culture) };
			assemblyName.SetPublicKeyToken(md.GetBlobBytes(assembly.PublicKeyOrToken));
			return Type.GetType((space.Length == 0 ? name : space + "." + name) + ", " + assemblyName.FullName, false);
		}

		public Type GetPrimitiveType(PrimitiveTypeCode typeCode) => Type.GetType("System." + typeCode);
		public Type GetTypeFromDefinition(MetadataReader md, TypeDefinitionHandle handle, byte rawTypeKind) => null;
		public Type GetTypeFromSpecification(MetadataReader md, object context, TypeSpecificationHandle handle, byte rawTypeKind) => md.GetTypeSpecification(handle).DecodeSignature(this, context);
		public Type GetSZArrayType(Type element) => element?.MakeArrayType();
		public Type GetArrayType(Type element, ArrayShape shape) => element?.MakeArrayType(shape.Rank);
		public Type GetByReferenceType(Type element) => element?.MakeByRefType();
		public Type GetPointerType(Type element) => element?.MakePointerType();
		public Type GetPinnedType(Type element) => element;
		public Type GetModifiedType(Type modifier, Type unmodified, bool isRequired) => unmodified;
		public Type GetFunctionPointerType(MethodSignature<Type> signature) => typeof(IntPtr);
		public Type GetGenericTypeParameter(object context, int index) => null;
		public Type GetGenericMethodParameter(object context, int index) => null;
		public Type GetGenericInstantiation(Type generic, ImmutableArray<Type> arguments) => generic == null || arguments.Contains(null) ? null : generic.MakeGenericType(arguments.ToArray());
	}
}

using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace ValnoRa.Common
{
	/// <summary>
	/// Wraps a delegate in a delegate type made at run time with the same signature and the given
	/// unmanaged calling convention, so native code can call it back.
	/// </summary>
	public sealed class DelegateGenerator
	{
		private static ModuleBuilder module;
		private static int count;

		private DelegateGenerator()
		{
		}

		public static MulticastDelegate CreateDelegate(Delegate deleg, CallingConvention callingConvention)
		{
			lock (typeof(DelegateGenerator))
			{
				if (module == null)
				{
					module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DelegateGenerator"), AssemblyBuilderAccess.Run)
						.DefineDynamicModule("DelegateGenerator");
				}
				MethodInfo invoke = deleg.GetType().GetMethod("Invoke");
				TypeBuilder type = module.DefineType("Delegate" + (++count), TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(MulticastDelegate));
				type.SetCustomAttribute(new CustomAttributeBuilder(typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new Type[] { typeof(CallingConvention) }), new object[] { callingConvention }));
				type.DefineConstructor(MethodAttributes.RTSpecialName | MethodAttributes.HideBySig | MethodAttributes.Public, CallingConventions.Standard, new Type[] { typeof(object), typeof(IntPtr) })
					.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
				type.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual, invoke.ReturnType, invoke.GetParameters().Select(p => p.ParameterType).ToArray())
					.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);
				return (MulticastDelegate)Delegate.CreateDelegate(type.CreateType(), deleg.Target, deleg.Method);
			}
		}
	}
}

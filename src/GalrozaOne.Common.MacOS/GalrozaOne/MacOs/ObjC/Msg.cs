/*
 * Calls Objective-C methods from managed code. For each MsgSignature it generates a dynamic
 * assembly holding a P/Invoke to objc_msgSend (or objc_msgSend_stret) and a wrapper method. The
 * wrapper unpacks an object array into native arguments and boxes the result. Send looks the
 * wrapper up in Senders, building it on first use, and invokes it with the receiver, selector and
 * arguments. GetMarshalingType decides for each type whether a value passes as is or as a native
 * pointer, and the P/Invoke declaration and the emitted IL both follow that decision.
 */
using GalrozaOne.MacOs.Collection;
using GalrozaOne.MacOs.ObjC.Marshaling;
using GalrozaOne.MacOs.ObjC.Reflection;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace GalrozaOne.MacOs.ObjC;

/// <summary>
/// Referred as <c>objc_msgSend</c>.
/// Used to send instance methods to objects.
/// </summary>
public static class Msg
{
    /// <summary>
    /// The shape of every generated wrapper. extraParameters needs one element per
    /// MsgSignature.ExtraParametersTypes entry, in the same order, each boxed as that type. The IL
    /// reads indices 0 to n-1, so a shorter array throws.
    /// </summary>
    public delegate object? SenderDelegate(id receiver, SEL selector, object?[] extraParameters);

    /// <summary>
    /// Describes how a managed value crosses into native code. Every member other than None makes
    /// the P/Invoke declare the value as nint.
    /// </summary>
    private enum MarshalingType
    {
        /// <summary>
        /// No marshaling required
        /// </summary>
        None,
        /// <summary>
        /// <see cref="id.nativeObject"/> is the pointer
        /// </summary>
        ID,
        /// <summary>
        /// <see cref="SEL.nativeObject"/> is the pointer
        /// </summary>
        SEL,
        /// <summary>
        /// <see cref="IID.ID"/>’ <see cref="id.nativeObject"/> is the pointer
        /// </summary>
        Class,
        /// <summary>
        /// Marshalling is done using a custom marshaller
        /// </summary>
        Custom,
    }

    /// <summary>
    /// The senders
    /// </summary>
    private static readonly Cache<MsgSignature, SenderDelegate> Senders = new(null);

    /// <summary>
    /// Reflection handles used by the emitted IL: they read the pointer out of id and SEL, read
    /// IID.ID, and rebuild an id or SEL from a returned pointer.
    /// </summary>
    private static readonly FieldInfo IDNativeObjectFieldInfo = typeof(id).GetField(nameof(id.nativeObject), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    private static readonly FieldInfo SELNativeObjectFieldInfo = typeof(SEL).GetField(nameof(SEL.nativeObject), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    private static readonly PropertyInfo IClassIDPropertyInfo = typeof(IID).GetProperty(nameof(IID.ID), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    private static readonly ConstructorInfo IDConstructor = typeof(id).GetConstructor(new[] { typeof(nint) });
    private static readonly ConstructorInfo SELConstructor = typeof(SEL).GetConstructor(new[] { typeof(nint) });

    /// <summary>
    /// Sends the specified selector.
    /// </summary>
    /// <param name="signature"></param>
    /// <param name="receiver">The receiver.</param>
    /// <param name="selector">The selector.</param>
    /// <param name="extraParameters">The parameters.</param>
    /// <returns></returns>
    public static object? Send(MsgSignature signature, id receiver, SEL selector, params object?[] extraParameters)
    {
        var sender = GetSender(signature);
        return sender(receiver, selector, extraParameters);
    }

    private static SenderDelegate GetSender(MsgSignature signature)
    {
        // Senders is keyed on MsgSignature equality, so signatures with equal return and argument
        // types share one generated sender.
        return Senders.Get(signature, CreateSender);
    }

    public static SenderDelegate CreateSender(MsgSignature signature)
    {
        // Creates one dynamic assembly per signature, named from its type names. For Int32 and
        // String arguments returning Void, the name is Sender~Int32-String~Void.
        var (assemblyBuilder, moduleBuilder) = CreateModule(new("Sender~" + string.Join("-", signature.ExtraParametersTypes.Select(p => p.Name)) + "~" + signature.ReturnType.Name));
        var typeBuilder = moduleBuilder.DefineType("Sender", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
        var objcMsgSend = BuildObjcMsgSend(signature, typeBuilder);
        var sendBuilder = BuildSender(signature, typeBuilder, objcMsgSend);
        var type = typeBuilder.CreateType()!;
        if (type == null)
            throw new NullReferenceException("Type was not created");
        DebugModule(assemblyBuilder);
        // GetMethod with default binding flags finds only public methods. Send's access flags
        // combine to Public, so the lookup succeeds.
        var method = type.GetMethod(sendBuilder.Name)!;
        return (SenderDelegate)Delegate.CreateDelegate(typeof(SenderDelegate), method);
    }

    private static MethodBuilder BuildSender(MsgSignature signature, TypeBuilder typeBuilder, MethodInfo msgSend)
    {
        // Family (4) OR FamANDAssem (2) gives 6, the value of MethodAttributes.Public. The wrapper
        // is therefore a public static method taking (id, SEL, object[]) and returning object.
        var methodBuilder = typeBuilder.DefineMethod("Send", MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Static | MethodAttributes.HideBySig,
            typeof(object), new[] { typeof(id), typeof(SEL), typeof(object[]) });
        methodBuilder.InitLocals = false;
        var il = methodBuilder.GetILGenerator();
        LocalBuilder? returnVariable = null;
        if (signature.ReturnsStruct)
        {
            // if the method returns a struct, we need to
            // 1. push the first parameter onto the stack, converting if required
            returnVariable = il.DeclareLocal(signature.ReturnType);
            // Locals are zeroed only when a struct local exists, so that local starts from defined
            // memory.
            methodBuilder.InitLocals = true;
            il.Emit(OpCodes.Ldloca_S, returnVariable);
            var defaultConstructor = signature.ReturnType.GetConstructor(Type.EmptyTypes);
            if (defaultConstructor != null)
                il.Emit(OpCodes.Call, defaultConstructor);
            else
                il.Emit(OpCodes.Initobj, signature.ReturnType);
            // The first address was consumed by the constructor call or by initobj. This second
            // copy stays on the stack as the hidden buffer argument, ahead of the receiver and
            // selector.
            il.Emit(OpCodes.Ldloca_S, returnVariable);
        }
        // ID
        il.Emit(OpCodes.Ldarg_0);
        // Native code gets only raw pointers, so the id and SEL wrappers are unpacked by loading
        // their nativeObject field.
        il.Emit(OpCodes.Ldfld, IDNativeObjectFieldInfo);
        // SEL
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldfld, SELNativeObjectFieldInfo);
        for (var i = 0; i < signature.ExtraParametersTypes.Length; i++)
        {
            // Each extra argument is read from the object array at index i and then converted by
            // its marshaling kind. ID and SEL values are unboxed and their pointer loaded; IID
            // values are cast and the pointer of their ID is loaded.
            il.Emit(OpCodes.Ldarg_2);
            il.EmitLdcI4(i);
            il.Emit(OpCodes.Ldelem_Ref);
            var type = signature.ExtraParametersTypes[i];
            switch (GetMarshalingType(type))
            {
                case MarshalingType.None:
                    il.EmitUnbox(type);
                    break;
                case MarshalingType.Custom:
                    throw new InvalidOperationException("Custom Marshaling can’t be done on arbitrary types");
                case MarshalingType.ID:
                    il.Emit(OpCodes.Unbox, typeof(id));
                    il.Emit(OpCodes.Ldfld, IDNativeObjectFieldInfo);
                    break;
                case MarshalingType.SEL:
                    il.Emit(OpCodes.Unbox, typeof(SEL));
                    il.Emit(OpCodes.Ldfld, SELNativeObjectFieldInfo);
                    break;
                case MarshalingType.Class:
                    il.Emit(OpCodes.Castclass, typeof(IID));
                    il.Emit(OpCodes.Callvirt, IClassIDPropertyInfo.GetMethod);
                    il.Emit(OpCodes.Ldfld, IDNativeObjectFieldInfo);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        // The stack now matches the P/Invoke parameter list, which BuildObjcMsgSend built from the
        // same signature with the same marshaling decisions.
        il.Emit(OpCodes.Call, msgSend);
        // After the call, a struct result is read back from the local and boxed, and a void result
        // yields null. Any other result is wrapped according to its marshaling kind, so the
        // delegate always returns object.
        if (signature.ReturnsStruct)
        {
            il.Emit(OpCodes.Ldloc_S, returnVariable);
            il.Emit(OpCodes.Box, signature.ReturnType);
        }
        else if (signature.IsVoid)
        {
            il.Emit(OpCodes.Ldnull);
        }
        else
        {
            switch (GetMarshalingType(signature.ReturnType))
            {
                case MarshalingType.None:
                    il.EmitBox(signature.ReturnType);
                    break;
                case MarshalingType.Custom:
                    il.Emit(OpCodes.Castclass, signature.ReturnType);
                    break;
                case MarshalingType.ID:
                    il.Emit(OpCodes.Newobj, IDConstructor);
                    il.Emit(OpCodes.Box, typeof(id));
                    break;
                case MarshalingType.SEL:
                    il.Emit(OpCodes.Newobj, SELConstructor);
                    il.Emit(OpCodes.Box, typeof(SEL));
                    break;
                // For an IID return type, the returned pointer becomes an id, which is passed to
                // the return type's constructor that takes an id.
                case MarshalingType.Class:
                    il.Emit(OpCodes.Newobj, IDConstructor);
                    var constructorInfo = signature.ReturnType.GetConstructor(new[] { typeof(id) });
                    il.Emit(OpCodes.Newobj, constructorInfo);
                    il.Emit(OpCodes.Castclass, typeof(object));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        il.Emit(OpCodes.Ret);
        return methodBuilder;
    }

    private static MethodBuilder BuildObjcMsgSend(MsgSignature signature, TypeBuilder typeBuilder)
    {
        // Receiver and selector are plain nint. Extra arguments become nint when they need
        // marshaling and otherwise keep their own type.
        var parameterTypes = new List<Type>(new[] {
            typeof(nint), // receiver 
            typeof(nint), // selector
        }.Concat(signature.ExtraParametersTypes.Select(ToInMarshalingType)));
        var returnType = ToOutMarshalingType(signature.ReturnType);
        var receiverPosition = 1;
        var msgSendName = "objc_msgSend";
        // For a struct return, the native function writes through a by-ref first parameter and
        // returns void. The receiver and every later parameter move one position along.
        if (signature.ReturnsStruct)
        {
            parameterTypes.Insert(0, returnType.MakeByRefType());
            returnType = typeof(void);
            receiverPosition++;
            msgSendName = "objc_msgSend_stret";
        }
        var methodBuilder = typeBuilder.DefinePInvokeMethod(msgSendName, "libobjc.dylib",
            MethodAttributes.Private | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.PinvokeImpl,
            CallingConventions.Standard,
            returnType, parameterTypes.ToArray(), CallingConvention.Cdecl, CharSet.Ansi);
        methodBuilder.SetImplementationFlags(methodBuilder.GetMethodImplementationFlags() | MethodImplAttributes.PreserveSig);
        // DefineParameter positions are 1-based, and 0 means the return value. With a struct
        // return and two extra arguments: stret is 1, receiver 2, selector 3, arg0 4 and arg1 5.
        methodBuilder.DefineParameter(receiverPosition, ParameterAttributes.None, "receiver");
        methodBuilder.DefineParameter(receiverPosition + 1, ParameterAttributes.None, "selector");
        for (int i = 0; i < signature.ExtraParametersTypes.Length; i++)
        {
            var name = $"arg{i}";
            // String arguments get a MarshalAs custom-marshaler attribute. Other types are
            // declared with no marshaling metadata.
            var parameterAttributeBuilder = GetCustomMarshalerAttributeBuilder(signature.ExtraParametersTypes[i], false);
            if (parameterAttributeBuilder != null)
                methodBuilder.DefineParameter(receiverPosition + 2 + i, ParameterAttributes.HasFieldMarshal, name)
                    .SetCustomAttribute(parameterAttributeBuilder);
            else
                methodBuilder.DefineParameter(receiverPosition + 2 + i, ParameterAttributes.None, name);
        }
        if (signature.ReturnsStruct)
        {
            methodBuilder.DefineParameter(1, ParameterAttributes.In | ParameterAttributes.Out, "stret");
        }
        // A string return value is converted back through IntPtrToStringMarshaler, attached to the
        // return parameter at position 0.
        var customMarshalerAttributeBuilder = GetCustomMarshalerAttributeBuilder(signature.ReturnType, true);
        if (customMarshalerAttributeBuilder != null)
            methodBuilder.DefineParameter(0, ParameterAttributes.HasFieldMarshal, null)
                .SetCustomAttribute(customMarshalerAttributeBuilder);
        return methodBuilder;
    }

    /// <summary>
    /// The order of tests matters. IID types are matched before the general class test, which
    /// throws. A string passes as None because a custom marshaler on the P/Invoke handles its
    /// conversion. Pointer types become Custom, which BuildSender rejects for arguments.
    /// </summary>
    private static MarshalingType GetMarshalingType(Type parameterType)
    {
        if (typeof(IID).IsAssignableFrom(parameterType))
            return MarshalingType.Class;
        if (parameterType == typeof(string))
            return MarshalingType.None;
        if (parameterType.IsPointer)
            return MarshalingType.Custom;
        if (parameterType.IsClass)
            throw new InvalidOperationException("Can’t box type " + parameterType.FullName);
        if (parameterType == typeof(id))
            return MarshalingType.ID;
        if (parameterType == typeof(SEL))
            return MarshalingType.SEL;
        return MarshalingType.None;
    }

    /// <summary>
    /// True for every kind other than None, since None is the enum's zero value.
    /// </summary>
    private static bool MustBox(Type parameterType) => GetMarshalingType(parameterType) > 0;

    private static Type ToOutMarshalingType(Type parameterType)
    {
        if (!MustBox(parameterType))
            return parameterType;
        return typeof(nint);
    }

    private static Type ToInMarshalingType(Type parameterType)
    {
        if (!MustBox(parameterType))
            return parameterType;
        return typeof(nint);
    }

    /// <summary>
    /// Only string gets a marshaler: StringToIntPtrMarshaler for arguments and
    /// IntPtrToStringMarshaler for return values. Any other type gets null, and the caller then
    /// defines the parameter without marshaling.
    /// </summary>
    private static CustomAttributeBuilder GetCustomMarshalerAttributeBuilder(Type parameterType, bool output)
    {
        if (parameterType == typeof(string))
        {
            if (!output)
                return GetCustomMarshalerAttributeBuilder<StringToIntPtrMarshaler>();
            return GetCustomMarshalerAttributeBuilder<IntPtrToStringMarshaler>();
        }
        return null;
    }

    /// <summary>
    /// Builds MarshalAs(UnmanagedType.CustomMarshaler) with MarshalType set to the
    /// assembly-qualified name of TMarshaler, so the runtime can load the marshaler by name.
    /// </summary>
    private static CustomAttributeBuilder GetCustomMarshalerAttributeBuilder<TMarshaler>() where TMarshaler : ICustomMarshaler
    {
        var constructorInfo = typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) });
        var fieldInfo = typeof(MarshalAsAttribute).GetField(nameof(MarshalAsAttribute.MarshalType));
        return new(constructorInfo,
            new object[] { UnmanagedType.CustomMarshaler }, new[] { fieldInfo },
            new object[] { typeof(TMarshaler).AssemblyQualifiedName });
    }

    private static (AssemblyBuilder, ModuleBuilder) CreateModule(AssemblyName assemblyName)
    {
        // RunAndCollect lets the runtime unload the generated assembly once nothing refers to its
        // types or to the delegate built from them.
        var assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndCollect);
        var moduleBuilder = assemblyBuilder.DefineDynamicModule("DefaultModule");
        return (assemblyBuilder, moduleBuilder);
    }

    private static void DebugModule(AssemblyBuilder assemblyBuilder)
    {
    }
}

/*
 * Provides the method advice behind every [ExternObjC] member. Advise never calls context.Proceed,
 * so the stub bodies supply no results: the advice looks up the matching Objective-C method,
 * converts wrapper arguments to raw ids, adjusts the call signature for structs, sends the message
 * and stores the converted result. Argument conversion runs before the send, because the send
 * reads context.Arguments as they stand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.MacOS.ObjC;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.MacOs { public class MacOsObjCClassesAssembly { } }

namespace GalrozaOne.MacOs.Aspect
{
    using Reflection = ObjC.Reflection;
    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    [IncludePointcut(Scope = VisibilityScope.PublicMember)]
    [AbstractTarget]
    public class ExternObjC : Attribute, IMethodAdvice
    {
        /// <summary>
        /// Keyed by C# method and shared across threads; a null lookup result is stored too, so a
        /// missing method throws on each later call without a new search.
        /// </summary>
        private static readonly IDictionary<MethodInfo, Reflection.MethodInformation> Cache = new ConcurrentDictionary<MethodInfo, Reflection.MethodInformation>();

        public void Advise(MethodAdviceContext context)
        {
            if (context.TargetMethod.IsStatic)
                Invoke(context, ObjC.Class.From(context.TargetType));
            else
                Invoke(context, (ObjC.IID) context.Target);
        }

        private static void Invoke(MethodAdviceContext context, ObjC.IID receiver)
        {
            var methodInformation = GetMethodInformation((MethodInfo)context.TargetMethod) ??
                throw new MissingMethodException($"Couldn’t find method '{context.TargetMethod.Name}'");

            ConvertArgumentType(context, methodInformation);
            SetReturnValue(context, receiver, methodInformation);
        }

        /// <summary>
        /// Searches the declaring type's Objective-C class first and then its ancestors, and stops
        /// at the first match. The lookup receives the C# method name, whether there are any
        /// parameters, and the names of all parameters after the first; for DrawAtPoint(point,
        /// fromRect, operation, fraction) that is DrawAtPoint, true and fromRect, operation,
        /// fraction.
        /// </summary>
        private static Reflection.MethodInformation? GetMethodInformation(MethodInfo methodInfo)
        {
            if (Cache.TryGetValue(methodInfo, out var cachedValue))
                return cachedValue;
            var declaringObjCClass = ObjC.Class.From(methodInfo.DeclaringType);
            var parameterInfos = methodInfo.GetParameters();
            cachedValue = declaringObjCClass.GetSelfAndAncestors()
                .Select(c => c.FindMethod(methodInfo.Name, parameterInfos.Length != 0,
                    parameterInfos.Skip(1).Select(x => x.Name).ToArray()))
                .FirstOrDefault(m => m is not null);
            Cache[methodInfo] = cachedValue;
            return cachedValue;
        }

        private static void SetReturnValue(MethodAdviceContext context, ObjC.IID receiver,
            Reflection.MethodInformation methodInformation)
        {
            var signature = GetSignature(context, methodInformation);

            var returnType = ((MethodInfo)context.TargetMethod).ReturnType;

            var result = methodInformation.Invoke(receiver.ID, context.Arguments.ToArray(), signature);

            // we can return nothing
            if (context.HasReturnValue)
                context.ReturnValue = ConvertResult(result, returnType);
        }

        /// <summary>
        /// An sbyte result for a bool method becomes true when nonzero, so 1 gives true and 0 gives
        /// false. An id result for a wrapper return type goes through that type's single-id
        /// constructor even when the id is nil, so callers check with IsNil.
        /// </summary>
        private static object? ConvertResult(object? result, Type returnType)
        {
            if (result is sbyte intResult && returnType == typeof(bool))
                result = intResult != 0;
            else if (result is ObjC.id idResult && typeof(ObjC.IID).IsAssignableFrom(returnType))
                result = Activator.CreateInstance(returnType, [idResult]);
            return result;
        }

        /// <summary>
        /// Where an Objective-C parameter or the return value is a struct, substitutes the declared
        /// C# type, such as CGRect or NSOperatingSystemVersion, and marks a struct return.
        /// </summary>
        private static ObjC.MsgSignature GetSignature(MethodAdviceContext context,
            Reflection.MethodInformation methodInformation)
        {
            var signature = methodInformation.Signature;
            for (var parameterIndex = 0; parameterIndex < signature.ExtraParametersTypes.Length; parameterIndex++)
            {
                // The offset of 2 lines C# argument i up with entry i+2 of Parameters, the same
                // offset ConvertArgumentType uses.
                if (methodInformation.Parameters[parameterIndex + 2].IsStruct)
                {
                    var parameterType = context.TargetMethod.GetParameters()[parameterIndex].ParameterType;
                    signature = signature.ReplaceParameter(parameterIndex, parameterType);
                }
            }

            if (methodInformation.ReturnValue.IsStruct)
            {
                var returnType = ((MethodInfo)context.TargetMethod).ReturnType;
                signature = signature.ReplaceReturnType(returnType).AsReturnsStruct();
            }

            return signature;
        }

        private static void ConvertArgumentType(MethodAdviceContext context, Reflection.MethodInformation methodInformation)
        {
            for (var parameterIndex = 0; parameterIndex < context.Arguments.Count; parameterIndex++)
            {
                var type = methodInformation.Parameters[parameterIndex + 2].ActualParameterType;
                if (context.Arguments[parameterIndex] is ObjC.IID id && type == typeof(ObjC.id))
                    context.Arguments[parameterIndex] = id.ID;
            }
        }
    }
}

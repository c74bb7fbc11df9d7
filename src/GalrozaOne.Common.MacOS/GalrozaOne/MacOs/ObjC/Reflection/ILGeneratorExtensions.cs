/*
 * Helpers for emitting IL that loads an integer constant and converts values to and from object.
 */
using System.Reflection.Emit;

namespace GalrozaOne.MacOs.ObjC.Reflection;

static class ILGeneratorExtensions
{
    /// <summary>
    /// Picks the shortest encoding: 0 to 8 have dedicated opcodes, 9 to 127 use ldc.i4.s with a
    /// one-byte operand, and anything else, negatives included, uses the four-byte ldc.i4; for
    /// example 100 emits ldc.i4.s 100 and 300 emits ldc.i4 300.
    /// </summary>
    public static void EmitLdcI4(this ILGenerator ilGenerator, int index)
    {
        switch (index)
        {
            case 0:
                ilGenerator.Emit(OpCodes.Ldc_I4_0);
                break;
            case 1:
                ilGenerator.Emit(OpCodes.Ldc_I4_1);
                break;
            case 2:
                ilGenerator.Emit(OpCodes.Ldc_I4_2);
                break;
            case 3:
                ilGenerator.Emit(OpCodes.Ldc_I4_3);
                break;
            case 4:
                ilGenerator.Emit(OpCodes.Ldc_I4_4);
                break;
            case 5:
                ilGenerator.Emit(OpCodes.Ldc_I4_5);
                break;
            case 6:
                ilGenerator.Emit(OpCodes.Ldc_I4_6);
                break;
            case 7:
                ilGenerator.Emit(OpCodes.Ldc_I4_7);
                break;
            case 8:
                ilGenerator.Emit(OpCodes.Ldc_I4_8);
                break;
            default:
                if (index > 8 && index <= 127)
                    ilGenerator.Emit(OpCodes.Ldc_I4_S, (sbyte)index);
                else
                    ilGenerator.Emit(OpCodes.Ldc_I4, index);
                break;
        }
    }

    public static void EmitBox(this ILGenerator ilGenerator, Type sourceType)
    {
        // Reference types are already object references on the stack, so nothing is emitted for
        // them.
        if (sourceType.IsValueType)
            ilGenerator.Emit(OpCodes.Box, sourceType);
    }

    public static void EmitUnbox(this ILGenerator ilGenerator, Type targetType)
    {
        // IsClass is false for interfaces as well as value types; unbox.any on a reference type
        // acts as castclass, so interfaces still get a type check.
        if (targetType.IsClass)
            ilGenerator.Emit(OpCodes.Castclass, targetType);
        else
            ilGenerator.Emit(OpCodes.Unbox_Any, targetType);
    }
}

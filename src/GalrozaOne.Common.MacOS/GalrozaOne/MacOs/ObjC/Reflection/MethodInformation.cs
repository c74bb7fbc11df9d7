/*
 * Describes one Objective-C method, including its selector and its argument and return
 * descriptions, and dispatches calls to it. The signature and the name checks skip the first two
 * entries of Parameters. Callers check a call's shape with Matches and put named arguments into
 * declared order with GetOrderedArguments. They then call Invoke, which hands the selector and a
 * MsgSignature to Msg.Send.
 */
using System.Reflection.Emit;
using GalrozaOne.MacOs.Collection;

namespace GalrozaOne.MacOs.ObjC.Reflection;

public class MethodInformation
{
    public string FullName { get; }

    public SEL Selector { get; }

    public string SelectorName { get; }

    public ParameterInformation ReturnValue { get; }

    public ParameterInformation[] Parameters { get; }

    public bool IsClass { get; }

    public ISet<string> ParametersNames { get; }

    public MsgSignature Signature { get; }


    internal MethodInformation(string fullName, SEL selector, bool isClass, ParameterInformation[] parameters, ParameterInformation returnValue)
    {
        FullName = fullName;
        Selector = selector;
        // Only the first keyword survives, so "setObject:forKey:" gives "setObject".
        SelectorName = fullName.Split(':')[0];
        IsClass = isClass;
        Parameters = parameters;
        ReturnValue = returnValue;

        // Starts at index 3 because the entry at index 2 is passed positionally and has no name to
        // match; with five entries the set holds the last two names, compared ignoring case.
        ParametersNames = parameters.Skip(3).Select(p => p.ParameterName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The signature covers every entry from index 2 on, so five parameters give a
        // three-argument signature.
        Signature = new MsgSignature(parameters.Skip(2).Select(p => p.SignatureParameterType), returnValue.SignatureParameterType, false);
    }

    public override string ToString()
    {
        return $"{(IsClass ? "+" : "-")}{ReturnValue}{SelectorName}{(Parameters.Length > 2 ? ":" : "")} {string.Join(" ", Parameters.Skip(2).Select(p => p.ToString()))}";
    }

    public bool Matches(bool hasFirstArgument, string[] argumentsNames)
    {
        // first test parameters count
        bool hasFirstParameter = Parameters.Length > 2;
        // The first argument is positional, so its presence is checked apart from the named ones.
        if (hasFirstParameter != hasFirstArgument)
        {
            Console.WriteLine($"First argument mismatch {SelectorName}: hasFirstParameter={hasFirstParameter}, hasFirstArgument={hasFirstArgument}");
            return false;
        }

        int argumentsCount = argumentsNames.Length;
        // Names are held in a set, so this compares the number of distinct declared names with the
        // number supplied.
        if (ParametersNames.Count != argumentsCount)
        {
            Console.WriteLine($"Arguments count do not match for {SelectorName}: expected {argumentsCount}, got {ParametersNames.Count}");
            return false;
        }

        if (argumentsNames.Length == 0) // handled above via first
            return true;

        // Succeeds only if every supplied name is among the declared names, compared ignoring
        // case.
        bool fullMatch = argumentsNames.All(p => ParametersNames.Contains(p));
        if (!fullMatch)
            Console.WriteLine($"Full match test for {this} failed");
        return fullMatch;
    }

    public object[] GetOrderedArguments(params object[] namedArguments)
    {
        // Item 0 is the positional first argument; the rest go through EnumeratePairs, each pair's
        // first item cast to string as the name. ToDictionary throws on a repeated name, and the
        // case-sensitive lookup below throws KeyNotFoundException for any declared name not
        // supplied.
        var argumentsByName = namedArguments.Skip(1).EnumeratePairs().ToDictionary(p => (string)p.Item1, p => p.Item2);
        // Output follows the order of Parameters from index 3, so named values land at their
        // declared positions after the first argument.
        return namedArguments.Take(1).Concat(Parameters.Skip(3).Select(p => argumentsByName[p.ParameterName])).ToArray();
    }

    public object? Invoke(id id, object?[] parameters)
    {
        return Invoke(id, parameters, null);
    }

    public object? Invoke(id id, object?[] parameters, MsgSignature? signatureOverride)
    {
        // A caller-supplied signature replaces the stored one for this call only.
        var signature = signatureOverride ?? Signature;
        return Msg.Send(signature, id, Selector, parameters);
    }

}

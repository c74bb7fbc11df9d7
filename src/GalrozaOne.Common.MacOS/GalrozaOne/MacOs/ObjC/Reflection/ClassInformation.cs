/*
 * Holds a class's method descriptions both as a flat array and grouped by SelectorName, ignoring
 * case, so one lookup returns every method sharing that first keyword.
 */
using System.Reflection.Emit;

namespace GalrozaOne.MacOs.ObjC.Reflection;

class ClassInformation
{
    public MethodInformation[] Methods { get; }

    public IDictionary<string, IList<MethodInformation>> MethodsBySelector { get; }

    public ClassInformation(IEnumerable<MethodInformation> methods)
    {
        Methods = methods.ToArray();
        MethodsBySelector = Methods.GroupBy(m => m.SelectorName, StringComparer.OrdinalIgnoreCase)
                       .ToDictionary(g => g.Key, g => (IList<MethodInformation>)g.ToList(),
                           StringComparer.OrdinalIgnoreCase);
    }
}

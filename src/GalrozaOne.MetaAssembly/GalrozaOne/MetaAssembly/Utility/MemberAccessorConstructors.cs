using System.Reflection;

namespace GalrozaOne.MetaAssembly.Utility;

public partial class MemberAccessor
{
    /// <summary>
    /// Initializes an empty accessor, whose members are set afterwards (see <see cref="AddMember"/>).
    /// </summary>
    protected MemberAccessor()
    {
    }
}

public partial class MemberAccessor<TMember>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MemberAccessor{TMember}"/> class.
    /// </summary>
    /// <param name="memberInfo">Member to access.</param>
    /// <param name="compile">if set to <c>true</c>, get (only) is compiled.</param>
    public MemberAccessor(MemberInfo memberInfo, bool compile = false)
        : base(memberInfo, compile)
    {
    }
}

using System.Reflection;

namespace GalrozaOne.Utility
{
    public partial class MemberAccessor
    {
        /// <summary>
        /// Creates an accessor whose member is set afterwards.
        /// </summary>
        public MemberAccessor()
        {
        }
    }

    public partial class MemberAccessor<TMember>
    {
        public MemberAccessor()
        {
        }

        public MemberAccessor(MemberInfo memberInfo, bool compile = false)
            : base(memberInfo, compile)
        {
        }
    }
}

/*
 * Finds the ResourceManager of a resource class from a lambda naming one of its members, by taking
 * the member's declaring type from the expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using GalrozaOne.Utility;

namespace GalrozaOne.Localization
{
    public static class ResourceUtility
    {
        public static ResourceManager GetResourceManager(Expression<Func<object>> resourceExpression)
        {
            var memberInfo = resourceExpression.GetMemberInfo();
            return GetResourceManager(memberInfo);
        }

        private static ResourceManager GetResourceManager(MemberInfo memberInfo)
        {
            // Single throws unless exactly one member is named "ResourceManager"; its value is
            // read with a null target.
            var resourceManager = memberInfo.DeclaringType!.GetMember("ResourceManager").Single().GetMemberValue(null);
            return (ResourceManager)resourceManager!;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Class that points to "something" (field / property) of an object.
    /// </summary>
    /// <remarks>
    /// Uses fast method for .NET 3.5 and perhaps below
    /// http://stackoverflow.com/questions/321650/how-do-i-set-a-field-value-in-an-c-sharp-expression-tree
    /// or below
    /// http://stackoverflow.com/questions/20559168/how-can-i-create-a-compiled-getter-from-a-lambda
    /// </remarks>
    [DebuggerDisplay("Accessor for {" + nameof(Type) + "}.{" + nameof(MemberName) + "}")]
    public partial class MemberAccessor
    {
        /// <summary>
        /// When true, property getters are built as compiled expression trees instead of going
        /// through MethodInfo.Invoke; setters always use Invoke.
        /// </summary>
        private readonly bool compileAccessors;
        private Func<object?, object?>? getter;
        private Action<object?, object?>? setter;
        private Type? memberType;
        private string? memberName;
        private Attribute[]? getterAttributes;
        private Attribute[]? setterAttributes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberAccessor"/> class.
        /// </summary>
        /// <param name="memberInfo">The member info.</param>
        /// <param name="compile">if set to <c>true</c> [compile].</param>
        public MemberAccessor(MemberInfo memberInfo, bool compile = false)
        {
            compileAccessors = compile;
            Initialize(memberInfo);
        }

        /// <summary>
        /// Gets the type the accessor accesses for.
        /// </summary>
        /// <value>The type the accessor accesses for.</value>
        public Type Type => memberType!;
        /// <summary>
        /// A second member of a different type is refused, so an accessor merged from several
        /// members keeps one consistent type.
        /// </summary>
        void SetMemberType(Type value)
        {
            if (memberType != null && memberType != value)
                throw new InvalidOperationException("E0032: Type mismatch");
            memberType = value;
        }

        /// <summary>
        /// Gets the name of the member (name of field or method).
        /// </summary>
        /// <value>The name of the member.</value>
        public string MemberName => memberName!;
        void SetMemberName(string memberName)
        {
            this.memberName = memberName;
        }

        /// <summary>
        /// Gets the getter's attribute(s).
        /// </summary>
        /// <value>
        /// The getter's attribute(s).
        /// </value>
        public Attribute[] GetterAttributes => getterAttributes!;
        void SetGetterAttributes(Attribute[] value)
        {
            getterAttributes = value;
        }
        /// <summary>
        /// Gets the setter's attribute(s).
        /// </summary>
        /// <value>
        /// The setter's attribute(s).
        /// </value>
        public Attribute[] SetterAttributes => setterAttributes!;
        void SetSetterAttributes(Attribute[] value)
        {
            setterAttributes = value;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is set.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is set; otherwise, <c>false</c>.
        /// </value>
        public bool CanGet => getter != null;

        /// <summary>
        /// Gets a value indicating whether this instance is set.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is set; otherwise, <c>false</c>.
        /// </value>
        public bool CanSet => setter != null;

        /// <summary>
        /// Gets a value indicating whether this <see cref="MemberAccessor"/> can do get and set.
        /// </summary>
        /// <value>
        ///   <c>true</c> if can do get and set; otherwise, <c>false</c>.
        /// </value>
        public bool CanGetSet => CanGet && CanSet;

        /// <summary>
        /// Provides access to value in array-like manner.
        /// </summary>
        /// <value>
        /// The <see cref="System.Object"/>.
        /// </value>
        public object this[object instance]
        {
            get => GetValue(instance);
            set => SetValue(instance, value);
        }

        /// <summary>
        /// Sets the member.
        /// </summary>
        /// <param name="memberInfo">The member information.</param>
        private void Initialize(MemberInfo memberInfo)
        {
            // Members that are not a field, property or method leave the accessor empty: CanGet
            // and CanSet are false and GetValue fails on the null getter.
            if (!(memberInfo is FieldInfo fieldInfo))
            {
                if (!(memberInfo is PropertyInfo propertyInfo))
                {
                    if (!(memberInfo is MethodInfo methodInfo))
                        return;
                    SetMethodMember(methodInfo);
                }
                else
                    SetPropertyMember(propertyInfo);
            }
            else
                SetFieldMember(fieldInfo);
        }

        /// <summary>
        /// Sets the field member.
        /// </summary>
        /// <param name="fieldInfo">The field information.</param>
        private void SetFieldMember(FieldInfo fieldInfo)
        {
            getter = fieldInfo.GetValue;
            setter = fieldInfo.SetValue;
            SetMemberName(fieldInfo.Name);
            SetMemberType(fieldInfo.FieldType);
            // A field reads and writes through the same member, so getter and setter share one
            // attribute array.
            SetGetterAttributes(setterAttributes = fieldInfo.GetCustomAttributes(true).Cast<Attribute>().ToArray());
        }

        /// <summary>
        /// Sets the property member.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        private void SetPropertyMember(PropertyInfo propertyInfo)
        {
            var getterMethod = propertyInfo.GetGetMethod(true);
            if (getterMethod != null)
            {
                // The instance is cast with TypeAs, so an instance of another type becomes null
                // rather than throwing a cast error; a value-type result is boxed to object.
                if (compileAccessors)
                {
                    // http://www.codeproject.com/Articles/14593/How-to-implement-a-C-getter-only-with-Reflection
                    var instanceParameterExpression = Expression.Parameter(typeof(object), "i");
                    var getLambdaExpression = Expression.Lambda(
                        Expression.TypeAs(
                            Expression.Property(
                                getterMethod.IsStatic ? null : Expression.TypeAs(instanceParameterExpression, propertyInfo.DeclaringType!),
                                propertyInfo
                            ),
                            typeof(object)), instanceParameterExpression);
                    getter = (Func<object?, object?>)getLambdaExpression.Compile();
                }
                else
                {
                    getter = instance => getterMethod.Invoke(instance, null);
                }
                // Union removes duplicates, so an attribute present on both the property and its
                // get method appears once.
                SetGetterAttributes(propertyInfo.GetCustomAttributes(true).Cast<Attribute>().Union(getterMethod.GetCustomAttributes(true).Cast<Attribute>())
                    .ToArray());
            }
            // The setter is searched up the base types, so a property overridden with only a
            // getter still finds a setter declared lower in the hierarchy.
            var setterMethod = GetAnySetMethod(propertyInfo);
            if (setterMethod != null)
            {
                setter = (instance, value) => setterMethod.Invoke(instance, [value]);
                SetSetterAttributes(propertyInfo.GetCustomAttributes(true).Cast<Attribute>().Union(setterMethod.GetCustomAttributes(true).Cast<Attribute>())
                    .ToArray());
            }
            SetMemberName(propertyInfo.Name);
            SetMemberType(propertyInfo.PropertyType);
        }

        /// <summary>
        /// Sets the method member
        /// </summary>
        /// <param name="methodInfo">The method information.</param>
        private void SetMethodMember(MethodInfo methodInfo)
        {
            var parameterInfos = methodInfo.GetParameters();
            // Zero parameters make the method a getter and one parameter a setter; a pair such as
            // GetX and SetX can be merged into one accessor through AddMember.
            if (parameterInfos.Length == 0)
            {  // zero parameter: have a return value
                getter = instance => methodInfo.Invoke(instance, []);
                SetMemberType(methodInfo.ReturnType);
                SetGetterAttributes(methodInfo.GetCustomAttributes(true).Cast<Attribute>()
                    .ToArray());
            }
            else if (parameterInfos.Length == 1)
            {  // one parameter: no return value
                setter = (instance, value) => methodInfo.Invoke(instance, [value]);
                SetMemberType(parameterInfos[0].ParameterType);
                SetSetterAttributes(methodInfo.GetCustomAttributes(true).Cast<Attribute>()
                    .ToArray());
            }
            else
                throw new InvalidOperationException("E0101: Method not suitable as accessor/mutator");
        }

        /// <summary>
        /// Adds members. Note that only base class is copied (no accessor).
        /// </summary>
        /// <param name="memberInfo">The member information.</param>
        public virtual MemberAccessor AddMember(MemberInfo memberInfo)
        {
            // Relies on a parameterless constructor, which is in the other part of this partial
            // class.
            var newMemberAccessor = new MemberAccessor();
            SetMember(newMemberAccessor, memberInfo);
            return newMemberAccessor;
        }

        /// <summary>
        /// The existing state is copied first and the new member is applied on top, so a getter
        /// from one member and a setter from another end up in one accessor; a type mismatch
        /// throws.
        /// </summary>
        protected void SetMember(MemberAccessor memberAccessor, MemberInfo memberInfo)
        {
            memberAccessor.SetMemberType(Type);
            memberAccessor.getter = getter;
            memberAccessor.setter = setter;
            memberAccessor.SetGetterAttributes(GetterAttributes);
            memberAccessor.SetSetterAttributes(SetterAttributes);
            memberAccessor.SetMemberName(MemberName);
            memberAccessor.Initialize(memberInfo);
        }

        /// <summary>
        /// Gets value (object version).
        /// </summary>
        /// <param name="instance">Instance to be modified. If instance is a Type, then it is a static member.</param>
        /// <returns></returns>
        public object? GetValue(object? instance)
        {
            // Throws NullReferenceException when the member has no getter, e.g. a one-parameter
            // method.
            return getter!(instance);
        }

        /// <summary>
        /// Sets value (object version).
        /// </summary>
        /// <param name="instance">Instance to be modified. If instance is a Type, then it is a static member.</param>
        /// <param name="value">The new value.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public void SetValue(object? instance, object? value)
        {
            if (setter != null)
            {
                setter(instance, value);
                return;
            }

            // Without a setter, a collection member is filled in place: the current collection is
            // read, cleared, and every item of value is added in order. Needs a getter and public
            // Clear and Add methods on the member type, otherwise it throws.
            var clear = Type.GetMethod(nameof(ICollection<int>.Clear));
            var add = Type.GetMethod(nameof(ICollection<int>.Add));
            if (clear == null || add == null)
                throw new InvalidOperationException();
            var instanceArray = GetValue(instance);
            clear.Invoke(instanceArray, Array.Empty<object>());
            // A null value throws here, after the collection was already cleared.
            foreach (var o in (IEnumerable)value!)
                add.Invoke(instanceArray, [o]);
        }

        /// <summary>
        /// Collects all accessors.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="selectId">The select identifier.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <param name="compile">if set to <c>true</c> [compile].</param>
        /// <returns></returns>
        public static IDictionary<TKey, MemberAccessor>
            Collect<TKey>(Type type,
                Func<ICustomAttributeProvider, TKey> selectId,
                BindingFlags bindingFlags, bool compile = false)
        {
            // A null identifier skips the member, so only members the selector recognises are
            // collected.
            return CollectMembers<TKey, MemberAccessor>(type, mi =>
            {
                var id = selectId(mi);
                if (id == null)
                    return null;
                return Tuple.Create(id, new MemberAccessor(mi, compile));
            }, bindingFlags);
        }

        /// <summary>
        /// Collects all the members with a given selector.
        /// </summary>
        /// <typeparam name="TKey">The type of the t key.</typeparam>
        /// <typeparam name="TMemberAccessor">The type of the t accessor.</typeparam>
        /// <param name="type">The type.</param>
        /// <param name="selectId">The select identifier.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <returns></returns>
        public static ImmutableDictionary<TKey, TMemberAccessor>
            CollectMembers<TKey, TMemberAccessor>(Type type, Func<MemberInfo, Tuple<TKey, TMemberAccessor>?> selectId,
                BindingFlags bindingFlags) where TMemberAccessor : MemberAccessor
        {
            Dictionary<TKey, TMemberAccessor> members = new Dictionary<TKey, TMemberAccessor>();
            foreach (var mi in type.GetMembers(bindingFlags))
            {
                var memberAccessorInfo = selectId(mi);
                if (memberAccessorInfo == null)
                    continue;
                // Members sharing one key are merged into a single accessor; the later member is
                // layered over the earlier one, e.g. a getter method and a setter method with the
                // same attribute id.
                if (members.TryGetValue(memberAccessorInfo.Item1, out var existingMemberAccessor))
                    members[memberAccessorInfo.Item1] = (TMemberAccessor)existingMemberAccessor.AddMember(mi);
                else
                    members[memberAccessorInfo.Item1] = memberAccessorInfo.Item2;
            }
            // Returns an immutable copy, so callers cannot alter the collected set.
            return members.ToImmutableDictionary();
        }

        /// <summary>
        /// Gets the any set method, possibly in base type.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        /// <returns></returns>
        public static MethodInfo? GetAnySetMethod(PropertyInfo propertyInfo)
        {
            for (var type = propertyInfo.DeclaringType; type != null; type = type.BaseType)
            {
                var typePropertyInfo = type.GetProperty(propertyInfo.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (typePropertyInfo != null)
                    if (typePropertyInfo.GetSetMethod(true) is { } setterMethod)
                        return setterMethod;
            }
            return null;
        }

        public static MemberAccessor? TryCreate(Type t, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty)
        {
            var members = t.GetMember(memberName, bindingFlags);
            // Zero matches or an ambiguous name (several overloads) give null rather than an
            // exception.
            if (members.Length == 1)
                return new MemberAccessor(members[0]);
            return null;
        }

        public static MemberAccessor? TryCreate(object o, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty)
        {
            return TryCreate(o.GetType(), memberName, bindingFlags);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GalrozaOne.MetaAssembly.Utility;

/// <summary>
/// Field or property accessor.
/// </summary>
[DebuggerDisplay("Accessor for {Type}.{MemberName}")]
public partial class MemberAccessor
{
    /// <summary>
    /// Only the property getter reads this flag; fields, setters and methods always go through
    /// reflection.
    /// </summary>
    private readonly bool _compile;
    private Func<object, object>? _getter;
    private Action<object, object>? _setter;
    private Type? _type;
    private string? _memberName;
    private Attribute[]? _getAttributes;
    private Attribute[]? _setAttributes;

    /// <summary>
    /// Initializes a new instance of the <see cref="MemberAccessor"/> class.
    /// </summary>
    /// <param name="memberInfo">Member to access.</param>
    /// <param name="compile">if set to <c>true</c>, get (only) is compiled.</param>
    public MemberAccessor(MemberInfo memberInfo, bool compile = false)
    {
        _compile = compile;
        SetMemberInfo(memberInfo);
    }

    /// <summary>
    /// Gets the member <see cref="Type"/>
    /// </summary>
    /// <value>
    /// The type of the member.
    /// </value>
    public Type? Type => _type;

    /// <summary>
    /// A second call may only confirm the type already set, so AddMember can pair members of one
    /// type only; a different type throws E0032.
    /// </summary>
    private void SetType(Type type)
    {
        if (_type != null && _type != type)
            throw new InvalidOperationException("E0032: Type mismatch");
        _type = type;
    }

    /// <summary>
    /// Gets the name of the member.
    /// </summary>
    /// <value>
    /// The name of the member.
    /// </value>
    public string? MemberName => _memberName;

    private void SetMemberName(string memberName) => _memberName = memberName;

    /// <summary>
    /// Gets the getter attributes.
    /// </summary>
    /// <value>
    /// The getter attributes.
    /// </value>
    public Attribute[]? GetterAttributes => _getAttributes;

    private void SetGetterAttributes(Attribute[] getterAttributes) => _getAttributes = getterAttributes;

    /// <summary>
    /// Gets the setter attributes.
    /// </summary>
    /// <value>
    /// The setter attributes.
    /// </value>
    public Attribute[]? SetterAttributes => _setAttributes;

    private void SetSetterAttributes(Attribute[] setterAttributes) => _setAttributes = setterAttributes;

    /// <summary>
    /// Gets a value indicating whether this instance can get.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can get; otherwise, <c>false</c>.
    /// </value>
    public bool CanGet => _getter != null;

    /// <summary>
    /// Gets a value indicating whether this instance can set.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can set; otherwise, <c>false</c>.
    /// </value>
    public bool CanSet => _setter != null;

    /// <summary>
    /// Gets a value indicating whether this instance can get & set.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance can get & set; otherwise, <c>false</c>.
    /// </value>
    public bool CanGetSet => CanGet && CanSet;

    /// <summary>
    /// Item accessor.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <returns>member value</returns>
    public object this[object instance] { get => this.GetValue(instance)!; set => SetValue(instance, value); }

    /// <summary>
    /// Fills whichever of getter and setter the member supports and leaves the other as it was,
    /// which is how AddMember keeps one side from an earlier member. An event or nested type sets
    /// nothing and returns quietly.
    /// </summary>
    private void SetMemberInfo(MemberInfo member)
    {
        // direct copy
        if (member is FieldInfo field)
        {
            // Fields share one attribute array for get and set, since there is no separate
            // accessor method to carry attributes.
            _getter = field.GetValue!;
            _setter = field.SetValue;
            SetMemberName(field.Name);
            SetType(field.FieldType);
            var attributes = field.GetCustomAttributes(true).Cast<Attribute>().ToArray();
            SetSetterAttributes(attributes);
            SetGetterAttributes(attributes);
            return;
        }

        if (member is PropertyInfo property)
        {
            var getMethod = property.GetGetMethod(true);
            if (getMethod != null)
            {
                if (_compile)
                {
                    // helper types to use expression (non-static members)
                    var instanceParameter = Expression.Parameter(typeof(object), "i");
                    // TypeAs gives null for an instance of another type, so the compiled getter
                    // then throws a NullReferenceException rather than an invalid cast exception.
                    var instanceAs = Expression.TypeAs(instanceParameter, property.DeclaringType!);
                    // to get value
                    var getProperty = getMethod.IsStatic ? Expression.Property(null, property) : Expression.Property(instanceAs, property);
                    // Boxes value-type properties so one Func<object, object> shape serves every
                    // property type.
                    var convertToObject = Expression.TypeAs(getProperty, typeof(object));
                    var lambda = Expression.Lambda(convertToObject, instanceParameter);
                    _getter = (Func<object, object>)lambda.Compile();
                }
                else
                {
                    _getter = instance => getMethod.Invoke(instance, [])!;
                }

                // Union drops attributes that are equal on both the property and its get method,
                // so each appears once.
                SetGetterAttributes(property.GetCustomAttributes(true).Cast<Attribute>().Union(getMethod.GetCustomAttributes(true).Cast<Attribute>()).ToArray());
            }

            // Searches base types as well, so a setter declared only on a base declaration of the
            // property is still found.
            var setMethod = GetAnySetMethod(property);
            if (setMethod != null)
            {
                _setter = (instance, value) => setMethod.Invoke(instance, [value]);
                SetSetterAttributes(property.GetCustomAttributes(true).Cast<Attribute>().Union(setMethod.GetCustomAttributes(true).Cast<Attribute>()).ToArray());
            }

            SetMemberName(property.Name);
            SetType(property.PropertyType);
            return;
        }

        // Methods are accepted so that a getter and a setter can be named by attribute on plain
        // methods: no parameters means getter, one means setter.
        if (member is not MethodInfo method)
            return;

        var parameters = method.GetParameters();
        if (parameters.Length == 0)
        {
            _getter = instance => method.Invoke(instance, [])!;
            SetType(method.ReturnType);
            SetGetterAttributes(method.GetCustomAttributes(true).Cast<Attribute>().ToArray());
            return;
        }

        if (parameters.Length == 1)
        {
            _setter = (instance, value) => method.Invoke(instance, [value]);
            SetType(parameters[0].ParameterType);
            SetSetterAttributes(method.GetCustomAttributes(true).Cast<Attribute>().ToArray());
            return;
        }

        // Two or more parameters fit neither role.
        throw new InvalidOperationException("E0101: Method not suitable as accessor/mutator");
    }

    /// <summary>
    /// Adds the member.
    /// Used for multiple members in the same object (specifying Get on one, Set on another one)
    /// </summary>
    /// <param name="memberInfo">The member to add..</param>
    /// <returns>New accessor</returns>
    public virtual MemberAccessor AddMember(MemberInfo memberInfo)
    {
        // A copy is built so the accessor already stored under the key stays unchanged; the caller
        // replaces it with the result.
        var newAccessor = new MemberAccessor();
        SetMember(newAccessor, memberInfo);
        return newAccessor;
    }

    /// <summary>
    /// Sets the member for a new accessor.
    /// </summary>
    /// <param name="memberAccessor">The new accessor.</param>
    /// <param name="memberInfo">The member to add.</param>
    protected void SetMember(MemberAccessor memberAccessor, MemberInfo memberInfo)
    {
        // Copy the earlier member's state first, then let SetMemberInfo overwrite only the side
        // the new member supplies; SetType throws if the two member types differ.
        memberAccessor.SetType(Type!);
        memberAccessor._getter = _getter;
        memberAccessor._setter = _setter;
        memberAccessor.SetGetterAttributes(GetterAttributes!);
        memberAccessor.SetSetterAttributes(SetterAttributes!);
        memberAccessor.SetMemberName(MemberName!);
        memberAccessor.SetMemberInfo(memberInfo);
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <param name="instance">if not specified, static value is returned.</param>
    /// <returns>value</returns>
    public object? GetValue(object? instance) => _getter!(instance!);

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="instance">The instance; if not specified, static value is set.</param>
    /// <param name="value">The value.</param>
    public void SetValue(object? instance, object? value)
    {
        // Without a setter, a collection member is refilled in place: cleared, then each item of
        // value is added. This needs public Clear and Add methods found by name, and a getter;
        // value must be enumerable.
        if (_setter == null)
        {
            // GetMethod by name alone throws AmbiguousMatchException if the type has several
            // public overloads of Clear or Add.
            var clear = Type!.GetMethod("Clear");
            var add = Type.GetMethod("Add");
            if (clear == null || add == null)
                throw new InvalidOperationException();
            var collection = _getter!(instance!);
            clear.Invoke(collection, []);
            foreach(var item in (IEnumerable)value!)
                add.Invoke(collection, [item]);
        }
        else
            _setter(instance!, value!);
    }

    /// <summary>
    /// Collects members' accessors.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <param name="type">The type.</param>
    /// <param name="selectId">The select identifier.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <param name="compile">if set to <c>true</c> [compile].</param>
    /// <returns></returns>
    public static IDictionary<TKey, MemberAccessor> Collect<TKey>(Type type,
        Func<ICustomAttributeProvider, TKey?> selectId,
        BindingFlags bindingFlags,
        bool compile = false) where TKey : notnull =>
        CollectMembers<TKey, MemberAccessor>(type, o =>
        {
            // A null id leaves the member out of the result.
            var id = selectId(o);
            if (id == null)
                return null;
            // The accessor is built even when a key already exists, but CollectMembers then
            // discards it and merges the member into the existing entry instead.
            return Tuple.Create(id, new MemberAccessor(o, compile));
        }, bindingFlags);

    /// <summary>
    /// Collect accessor for members.
    /// </summary>
    /// <typeparam name="TKey">The type of identifier.</typeparam>
    /// <typeparam name="TMemberAccessor">The type of accessor.</typeparam>
    /// <param name="type">The type.</param>
    /// <param name="selectId">The identifier selector.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <returns></returns>
    public static IDictionary<TKey, TMemberAccessor> CollectMembers<TKey, TMemberAccessor>(Type type,
        Func<MemberInfo, Tuple<TKey, TMemberAccessor>?> selectId,
        BindingFlags bindingFlags) where TKey : notnull where TMemberAccessor : MemberAccessor
    {
        // Members sharing a key are merged: for example a getter method and a setter method both
        // tagged "Count" end up as one accessor under "Count".
        var accessors = new Dictionary<TKey, TMemberAccessor>();
        foreach (var member in type.GetMembers(bindingFlags))
        {
            var tag = selectId(member);
            if (tag == null)
                continue;
            if (accessors.TryGetValue(tag.Item1, out var existing))
                accessors[tag.Item1] = (TMemberAccessor)existing.AddMember(member);
            else
                accessors[tag.Item1] = tag.Item2;
        }

        return accessors;
    }

    /// <summary>
    /// Collects the name of the by.
    /// </summary>
    /// <typeparam name="TAttribute">The type of the attribute.</typeparam>
    /// <param name="type">The type.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    /// <returns></returns>
    public static IDictionary<string, MemberAccessor> CollectByName<TAttribute>(Type type, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        where TAttribute : Attribute, INamingAttribute => Collect<string>(type, o => GetName(o, typeof(TAttribute)), bindingFlags);

    /// <summary>
    /// Only one naming attribute is allowed per member; SingleOrDefault throws if there are
    /// several. An attribute without a name falls back to the property or field name, and a tagged
    /// method without one is skipped.
    /// </summary>
    private static string? GetName(ICustomAttributeProvider o, Type t)
    {
        var attribute = o.GetCustomAttributes(t, inherit: true).SingleOrDefault();
        if (attribute == null)
            return null;
        var namingAttribute = (INamingAttribute)attribute;
        var name = namingAttribute.Name;
        if (name != null)
            return name;
        if (o is PropertyInfo property)
            return property.Name;
        if (o is FieldInfo field)
            return field.Name;
        return null;
    }

    /// <summary>
    /// Gets the first setter of a property, in its hierarchy.
    /// </summary>
    /// <param name="propertyInfo">The property information.</param>
    /// <returns>first setter, or null if the property has no public or private setter</returns>
    /// <remarks>This method should be used instead of propertyInfo.GetSetMethod(true), that would return a setter even for a get/protected set</remarks>
    public static MethodInfo? GetAnySetMethod(PropertyInfo propertyInfo)
    {
        // Walks up from the declaring type, because a property that overrides only the getter has
        // no set method of its own even when a base declares one.
        var type = propertyInfo.DeclaringType;
        while(type != null)
        {
            var property = type.GetProperty(propertyInfo.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if(property != null)
            {
                var setMethod = property.GetSetMethod(true);
                if (setMethod != null)
                    return setMethod;
            }

            type = type.BaseType;
        }

        return null;
    }

    /// <summary>
    /// Tries to create a <see cref="MemberAccessor"/>
    /// </summary>
    /// <param name="t">The type.</param>
    /// <param name="memberName">Name of the property.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    public static MemberAccessor? TryCreate(Type t, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.SetField | BindingFlags.SetProperty)
    {
        // Zero matches or several overloads give null instead of an accessor.
        var members = t.GetMember(memberName, bindingFlags);
        // Never compiled here; the reflection getter is used.
        if (members.Length == 1)
            return new MemberAccessor(members[0]);
        return null;
    }

    /// <summary>
    /// Tries to create a <see cref="MemberAccessor"/>
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="memberName">Name of the target.</param>
    /// <param name="bindingFlags">The binding flags.</param>
    public static MemberAccessor? TryCreate(object o, string memberName, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.SetField | BindingFlags.SetProperty) => TryCreate(o.GetType(), memberName, bindingFlags);

    /// <summary>
    /// Reads a value using an accessor.
    /// An accessor is then created, to be reused next time.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="memberName">Name of the target.</param>
    /// <param name="accessor">The accessor.</param>
    /// <returns>value</returns>
    public static object? GetValue(object o, string memberName, ref MemberAccessor? accessor) => (accessor ??= TryCreate(o, memberName)!).GetValue(o);

    /// <summary>
    /// Reads a value using an accessor.
    /// An accessor is then created, to be reused next time.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="memberName">Name of the target.</param>
    /// <param name="accessor">The accessor.</param>
    /// <returns>value</returns>
    public static TMember GetValue<TMember>(object o, string memberName, ref MemberAccessor<TMember>? accessor) => (accessor ??= MemberAccessor<TMember>.TryCreate(o, memberName)!).GetValue(o);
}

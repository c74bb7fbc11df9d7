/*
 * Keeps a member and an attribute fixed at construction and exposes them through getters. Equality
 * and hashing both cover the two fields, so pairs built from equal components collapse to one
 * entry in a set or dictionary.
 */
using System.Diagnostics;
#pragma warning disable CS8618, CS8602

/// <summary>
/// Immutable member and attribute pair with value equality over both components.
/// </summary>
sealed class MemberAttributePair<TMember,TAttribute>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TMember member;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TAttribute attribute;
    [DebuggerHidden]
    public MemberAttributePair(TMember member, TAttribute attribute){this.member=member;this.attribute=attribute;}
    public TMember GetMember() {return member;}
    public TAttribute GetAttribute() {return attribute;}
    /// <summary>
    /// Null, or any object that is not this exact instantiation, casts to null and compares
    /// unequal. The member is checked before the attribute.
    /// </summary>
    [DebuggerHidden]
    public override bool Equals(object obj){MemberAttributePair<TMember,TAttribute>other=obj as MemberAttributePair<TMember,TAttribute>;if(this==other){return true;}if(other!=null&&System.Collections.Generic.EqualityComparer<TMember>.Default.Equals(member,other.member)){return System.Collections.Generic.EqualityComparer<TAttribute>.Default.Equals(attribute,other.attribute);}return false;}
    [DebuggerHidden]
    public override int GetHashCode(){return (1747100228+System.Collections.Generic.EqualityComparer<TMember>.Default.GetHashCode(member))*-1521134295+System.Collections.Generic.EqualityComparer<TAttribute>.Default.GetHashCode(attribute);}
    /// <summary>
    /// A null member or attribute prints as empty text, and the doubled braces print literal
    /// braces.
    /// </summary>
    [DebuggerHidden]
    public override string ToString(){System.IFormatProvider provider=null;return string.Format(provider,"{{ member = {0}, attribute = {1} }}",member!=null?member.ToString():null,attribute!=null?attribute.ToString():null);}
}

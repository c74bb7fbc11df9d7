/*
 * Holds two values fixed in the constructor and read through the getters. Equals, GetHashCode and
 * ToString all read the same two fields, so equal pairs get equal hashes and can serve as keys in
 * hashed collections.
 */
using System.Diagnostics;
#pragma warning disable CS8618, CS8602

/// <summary>
/// Immutable pair compared by value: equal when both components are equal under their default
/// comparers.
/// </summary>
sealed class AttributeDataPair<TAttribute,TWebAttributeData>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TAttribute attribute;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TWebAttributeData webAttributeData;
    [DebuggerHidden]
    public AttributeDataPair(TAttribute attribute, TWebAttributeData webAttributeData){this.attribute=attribute;this.webAttributeData=webAttributeData;}
    public TAttribute GetAttribute() {return attribute;}
    public TWebAttributeData GetWebAttributeData() {return webAttributeData;}
    /// <summary>
    /// The as-cast yields null for null or any other type, including a pair with different type
    /// arguments, so those compare unequal. The same reference returns true at once, and two null
    /// components count as equal.
    /// </summary>
    [DebuggerHidden]
    public override bool Equals(object obj){AttributeDataPair<TAttribute,TWebAttributeData>other=obj as AttributeDataPair<TAttribute,TWebAttributeData>;if(this==other){return true;}if(other!=null&&System.Collections.Generic.EqualityComparer<TAttribute>.Default.Equals(attribute,other.attribute)){return System.Collections.Generic.EqualityComparer<TWebAttributeData>.Default.Equals(webAttributeData,other.webAttributeData);}return false;}
    /// <summary>
    /// Folds in the attribute first and the data second, so swapping components generally changes
    /// the hash.
    /// </summary>
    [DebuggerHidden]
    public override int GetHashCode(){return (350191812+System.Collections.Generic.EqualityComparer<TAttribute>.Default.GetHashCode(attribute))*-1521134295+System.Collections.Generic.EqualityComparer<TWebAttributeData>.Default.GetHashCode(webAttributeData);}
    /// <summary>
    /// Doubled braces print literal braces, and a null component prints as empty text.
    /// </summary>
    [DebuggerHidden]
    public override string ToString(){System.IFormatProvider provider=null;return string.Format(provider,"{{ Attribute = {0}, WebAttributeData = {1} }}",attribute!=null?attribute.ToString():null,webAttributeData!=null?webAttributeData.ToString():null);}
}

/*
 * Bridges C# and Objective-C strings through UTF-8 in both directions, and its implicit
 * conversions let wrapper methods accept and return plain strings.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSString : NSObject
    {
        public NSString(ObjC.id str) : base(str) { }

        [ExternObjC]
        public static NSString StringWithUTF8String(string str) => default;

        [ExternObjC]
        public string UTF8String() => default;
        
        public override string ToString() => UTF8String();

        public static implicit operator NSString(string str) => StringWithUTF8String(str);

        /// <summary>
        /// A null NSString reference throws NullReferenceException here.
        /// </summary>
        public static implicit operator string(NSString str) => str.ToString();
    }
}

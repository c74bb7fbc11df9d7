/*
 * Wraps a dictionary; Dictionary is sent to the class object and its result comes back wrapped.
 */
using GalrozaOne.MacOs.Aspect;
namespace GalrozaOne.MacOs.Foundation
{
    public class NSDictionary : NSObject
    {
        public NSDictionary(ObjC.id id) : base(id) { }
        
        [ExternObjC]
        public static NSDictionary Dictionary() => default;
    }
}

/*
 * Base wrapper holding a read-only Objective-C object id; IsNil treats both a null wrapper and a
 * nil id as absent.
 */
namespace GalrozaOne.MacOs.Foundation
{
    public class NSObject : ObjC.IID
    {
        public ObjC.id ID { get; }

        public NSObject(ObjC.id id) => ID = id;
    }
    
    public static class NSObjectExtension
    {
        public static bool IsNil(this NSObject obj) => obj is null || obj.ID == ObjC.id.nil;
    }
}

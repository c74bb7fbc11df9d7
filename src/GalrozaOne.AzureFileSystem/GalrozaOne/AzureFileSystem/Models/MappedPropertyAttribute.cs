/*
 * Property advice that sends each get or set of the marked property to the target MappedObject's
 * GetProperty or SetProperty under the given name, so targets must be MappedObjects.
 */
using GalrozaOne.MrAdvice.Advice;

namespace GalrozaOne.AzureFileSystem.Models;

[AttributeUsage(AttributeTargets.Property)]
public class MappedPropertyAttribute(string propertyName) : Attribute, IPropertyAdvice
{
    public void Advise(PropertyAdviceContext context)
    {
        var mappedObject = (MappedObject)context.Target;
        if (context.IsGetter)
            context.ReturnValue = mappedObject.GetProperty(propertyName, context.TargetProperty.PropertyType);
        else
            mappedObject.SetProperty(propertyName, context.Value);
    }
}

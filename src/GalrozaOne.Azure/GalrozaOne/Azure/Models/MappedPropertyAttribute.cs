/*
 * Property advice that swaps an auto-property's backing field for the target MappedObject's
 * storage, keyed by the name passed to the constructor.
 */
using GalrozaOne.MrAdvice.Advice;
using System;

namespace GalrozaOne.Azure.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MappedPropertyAttribute: Attribute, IPropertyAdvice
    {
        private readonly string propertyName;

        public MappedPropertyAttribute(string propertyName)
        {
            this.propertyName=propertyName;
        }

        public void Advise(PropertyAdviceContext context)
        {
            // The cast fails if the attribute is placed on a property of a class not derived from
            // MappedObject.
            var model = (MappedObject)context.Target;
            // The getter passes the property's declared type so GetProperty can return a value of
            // that type.
            if (context.IsGetter)
                context.ReturnValue = model.GetProperty(propertyName, context.TargetProperty.PropertyType);
            else
                model.SetProperty(propertyName, context.Value);
        }
    }
}

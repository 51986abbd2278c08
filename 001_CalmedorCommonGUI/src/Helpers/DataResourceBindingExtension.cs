/*
 * Supplies a XAML property value from a DataResource and keeps pushing that resource's later
 * changes into the same property. ProvideValue records the target object and property, and returns
 * either the resource's current BindingTarget or a placeholder. The Changed handler, wired up in
 * the DataResource setter, writes each new BindingTarget into the recorded property after a type
 * conversion. DataResource must be set before ProvideValue runs, because ProvideValue reads it
 * without a null check.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Calmedor.Common.GUI.Helpers
{
    public class DataResourceBindingExtension : MarkupExtension
    {
        /// <summary>
        /// The target and targetProperty fields are filled by ProvideValue and read by
        /// value_Changed; a change raised before ProvideValue finds them null and writes nothing.
        /// </summary>
        private object target;
        private object targetProperty;
        private DataResource _dataResource;

        public DataResource DataResource
        {
            get { return _dataResource; }
            set
            {
                // Skipping the same instance avoids subscribing twice; unhooking the old resource
                // first means only the current one can update the target.
                if (_dataResource == value)
                    return;

                if (_dataResource != null)
                    _dataResource.Changed -= new EventHandler(value_Changed);

                _dataResource = value;

                if (_dataResource != null)
                    _dataResource.Changed += new EventHandler(value_Changed);
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            target = service.TargetObject;
            targetProperty = service.TargetProperty;

            // Without a BindingTarget, a CLR property gets a new instance of its type, such as 0
            // for int. If that type has no parameterless constructor, the property falls through
            // to null. A dependency property keeps the value it already holds.
            if (this.DataResource.BindingTarget == null)
            {
                if (targetProperty != null)
                {
                    PropertyInfo propertyInfo = targetProperty as PropertyInfo;
                    if (propertyInfo != null)
                    {
                        try
                        {
                            return Activator.CreateInstance(propertyInfo.PropertyType);
                        }
                        catch (MissingMethodException)
                        {
                        }
                    }
                    
                    DependencyProperty dependencyProperty = targetProperty as DependencyProperty;
                    if (dependencyProperty != null)
                        return ((DependencyObject)target).GetValue(dependencyProperty);
                }
            }
            
            return this.DataResource.BindingTarget;
        }

        private void value_Changed(object sender, EventArgs e)
        {
            DataResource dataResource = (DataResource)sender;

            // CLR properties are written by reflection with no index arguments; dependency
            // properties go through SetValue below.
            if (targetProperty is PropertyInfo)
            {
                ((PropertyInfo)targetProperty).SetValue(target, ChangeType(dataResource.BindingTarget, ((PropertyInfo)targetProperty).PropertyType), null);
                return;
            }
            
            DependencyProperty property = targetProperty as DependencyProperty;

            if (property != null)
            {
                DependencyObject targetDependencyObject = (DependencyObject)target;
                object value = ChangeType(dataResource.BindingTarget, property.PropertyType);
                targetDependencyObject.SetValue(property, value);
            }
        }

        /// <summary>
        /// Only InvalidCastException makes the conversion fall back to the unconverted value. For
        /// example, "12" converts to the int 12, while "abc" to int raises FormatException, which
        /// propagates.
        /// </summary>
        private object ChangeType(object str, Type toType)
        {
            object result = str;

            try
            {
                result = System.Convert.ChangeType(str, toType);
            }
            catch (InvalidCastException)
            {
            }

            return result;
        }
    }
}

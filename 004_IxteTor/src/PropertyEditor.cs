/*
 * Opens the design-time UITypeEditor registered for the type of one named property and writes the
 * edited value back onto the target object. Edit finds the property descriptor by name and asks
 * TypeDescriptor for the editor of that type. It then calls EditValue with a nested context and
 * with this object as service provider. Editors can get only IWindowsFormsEditorService from
 * GetService, and dialogs they request are shown modally. The nested context forwards its service
 * lookups to the outer object, so its change notifications are never raised.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace IxteTor
{
    public class PropertyEditor : IWindowsFormsEditorService, IServiceProvider 
    {
        public PropertyEditor(object model, string propertyName)
        {
            this.model = model;
            this.propertyName = propertyName;

        }

        public void Edit()
        {
            PropertyDescriptor propDescriptor = TypeDescriptor.GetProperties(model)[propertyName];
            UITypeEditor editor = (UITypeEditor) TypeDescriptor.GetEditor(propDescriptor.PropertyType, 
								  typeof(UITypeEditor));
            object value = editor.EditValue (new TypeDescriptorContextImpl(this, propDescriptor), this, 
                                            propDescriptor.GetValue(model));
            // The returned value is stored even when it equals the old one.
            propDescriptor.SetValue(model, value);
        }

        #region IWindowsFormsEditorService Members

	public void DropDownControl(Control control) 
	{
	    
	}

	public void CloseDropDown() 
	{
	}

	public DialogResult ShowDialog(Form dialog) 
	{
	    // Shown modally with no owner window, and the result goes back to the editor.
	    return dialog.ShowDialog();
	}

        #endregion

        #region IServiceProvider Members

	public object GetService(Type serviceType) 
	{
	    // Every other service type, including IComponentChangeService, gets null.
	    if (serviceType == typeof(IWindowsFormsEditorService))
		return this;
	    
	    return null;
	}

        #endregion

        /// <summary>
        /// Context handed to the editor: it exposes the property descriptor but reports no
        /// container and no instance.
        /// </summary>
        private class TypeDescriptorContextImpl : ITypeDescriptorContext, IServiceProvider
        {
            PropertyEditor propEditor;
            PropertyDescriptor propDescriptor;

            public TypeDescriptorContextImpl(PropertyEditor propEditor, PropertyDescriptor propDescriptor)
            {
                this.propEditor = propEditor;
                this.propDescriptor = propDescriptor;
            }

            private IComponentChangeService ComponentChangeService
            {
                get
                {
                    return (IComponentChangeService) GetService(typeof(IComponentChangeService));
                }
            }

            #region ITypeDescriptorContext Members and IServiceProvider members

            public object GetService(Type serviceType)
            {
                return propEditor.GetService(serviceType);
            }

		IContainer ITypeDescriptorContext.Container
		{
		    get
		    {
			return null;
		    }
		}

		public object Instance
		{
		    get
		    {
			return null;
		    }
		}

		public PropertyDescriptor PropertyDescriptor
		{
		    get
		    {
			return propDescriptor;
		    }
		}

		void ITypeDescriptorContext.OnComponentChanged()
		{
		    if (ComponentChangeService != null)
			ComponentChangeService.OnComponentChanged(Instance, PropertyDescriptor, null, null);
		}

		bool ITypeDescriptorContext.OnComponentChanging()
		{
		    if (ComponentChangeService != null)
		    {
			try
			{
			    ComponentChangeService.OnComponentChanging(Instance, PropertyDescriptor);
			}
			catch (CheckoutException chkException)
			{
			    // A cancelled checkout becomes false, telling the editor not to change the value,
			    // and other checkout failures propagate.
			    if (chkException == CheckoutException.Canceled)
				return false;
			    
			    throw chkException;
			}
		    }

		    return true;
		}

            #endregion
        } // private class

        /// <summary>
        /// Both are fixed at construction, so Edit can be called again for the same property.
        /// </summary>
        private object model;
        private string propertyName;

    } // class PropertyEditor
} // namespace

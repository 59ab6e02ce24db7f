/*
 * Records a property's old and new value on one object and replays them through reflection: Undo
 * sets the old value and Redo sets the new one. An optional index targets an indexed property, and
 * ToString gives one readable line with RTF text shortened.
 */
#region Using Directives

using System.Reflection;

#endregion

namespace IxteTor.Change
{
    #region PropertyChange

    public class PropertyChange : IChange
    {
        #region Construction and ToString

        #region Construction

        /// <summary>
        /// Passes noIndex, which makes SetProperty call the plain setter.
        /// </summary>
        public PropertyChange(
            object objectWithProperty, System.Type type, string propertyName, object oldValue, object newValue)
            : this(objectWithProperty, type, propertyName, noIndex, oldValue, newValue)
        {
        }
        public PropertyChange(
            object objectWithProperty, System.Type type, string propertyName, int index, object oldValue, object newValue)
        {
            this.objectWithProperty = objectWithProperty;
            this.type = type;
            this.propertyName = propertyName;
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.index = index;
        }

        #endregion Construction

        #region ToString

        public override string ToString()
        {
            string retVal =string.Format(
                "PropertyChange: objectWithProperty({0}), type({1}), propertyName({2}), index({3}), oldValue({4}), newValue({5})",
                objectWithProperty, type, propertyName, index, 
                CleanUpRtf(oldValue), CleanUpRtf(newValue));
            // Braces in the output appear as brackets; for example, a value of {x} prints as [x].
            retVal = retVal.Replace("{", "[");
            retVal = retVal.Replace("}", "]");
            return retVal;
        }
        private object CleanUpRtf(object value)
        {
            object retVal = value;
            // A string starting with {\rtf is shown as the words RTF string instead of its full
            // text.
            if (value != null && value is string && value.ToString().StartsWith("{\\rtf"))
            {
                retVal = "RTF string";
            }
            return retVal;
        }

        #endregion ToString

        #endregion Construction and ToString

        #region Data Members

        private object objectWithProperty;
        private System.Type type;
        private string propertyName;
        private object oldValue;
        private object newValue;
        int index;
        /// <summary>
        /// Marks a plain property, so an indexed change at index -1 cannot be told apart from one.
        /// </summary>
        const int noIndex = -1;

        #endregion Data Members

        #region Private Methods

        private void SetProperty(object value)
        {
            // NonPublic lets non-public setters be reached; the lookup uses the recorded type, not
            // the object's runtime type.
            BindingFlags bindingFlags =
                BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            if (index == noIndex)
            {
                type.InvokeMember(
                    propertyName,
                    bindingFlags,
                    null,
                    objectWithProperty,
                    new object[] { value });
            }
            else
            {
                // Index arguments come before the value, so index 2 and value v set
                // propertyName[2] = v.
                type.InvokeMember(
                    propertyName,
                    bindingFlags,
                    null,
                    objectWithProperty,
                    new object[] { index, value });
            }
        }

        #endregion Private Methods

        #region IChange Implementation

        public void Undo()
        {
            SetProperty(oldValue);
        }

        public void Redo()
        {
            SetProperty(newValue);
        }

        #endregion IChange Implementation
    }

    #endregion PropertyChange
}

/*
 * Wraps a BinaryFormatter that, when reading, maps stored type names onto current ones, refuses
 * any type outside a fixed set, and registers a serialization surrogate for each accepted type
 * that does not implement ISerializable. The binder and the formatter share one SurrogateSelector,
 * so a surrogate added while a type is bound applies to the objects of that type read afterwards.
 * Two field attributes carry an old field name and a default value.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;

#endregion

namespace IxteTor.Serialize
{
    #region DeserializationOldNameAttribute

    /// <summary>
    /// AllowMultiple lets one field list several old names.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = true,
        Inherited = true)]
    public sealed class DeserializationOldNameAttribute : Attribute
    {
        public DeserializationOldNameAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string OldName
        {
            get
            {
                return oldName;
            }
        }

        private string oldName;
    }

    #endregion DeserializationOldNameAttribute

    #region DeserializationDefaultValueAttribute

    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = true, Inherited = true)]
    public sealed class DeserializationDefaultValueAttribute : Attribute
    {
        public DeserializationDefaultValueAttribute(object defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public object DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        private object defaultValue;
    }

    #endregion DeserializationDefaultValueAttribute

    #region VersionSupportingBinaryFormatter

    public class VersionSupportingBinaryFormatter : IFormatter
    {
        #region Construction and Serialize/Deserialize

        public VersionSupportingBinaryFormatter()
        {
            formatter = new BinaryFormatter();

            // The same selector goes to both the formatter and the binder; the binder fills it
            // during Deserialize.
            SurrogateSelector surrogateSelector = new SurrogateSelector();
            formatter.SurrogateSelector = surrogateSelector;
            VersionSupportingSurrogateConnectingBinder connectingBinder = 
                new VersionSupportingSurrogateConnectingBinder(surrogateSelector);
            formatter.Binder = connectingBinder;
        }

        public object Deserialize(Stream serializationStream)
        {
            // Each type named in the stream passes through BindToType before its objects are
            // built.
            object retVal = formatter.Deserialize(serializationStream);
            return retVal;
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            // Surrogates registered by earlier Deserialize calls on this instance stay in the
            // selector and also apply here.
            formatter.Serialize(serializationStream, graph);
        }

        #endregion Construction and Serialize/Deserialize

        #region IFormatter Implementation

        /// <summary>
        /// The SerializationBinder class to be used when deserializing
        /// an object
        /// </summary>
        /// <remarks>
        /// This property replaces any binder that was set previously
        /// </remarks>
        public SerializationBinder Binder
        {
            get
            {
                return formatter.Binder;
            }
            // Replacing the binder removes the surrogate-registering binder, so later reads
            // neither limit types nor add surrogates.
            set
            {
                formatter.Binder = value;
            }
        }
        /// <summary>
        /// The StreamingContext to be used for serialization
        /// </summary>
        public StreamingContext Context
        {
            get
            {
                return formatter.Context;
            }
            set
            {
                formatter.Context = value;
            }
        }
        /// <summary>
        /// The surrogate selector to use during (de)serialization
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                return formatter.SurrogateSelector;
            }
            // A new selector is not seen by the binder, which keeps adding surrogates to the one
            // made in the constructor.
            set
            {
                formatter.SurrogateSelector = value;
            }
        }

        #endregion IFormatter Implementation

        #region Private Data and Methods

        private BinaryFormatter formatter;

        #endregion Private Data and Methods
    }

    #endregion VersionSupportingBinaryFormatter

    #region VersionSupportingSurrogateConnectingBinder

    internal sealed class VersionSupportingSurrogateConnectingBinder : SerializationBinder
    {
        #region Construction

        public VersionSupportingSurrogateConnectingBinder(SurrogateSelector surrogateSelector)
        {
            this.surrogateSelector = surrogateSelector;
        }

        #endregion Construction

        #region Override of BindToType

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Substring replacements: an assembly name containing "PelbeLio" gets "ZalbeDor"
            // there, and a type name "IRMain.Model.X" becomes "ZalbeDor.X".
            assemblyName = assemblyName.Replace("PelbeLio", "ZalbeDor");
            typeName = typeName.Replace("IRMain.Model", "ZalbeDor");
            Type type = null;
            // This overload returns null rather than throwing when the type cannot be found; the
            // check below turns that into a SerializationException.
            type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            // Only the models' own types and the framework types they hold are read, so a file
            // can build no other object.
            if (type == null || !(type.Assembly.GetName().Name == "ZalbeDor" ||
                typeof(Image).IsAssignableFrom(type) || Array.IndexOf(allowedTypes, type) >= 0))
            {
                // The exception ends the whole Deserialize call.
                throw new SerializationException(string.Format("The type {0}, {1} may not be read.", typeName, assemblyName));
            }
            // AddSurrogate throws ArgumentException when the type already has a surrogate for this
            // context, so a type bound a second time is skipped by the empty catch.
            try
            {
                // Types implementing ISerializable keep their own serialization; only the others
                // get the surrogate.
                if (type != null && type.GetInterface("ISerializable") == null)
                {
                    // StreamingContextStates.All matches any context, and the cyclical-reference
                    // wrapper lets objects in reference cycles be filled in after they are
                    // created.
                    surrogateSelector.AddSurrogate(
                        type,
                        new StreamingContext(StreamingContextStates.All),
                        FormatterServices.GetSurrogateForCyclicalReference(
                            new VersionSupportingSerializationSurrogate()));
                }
            }
            catch (ArgumentException)
            {
            }
            return type;
        }

        #endregion Override of BindToType

        #region Data Members

        private SurrogateSelector surrogateSelector;
        /// <summary>
        /// Matched by exact type, so unlike Image, subclasses of these types are not admitted.
        /// </summary>
        private static readonly Type[] allowedTypes = {
            typeof(ArrayList), typeof(Color), typeof(Font), typeof(FontStyle), typeof(GraphicsUnit),
            typeof(Point), typeof(Size) };

        #endregion Data Members
    }

    #endregion VersionSupportingSurrogateConnectingBinder
}

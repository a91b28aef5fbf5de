using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Communication
{
    /// <summary>
    /// One message between the service and its client: a changed value and its path in the
    /// settings model, or the whole model with a null path.
    /// </summary>
    [DataContract]
    public class TransferData
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public object Value { get; set; }

        public TransferData(string path, object value)
        {
            Path = path;
            Value = value;
        }

        private static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(TransferData),
            new DataContractSerializerSettings { DataContractResolver = new TransferDataResolver() });

        /// <summary>
        /// Writes the message with its length before it.
        /// </summary>
        internal static void Write(Stream stream, TransferData data)
        {
            var ms = new MemoryStream();
            _serializer.WriteObject(ms, data);
            var writer = new BinaryWriter(stream);
            writer.Write((int)ms.Length);
            writer.Write(ms.ToArray());
            writer.Flush();
        }

        /// <summary>
        /// Reads one message; throws when the stream ends.
        /// </summary>
        internal static TransferData Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            int length = reader.ReadInt32();
            byte[] bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException("Connection closed");
            return (TransferData)_serializer.ReadObject(new MemoryStream(bytes));
        }
    }

    /// <summary>
    /// A type the known-type resolver does not know travels by its full name and assembly name.
    /// </summary>
    public class TransferDataResolver : DataContractResolver
    {
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (!knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
            {
                var dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.FullName);
                typeNamespace = dictionary.Add(type.Assembly.FullName);
            }
            return true;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null) ?? Type.GetType(typeName + ", " + typeNamespace);
        }
    }

    public class MainModelChangedEventArgs : EventArgs
    {
        public AgileMachineSettings RootSettings { get; private set; }

        public MainModelChangedEventArgs(AgileMachineSettings rootSettings)
        {
            RootSettings = rootSettings;
        }
    }
}

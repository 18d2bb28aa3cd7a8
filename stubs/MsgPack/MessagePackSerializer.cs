// Stand-in for MsgPack.Cli's MsgPack.Serialization.MessagePackSerializer (Get<T>(), Pack, Unpack), which is
// not served: it hands on to the MessagePack package (MessagePack-CSharp 2.x) with its contractless resolver,
// so plain classes with public members are packed without attributes, as MsgPack.Cli did.
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack.Serialization
{
	public abstract class MessagePackSerializer
	{
		protected static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

		public static MessagePackSerializer<T> Get<T>() {
			return new MessagePackSerializer<T>();
		}

		public abstract void Pack(Stream stream, object objectTree);
	}

	public class MessagePackSerializer<T> : MessagePackSerializer
	{
		public void Pack(Stream stream, T objectTree) {
			MessagePack.MessagePackSerializer.Serialize(stream, objectTree, Options);
		}

		public override void Pack(Stream stream, object objectTree) {
			Pack(stream, (T)objectTree);
		}

		public T Unpack(Stream stream) {
			return MessagePack.MessagePackSerializer.Deserialize<T>(stream, Options);
		}
	}
}

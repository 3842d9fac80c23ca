using System;
using System.Collections;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET {
	/// <summary>
	/// Represents a collection of DexMessages.
	/// </summary>
	public sealed class DexMessageCollection : IEnumerable {
		/// <summary>
		/// Messages are cached by name and by resource ID, and both caches hold the same
		/// instances. _enumeratedMessages is filled once, on first use of Count, the int indexer or
		/// enumeration.
		/// </summary>
		private DexProduct _product;
		private Hashtable _messagesByName = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private Hashtable _messagesById = new Hashtable();
		private DexMessage[] _enumeratedMessages;

		internal DexMessageCollection(DexProduct product) {
			_product = product;
		}

		/// <summary>
		/// Gets the Dexterity product containing this collection.
		/// </summary>
		public DexProduct Product {
			get {
				return _product;
			}
		}

		/// <summary>
		/// Gets the DexMessage with the specified name.
		/// </summary>
		public DexMessage this[string messageName] {
			get {
				DexMessage value = (DexMessage)_messagesByName[messageName];
				if(value != null)
					return value;

				// A product other than the main one may use messages of the main product, so those
				// are tried first and, when found there, not cached here.
				if(_product.Id > 1) {
					try {
						return _product.Application.MainProduct.Messages[messageName];
					} catch(ArgumentOutOfRangeException) {
						// Continue
					}
				}

				value = new DexMessage(_product, messageName);
				_messagesByName.Add(messageName, value);
				_messagesById.Add(value.ResourceId, value);
				return value;
			}
		}

		/// <summary>
		/// Gets the DexMessage with the specified resource ID.
		/// </summary>
		public DexMessage this[short resourceId] {
			get {
				DexMessage value = (DexMessage)_messagesById[resourceId];
				if(value != null)
					return value;

				// Only IDs below 22000 can belong to the main product.
				if(resourceId < 22000 && _product.Id > 1) {
					try {
						return _product.Application.MainProduct.Messages[resourceId];
					} catch(ArgumentOutOfRangeException) {
						// Continue
					}
				}

				value = new DexMessage(_product, resourceId);
				_messagesByName.Add(value.Name, value);
				_messagesById.Add(value.ResourceId, value);
				return value;
			}
		}

		/// <summary>
		/// Gets the message at the specified index.
		/// </summary>
		public DexMessage this[int index] {
			get {
				return this.EnumeratedMessages[index];
			}
		}

		/// <summary>
		/// Gets the number of messages in the collection.
		/// </summary>
		public int Count {
			get {
				return this.EnumeratedMessages.Length;
			}
		}

		private DexMessage[] EnumeratedMessages {
			get {
				if(_enumeratedMessages == null) {
					DexApplication dexApp = _product.Application;
					MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

					using(DexScript script = dexApp.CreateScript(handler)) {
						// The same resource ID ranges as the other collections scan.
						if(_product.Id > 1) {
							script.AddIntegerReturnStatement("512");
							script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
						} else if(dexApp.IsRuntimeMode) {
							script.AddIntegerReturnStatement("2000");
							script.Append("for lResourceId = 0 to 21999 do\r\n");
						} else {
							script.AddIntegerReturnStatement("2000");
							script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
						}

						script.Append("lMessageName = Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						script.Append((int)DexResourceType.Message);
						script.Append(", lResourceId);\r\n");
						script.Append("if lMessageName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lMessageName) > 0 then\r\n");
						DexMessage.AppendCommonDataReturnLogic(script);
						script.Append("end if;\r\n");
						script.Append("end if;\r\n");
						script.Append("end for;\r\n");
						script.Execute(_product);
					}

					object[][] messageData = handler.DataRows;
					_enumeratedMessages = new DexMessage[messageData.Length];

					DexMessage message;
					for(int i = 0; i < messageData.Length; i++) {
						// Messages already created by an indexer are reused, so a name always maps
						// to one instance.
						if(_messagesByName.ContainsKey((string)messageData[i][1])) {
							message = (DexMessage)_messagesByName[(string)messageData[i][1]];
						} else {
							message = new DexMessage(_product, messageData[i]);
							_messagesByName.Add(message.Name, message);
							_messagesById.Add(message.ResourceId, message);
						}
						_enumeratedMessages[i] = message;
					}
				}

				return _enumeratedMessages;
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.EnumeratedMessages.GetEnumerator();
		}
	}
}

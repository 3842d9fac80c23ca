using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET {
	/// <summary>
	/// Represents a Dexterity message.
	/// </summary>
	public sealed class DexMessage : IDexResource {
		private DexProduct _product;
		private short _resourceId;
		private string _name;
		private string _text;

		/// <summary>
		/// messageData[0] must be a boxed short and messageData[1] a string, or the casts throw
		/// InvalidCastException. An ID below 1, an empty name or "[not found]" in any case throws
		/// ArgumentOutOfRangeException, which DexMessageCollection catches to fall back to another
		/// product.
		/// </summary>
		internal DexMessage(DexProduct product, object[] messageData) {
			_product = product;
			_resourceId = (short)messageData[0];
			_name = (string)messageData[1];

			if(_resourceId < 1 || _name == null || _name.Length == 0 ||
				_name.ToLower().Equals("[not found]")) {
				throw new ArgumentOutOfRangeException("messageData", "Message not found.");
			}
		}

		/// <summary>
		/// Each of these two constructors runs a script against the product before the checks in
		/// the main constructor apply.
		/// </summary>
		internal DexMessage(DexProduct product, string name) :
			this(product, GetDexMessageData(product, name)) {
		}

		internal DexMessage(DexProduct product, short resourceId) :
			this(product, GetDexMessageData(product, resourceId)) {
		}

		#region Public Instance Properties

		/// <summary>
		/// Gets the name of the Dexterity message.
		/// </summary>
		public string Name {
			get {
				return _name;
			}
		}

		/// <summary>
		/// Gets a Dexterity script fragment that qualifies the message's name.
		/// </summary>
		public string QualifiedName {
			get {
				return "'" + _name + "'";
			}
		}

		/// <summary>
		/// Gets the resource ID of the Dexterity message.
		/// </summary>
		public short ResourceId {
			get {
				return _resourceId;
			}
		}

		/// <summary>
		/// Gets the resource type (Dexterity message).
		/// </summary>
		public DexResourceType ResourceType {
			get {
				return DexResourceType.Message;
			}
		}

		/// <summary>
		/// Gets the Dexterity product that owns this message.
		/// </summary>
		public DexProduct Product {
			get {
				return _product;
			}
		}

		/// <summary>
		/// Gets the text of the message, as getmsg returns it in the owning product. It is read on
		/// first use and then kept.
		/// </summary>
		public string Text {
			get {
				if(_text == null) {
					StringArrayDataHandler handler = new StringArrayDataHandler((short)1);
					using(DexScript script = _product.Application.CreateScript(handler)) {
						script.AddStringReturnStatement("getmsg(" + _resourceId.ToString() + ")");
						script.Execute(_product);
					}
					_text = handler.Array[0];
				}
				return _text;
			}
		}

		#endregion Public Instance Properties

		#region Public Instance Methods

		/// <summary>
		/// Gets the name of the Dexterity message.
		/// </summary>
		public override string ToString() {
			return _name;
		}

		/// <summary>
		/// Gets the unique hash code, the resource ID.
		/// </summary>
		public override int GetHashCode() {
			return _resourceId;
		}

		/// <summary>
		/// Determines whether obj is a DexMessage of the same product with the same name.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj is DexMessage) {
				DexMessage dexMessage = (DexMessage)obj;
				return _product.Equals(dexMessage._product) &&
					this.QualifiedName.Equals(dexMessage.QualifiedName);
			}
			return false;
		}

		#endregion Public Instance Methods

		#region Private Static Methods

		/// <summary>
		/// Returns the single row [resourceId, name]. The constructor's checks decide whether the
		/// row names a real message.
		/// </summary>
		private static object[] GetDexMessageData(DexProduct product, string messageName) {
			MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

			using(DexScript script = product.Application.CreateScript(handler)) {
				script.AddIntegerReturnStatement("1");
				script.Append("lMessageName = ");
				script.Append(DexApplication.EscapeString(messageName));
				script.Append(";\r\n");
				script.Append("lResourceId = Resource_GetID(");
				script.Append(product.IdString);
				script.Append(", ");
				script.Append((int)DexResourceType.Message);
				script.Append(", lMessageName);\r\n");
				AppendCommonDataReturnLogic(script);
				script.Execute(product);
			}

			return handler.DataRows[0];
		}

		private static object[] GetDexMessageData(DexProduct product, short resourceId) {
			MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

			using(DexScript script = product.Application.CreateScript(handler)) {
				script.AddIntegerReturnStatement("1");
				script.Append("lResourceId = ");
				script.Append(resourceId);
				script.Append(";\r\n");
				script.Append("lMessageName = Resource_GetResourceName(");
				script.Append(product.IdString);
				script.Append(", ");
				script.Append((int)DexResourceType.Message);
				script.Append(", lResourceId);\r\n");
				AppendCommonDataReturnLogic(script);
				script.Execute(product);
			}

			return handler.DataRows[0];
		}

		#endregion Private Static Methods

		#region Internal Static Methods

		/// <summary>
		/// Declares lResourceId and lMessageName and returns them as one row, in the order the
		/// constructor reads. Callers must assign exactly these local names.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexScript script) {
			script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
			script.Locals.Add("lMessageName", DexPrimitiveDataType.String);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lMessageName");
		}

		#endregion Internal Static Methods
	}
}

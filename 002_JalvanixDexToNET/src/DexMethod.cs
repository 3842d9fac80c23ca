using System;

namespace Jalvanix.DexToNET {
	/// <summary>
	/// Represents a Dexterity procedure or function.
	/// </summary>
	public sealed class DexMethod : IDexResource {
		private DexProduct _product;
		private DexMethodType _methodType;
		/// <summary>
		/// 0 until known. A method built by name resolves its ID only when ResourceId is read.
		/// </summary>
		private short _resourceId;
		private string _name;

		/// <summary>
		/// methodData[0] must be a boxed short and methodData[1] a string, or the casts throw
		/// InvalidCastException. An ID below 1, an empty name or "[not found]" in any case throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		internal DexMethod(DexProduct product, DexMethodType methodType, object[] methodData) {
			_product = product;
			_methodType = methodType;
			_resourceId = (short)methodData[0];
			_name = (string)methodData[1];

			if(_resourceId < 1 || _name == null || _name.Length == 0 ||
				_name.ToLower().Equals("[not found]")) {
				throw new ArgumentOutOfRangeException("methodData", "Method not found.");
			}
		}

		/// <summary>
		/// Runs no script: the name is taken as given, whether or not the product has such a
		/// method.
		/// </summary>
		internal DexMethod(DexProduct product, DexMethodType methodType, string name) {
			_product = product;
			_methodType = methodType;
			_name = name;
		}

		#region Event Declarations

		/// <summary>
		/// Occurs before the Dexterity method runs.
		/// </summary>
		public event EventHandler Invoking {
			add {
				_product.Application.TriggerDispatcher.AddMethodEventHandler(_product, this, TriggerAttachType.Before, value);
			}
			remove {
				_product.Application.TriggerDispatcher.RemoveMethodEventHandler(_product, this, TriggerAttachType.Before, value);
			}
		}

		/// <summary>
		/// Occurs after the Dexterity method has run.
		/// </summary>
		public event EventHandler Invoked {
			add {
				_product.Application.TriggerDispatcher.AddMethodEventHandler(_product, this, TriggerAttachType.After, value);
			}
			remove {
				_product.Application.TriggerDispatcher.RemoveMethodEventHandler(_product, this, TriggerAttachType.After, value);
			}
		}

		#endregion Event Declarations

		#region Public Instance Properties

		/// <summary>
		/// Gets the name of the Dexterity method.
		/// </summary>
		public string Name {
			get {
				return _name;
			}
		}

		/// <summary>
		/// Gets a Dexterity script fragment that qualifies the method's name.
		/// </summary>
		public string QualifiedName {
			get {
				return "'" + _name + "'";
			}
		}

		/// <summary>
		/// Gets the resource ID of the Dexterity method. For a method got by name the first read
		/// asks the product, which throws ArgumentException for a name it does not know.
		/// </summary>
		public short ResourceId {
			get {
				if(_resourceId == 0)
					_resourceId = _product.GetResourceId(this.ResourceType, _name);
				return _resourceId;
			}
		}

		/// <summary>
		/// Gets the resource type, Procedure or Function.
		/// </summary>
		public DexResourceType ResourceType {
			get {
				// Procedure and Function have the same numbers in both enumerations.
				return (DexResourceType)_methodType;
			}
		}

		/// <summary>
		/// Gets the Dexterity product that owns this method.
		/// </summary>
		public DexProduct Product {
			get {
				return _product;
			}
		}

		#endregion Public Instance Properties

		#region Public Instance Methods

		/// <summary>
		/// Removes all event handlers registered for a particular event target.
		/// </summary>
		public void UnMapEvents(object eventTarget) {
			_product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
		}

		/// <summary>
		/// Gets the name of the Dexterity method.
		/// </summary>
		public override string ToString() {
			return _name;
		}

		/// <summary>
		/// Gets the hash code of the qualified name. The resource ID is not used, because reading
		/// it may run a script.
		/// </summary>
		public override int GetHashCode() {
			return this.QualifiedName.GetHashCode();
		}

		/// <summary>
		/// Determines whether obj is a DexMethod of the same product and type with the same name.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj is DexMethod) {
				DexMethod dexMethod = (DexMethod)obj;
				return _product.Equals(dexMethod._product) && _methodType == dexMethod._methodType &&
					this.QualifiedName.Equals(dexMethod.QualifiedName);
			}
			return false;
		}

		#endregion Public Instance Methods

		#region Internal Static Methods

		/// <summary>
		/// Declares lResourceId and lMethodName and returns them as one row, in the order the
		/// constructor reads. Callers must assign exactly these local names.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexScript script) {
			script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
			script.Locals.Add("lMethodName", DexPrimitiveDataType.String);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lMethodName");
		}

		#endregion Internal Static Methods
	}
}

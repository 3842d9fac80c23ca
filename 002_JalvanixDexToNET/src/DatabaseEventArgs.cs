namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Contains state information about database events for you to access when you handle one.
	/// </summary>
	public sealed class DatabaseEventArgs : System.ComponentModel.CancelEventArgs
	{
		/// <summary>
		/// This is the product that started the operation, which may differ from the table's own
		/// product.
		/// </summary>
		private DexProduct _triggerCause;
		private DexTableOperations _tableOperation;
		/// <summary>
		/// The buffer index comes unchanged from the runtime's trigger call.
		/// </summary>
		private short _tableBufferIndex;

		/// <summary>
		/// Cancel starts false; the dispatcher stops calling handlers once one sets it to true.
		/// </summary>
		internal DatabaseEventArgs(DexProduct triggerCause, DexTableOperations tableOperation, short tableBufferIndex)
		{
			_triggerCause = triggerCause;
			_tableOperation = tableOperation;
			_tableBufferIndex = tableBufferIndex;
		}

		/// <summary>
		/// Identifies the product responsible for initiating this event.
		/// </summary>
		public DexProduct TriggerCause {get {return _triggerCause;}}

		/// <summary>
		/// Identifies what operation this event represents.
		/// </summary>
		public DexTableOperations TableOperation {get {return _tableOperation;}}

		/// <summary>
		/// Identifies the table buffer index on the table that's initiating this event.
		/// </summary>
		public short TableBufferIndex {get {return _tableBufferIndex;}}
	}
}

using System;
using System.Collections;
using System.Runtime.InteropServices;
using Jalvanix.DexToNET.Handlers;
using System.ComponentModel;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// This class is a central dispatching mechanism for all native event triggers.  It maintains a set of
	/// trigger event registration parameters that correspond to specific trigger registration tags, and when
	/// triggers are fired, grabs the event registration parameters associated with the trigger tag and calls
	/// the appropriate event handlers for that trigger.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	internal sealed class DexTriggerDispatcher : IDisposable, IFocusTriggerHandler, IDatabaseTriggerHandler, 
		IShutdownTriggerHandler, IMethodTriggerHandler, IHelpTriggerHandler, IWindowsHookTriggerHandler
	{
		private DexApplication _dexApp;
		private EventHandler _shutdownHandler;
		private HelpRequestEventHander _helpRequestHandler;
		private NativeWindowEventHander _windowCreateHandler;
		private NativeWindowEventHander _windowDestroyHandler;
		/// <summary>
		/// These two maps are the inverse of each other: tag to parameters, and parameters (via
		/// Equals/GetHashCode) to tag. They must always be updated together.
		/// </summary>
		private Hashtable _triggerParamsByTag = new Hashtable();
		private Hashtable _triggerTagsByParams = new Hashtable();

		internal DexTriggerDispatcher(DexApplication dexApp)
		{
			_dexApp = dexApp;
		}

		internal bool IsDisposed {get {return _dexApp == null;}}

		#region IFocusTriggerHandler
		bool IFocusTriggerHandler.OnFocusTrigger(short triggerTagId, short initiatingProductId)
		{
			// Lookup the focus trigger parameters associated with this trigger tag, so we can call into the correct registered delegate.
			FocusTriggerParameters fp = (FocusTriggerParameters)_triggerParamsByTag[triggerTagId];
			// An unknown tag returns false, meaning the operation is not cancelled.
			if (fp == null) return false; // Apparently the specified trigger tag is not registered with us.

			if (fp.AttachType == TriggerAttachType.Before)
			{
				CancelEventArgs cancelArgs = new CancelEventArgs();

				// Iterate through all delegates for this trigger tag, since there could be more than one registered, and if any one of them return
				// indicating that the trigger should be cancelled, cancel the trigger.
				foreach (Delegate dlg in fp.EventHandlers.GetInvocationList())
				{
					((CancelEventHandler)dlg)(fp.DexResource, cancelArgs);
					// The first handler that cancels stops the rest from being called, and true
					// tells the runtime to cancel.
					if (cancelArgs.Cancel) return true;
				}
			}
			else
			{
				EventArgs emptyArgs = new EventArgs();

				// Iterate through all delegates for this trigger tag, since there could be more than one registered and call them in turn/order.
				foreach (Delegate dlg in fp.EventHandlers.GetInvocationList())
				{
					((EventHandler)dlg)(fp.DexResource, emptyArgs);
				}
			}
			return false;
		}
		#endregion

		#region IMethodTriggerHandler
		bool IMethodTriggerHandler.OnMethodTrigger(short triggerTagId, short initiatingProductId)
		{
			// Lookup the procedure/function trigger parameters associated with this trigger tag, so we can call into the correct registered delegate.
			MethodTriggerParameters mp = (MethodTriggerParameters)_triggerParamsByTag[triggerTagId];
			if (mp == null) return false; // Apparently the specified trigger tag is not registered with us.

			EventArgs emptyArgs = new EventArgs();

			// Loop through all delegates for this trigger tag, since there could be more than one registered, and call them in turn/order.
			foreach (Delegate dlg in mp.EventHandlers.GetInvocationList())
			{
				((EventHandler)dlg)(mp.DexResource, emptyArgs);
			}

			return false;
		}

		#endregion

		#region IDatabaseTriggerHandler
		bool IDatabaseTriggerHandler.OnDatabaseTrigger(short triggerTagId, short initiatingProductId, short tableBufferIndex, short tableOperation)
		{
			DatabaseTriggerParameters dbEventParams;
			DatabaseEventArgs dbEventArgs = null;
			dbEventParams = (DatabaseTriggerParameters)_triggerParamsByTag[triggerTagId];
			if (dbEventParams == null) return false; // Apparently the specified trigger tag is not registered with us.
			// Using Products[initiatingProductId] assumes the runtime passes a product ID that
			// this application knows.
			dbEventArgs = new DatabaseEventArgs(_dexApp.Products[initiatingProductId], (DexTableOperations)tableOperation, tableBufferIndex);

			// Iterate through all delegates for this trigger tag, since there could be more than one registered, and stop iteration at the first handler that cancels the trigger.
			foreach (Delegate dlg in dbEventParams.EventHandlers.GetInvocationList())
			{
				((DatabaseEventHandler)dlg)(dbEventParams.DexResource, dbEventArgs);
				// Cancel is shared by all handlers in the list, so a later handler sees a cancel
				// set by an earlier one only if the loop has not already returned.
				if (dbEventArgs.Cancel) return true;
			}
			return false;
		}
		#endregion

		#region IShutdownTriggerHandler
		void IShutdownTriggerHandler.OnShutdownTrigger()
		{
			if (_shutdownHandler != null) _shutdownHandler(_dexApp, EventArgs.Empty);
		}
		#endregion

		#region IHelpTriggerHandler
		void IHelpTriggerHandler.OnHelpTrigger(short helpType, short formResourceId, short windowResourceId)
		{
			if (_helpRequestHandler != null) _helpRequestHandler((DexHelpType)helpType, formResourceId, windowResourceId);
		}
		#endregion

		#region IWindowsHookTriggerHandler
		void IWindowsHookTriggerHandler.OnWindowCreateTrigger(IntPtr windowHandle)
		{
			if (_windowCreateHandler != null) _windowCreateHandler(windowHandle);
		}

		void IWindowsHookTriggerHandler.OnWindowDestroyTrigger(IntPtr windowHandle)
		{
			if (_windowDestroyHandler != null) _windowDestroyHandler(windowHandle);
		}
		#endregion

		#region Instance Trigger Registration
		// Util function to create a product-specific trigger tag based on the specified trigger tag based trigger parameters,
		// and to hook it up to any event handlers that are specified as part of the parameters, or to do subsequent registrations
		// of those same parameters thru a simple lookup of previously registered parameters.
		internal void AddFocusEventHandler(DexProduct product, IDexResource resource, TriggerFocusType focusType, 
			TriggerAttachType attachType, Delegate eventHandler)
		{
			object tagObject;
			FocusTriggerParameters evtParams = new FocusTriggerParameters(product, resource, focusType, attachType);
			// Lookup uses value equality, so a fresh parameter object finds a registration made
			// earlier with equal parameters.
			tagObject = _triggerTagsByParams[evtParams];
			if (tagObject != null)
			{
				// The stored instance is reused so new delegates join the existing multicast list.
				evtParams = (FocusTriggerParameters)_triggerParamsByTag[(short)tagObject];
			}
			else
			{
				ArrayDataHandler dhTag = new ArrayDataHandler(1);
				using (DexScript script = _dexApp.CreateScript(dhTag))
				{
					script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);
					script.Locals.Add("lTag", DexPrimitiveDataType.Integer);
					script.Append("lIntResult = Trigger_RegisterFocusByName(");
					script.Append(product.IdString);
					script.Append(", \"");
					//If we're dealing with form-Set focus triggers, the resource type name needs to be prepended.
					if (resource.ResourceType != DexResourceType.Field)
					{
						// Non-field resources need their lowercased type name before the qualified
						// name in the registration string.
						script.Append(resource.ResourceType.ToString().ToLower());
						script.Append(" ");
					}
					script.Append((resource.QualifiedName) + "\", ");
					script.Append((int)focusType);
					script.Append(", ");
					script.Append((int)attachType);
					script.Append(", script Trigger_Focus, lTag);\r\n");
					script.Append("if lIntResult = 0 then\r\n");
					script.AddIntegerReturnStatement("lTag");
					script.Append("else\r\n");
					script.AddIntegerReturnStatement("0");
					script.Append("end if;\r\n");
					// Triggers are registered under the DexToNET product, whichever product owns
					// the resource.
					script.Execute(_dexApp.DexToNETProduct);
				}
				try
				{
					tagObject = dhTag.GetInt16(0);
					// A zero tag means registration failed. It is turned into an exception so the
					// catch reports an ArgumentException, and none of the maps are changed.
					if ((short)tagObject == 0) throw new Exception();
					evtParams.SetTriggerTag((short)tagObject);
					_triggerTagsByParams[evtParams] = (short)tagObject;
					_triggerParamsByTag[(short)tagObject] = evtParams;
					_dexApp.RegisterTriggerHandler((short)tagObject, this);
				}
				// Since we know the parameters of the trigger registration, if this doesn't work we know we passed bogus data in, such that the trigger tag that we generate is actually wrong, or doesn't match a real trigger.
				catch {throw new ArgumentException("Failed to register focus event handler.");}
			}
			// Combine with a null current list just returns the new handler, so the first add
			// needs no special case.
			evtParams.EventHandlers = Delegate.Combine(evtParams.EventHandlers, eventHandler);
		}

		internal void RemoveFocusEventHandler(DexProduct product, IDexResource resource, TriggerFocusType focusType, TriggerAttachType attachType, Delegate eventHandler)
		{
			FocusTriggerParameters evtParams = new FocusTriggerParameters(product, resource, focusType, attachType);
			RemoveEventHandler(evtParams, eventHandler);
		}

		internal void AddMethodEventHandler(DexProduct product, IDexResource resource, TriggerAttachType attachType, EventHandler eventHandler)
		{
			object tagObject;
			MethodTriggerParameters evtParams = new MethodTriggerParameters(product, resource, attachType);
			tagObject = _triggerTagsByParams[evtParams];
			if (tagObject != null)
			{
				evtParams = (MethodTriggerParameters)_triggerParamsByTag[(short)tagObject];
			}
			else
			{
				ArrayDataHandler dhTag = new ArrayDataHandler(1);
				using (DexScript script = _dexApp.CreateScript(dhTag))
				{
					script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);
					script.Locals.Add("lTag", DexPrimitiveDataType.Integer);
					if (resource.ResourceType == DexResourceType.Procedure)
					{
						script.Append("lIntResult = Trigger_RegisterProcedureByName(");
					}
					else if (resource.ResourceType == DexResourceType.Function)
					{
						script.Append("lIntResult = Trigger_RegisterFunctionByName(");
					}
					else
					{
						// Only procedures and functions can take method triggers; any other
						// resource type throws before the script runs.
						throw new ArgumentException("Specified resource is not a valid resource type.", "resource");
					}
					script.Append(product.IdString);
					script.Append(", \"");
					script.Append((resource.QualifiedName) + "\", ");
					script.Append((int)attachType);
					script.Append(", script Trigger_Method, lTag);\r\n");
					script.Append("if lIntResult = 0 then\r\n");
					script.AddIntegerReturnStatement("lTag");
					script.Append("else\r\n");
					script.AddIntegerReturnStatement("0");
					script.Append("end if;\r\n");
					script.Execute(_dexApp.DexToNETProduct);
				}
				try
				{
					tagObject = dhTag.GetInt16(0);
					if ((short)tagObject == 0) throw new Exception();
					evtParams.SetTriggerTag((short)tagObject);
					_triggerTagsByParams[evtParams] = (short)tagObject;
					_triggerParamsByTag[(short)tagObject] = evtParams;
					_dexApp.RegisterTriggerHandler((short)tagObject, this);
				}
					// Since we know the parameters of the trigger registration, if this doesn't work we know we passed bogus data in, such that the trigger tag that we generate is actually wrong, or doesn't match a real trigger.
				catch {throw new ArgumentException("Failed to register method event handler.");}
			}
			evtParams.EventHandlers = Delegate.Combine(evtParams.EventHandlers, eventHandler);
		}

		internal void RemoveMethodEventHandler(DexProduct product, IDexResource resource, TriggerAttachType attachType, EventHandler eventHandler)
		{
			MethodTriggerParameters evtParams = new MethodTriggerParameters(product, resource, attachType);
			RemoveEventHandler(evtParams, eventHandler);
		}

		internal void AddDatabaseEventHandler(IDexTable table, DexForm form, DexTableOperations tableOperation, DatabaseEventHandler eventHandler)
		{
			object tagObject;
			DatabaseTriggerParameters evtParams = new DatabaseTriggerParameters(table, form, tableOperation);
			tagObject = _triggerTagsByParams[evtParams];
			if (tagObject != null)
			{
				evtParams = (DatabaseTriggerParameters)_triggerParamsByTag[(short)tagObject];
			}
			else
			{
				ArrayDataHandler dhTag = new ArrayDataHandler(1);
				using (DexScript script = _dexApp.CreateScript(dhTag))
				{
					script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);
					script.Locals.Add("lTag", DexPrimitiveDataType.Integer);
					script.Append("lIntResult = Trigger_RegisterDatabaseByName(");
					script.Append(table.Product.IdString);
					// Table and form names are inserted between quotes as they are; with no form,
					// an empty string is sent.
					script.Append(", \"" + table.Name + "\", ");
					script.Append("\"" + (form != null ? form.Name : "") + "\", ");
					script.Append((int)tableOperation);
					script.Append(", script Trigger_Database, lTag);\r\n");
					script.Append("if lIntResult = 0 then\r\n");
					script.AddIntegerReturnStatement("lTag");
					script.Append("else\r\n");
					script.AddIntegerReturnStatement("0");
					script.Append("end if;\r\n");
					script.Execute(_dexApp.DexToNETProduct);
				}
				try
				{
					tagObject = dhTag.GetInt16(0);
					if ((short)tagObject == 0) throw new Exception();
					evtParams.SetTriggerTag((short)tagObject);
					_triggerTagsByParams[evtParams] = (short)tagObject;
					_triggerParamsByTag[(short)tagObject] = evtParams;
					_dexApp.RegisterTriggerHandler((short)tagObject, this);
				}
					// Since we know the parameters of the trigger registration, if this doesn't work we know we passed bogus data in, such that the trigger tag that we generate is actually wrong, or doesn't match a real trigger.
				catch {throw new ArgumentException("Failed to register Database event handler.");}
			}
			evtParams.EventHandlers = Delegate.Combine(evtParams.EventHandlers, eventHandler);
		}

		internal void RemoveDatabaseEventHandler(IDexTable table, DexForm form, DexTableOperations tableOperation, DatabaseEventHandler eventHandler)
		{
			DatabaseTriggerParameters evtParams = new DatabaseTriggerParameters(table, form, tableOperation);
			RemoveEventHandler(evtParams, eventHandler);
		}

		internal void AddShutdownEventHandler(EventHandler eventHandler)
		{
			// The application-wide handler is registered only on the first subscription, when the
			// delegate is still null.
			if (_shutdownHandler == null) _dexApp.RegisterShutdownTriggerHandler(this);
			_shutdownHandler += eventHandler;
		}

		internal void RemoveShutdownEventHandler(EventHandler eventHandler)
		{
			_shutdownHandler -= eventHandler;
			// Once the last handler has been removed, the delegate is null and the
			// application-wide registration is dropped.
			if (_shutdownHandler == null) _dexApp.UnRegisterShutdownTriggerHandler(this);
		}

		internal void AddHelpEventHandler(HelpRequestEventHander eventHandler)
		{
			if (_helpRequestHandler == null) _dexApp.RegisterHelpTriggerHandler(this);
			_helpRequestHandler += eventHandler;
		}

		internal void RemoveHelpEventHandler(HelpRequestEventHander eventHandler)
		{
			_helpRequestHandler -= eventHandler;
			if (_helpRequestHandler == null) _dexApp.UnRegisterHelpTriggerHandler(this);
		}

		internal void AddWindowCreateEventHandler(NativeWindowEventHander eventHandler)
		{
			// Create and destroy share one hook registration, so it is made only when neither
			// delegate has handlers yet.
			if (_windowCreateHandler == null && _windowDestroyHandler == null) _dexApp.RegisterWindowsHookTriggerHandler(this);
			_windowCreateHandler += eventHandler;
		}

		internal void RemoveWindowCreateEventHandler(NativeWindowEventHander eventHandler)
		{
			_windowCreateHandler -= eventHandler;
			// The hook is dropped only when both create and destroy have no handlers left.
			if (_windowCreateHandler == null && _windowDestroyHandler == null) _dexApp.UnRegisterWindowsHookTriggerHandler(this);
		}

		internal void AddWindowDestroyEventHandler(NativeWindowEventHander eventHandler)
		{
			if (_windowCreateHandler == null && _windowDestroyHandler == null) _dexApp.RegisterWindowsHookTriggerHandler(this);
			_windowDestroyHandler += eventHandler;
		}

		internal void RemoveWindowDestroyEventHandler(NativeWindowEventHander eventHandler)
		{
			_windowDestroyHandler -= eventHandler;
			if (_windowCreateHandler == null && _windowDestroyHandler == null) _dexApp.UnRegisterWindowsHookTriggerHandler(this);
		}

		// This function is meant to be a central location for removing event handlers of any parameter type.
		private void RemoveEventHandler(TriggerParameters triggerParams, Delegate eventHandler)
		{
			object tagObject;
			tagObject = _triggerTagsByParams[triggerParams];
			if (tagObject == null) return; // Specified parameter set isn't registered.
			// The stored instance is swapped in, because the caller's copy holds no delegates or
			// tag.
			triggerParams = (TriggerParameters)_triggerParamsByTag[(short)tagObject];
			triggerParams.EventHandlers = Delegate.Remove(triggerParams.EventHandlers, eventHandler);
			// Delegate.Remove returns null when the last handler is removed, and that triggers
			// unregistering.
			if (triggerParams.EventHandlers == null || triggerParams.EventHandlers.GetInvocationList().Length < 1)
			{
				// The maps are cleared in finally, so they stay consistent even if unregistering
				// in the runtime throws.
				try {_dexApp.UnRegisterTrigger((short)tagObject);}
				finally 
				{
					_triggerParamsByTag.Remove((short)tagObject);
					_triggerTagsByParams.Remove(triggerParams);
				}
			}
		}
		#endregion

		/// <summary>
		/// Unregisters all event handlers associated with the specified target.
		/// </summary>
		internal void RemoveAllEventHandlers(IDexResource dexResource, object eventTarget)
		{
			// Removals are queued rather than done inside the loop, because RemoveEventHandler
			// changes _triggerParamsByTag and would break the enumeration over its Values.
			Queue removeEventQueue = new Queue();

			// Scan the registered event sets for those sets that are associated with the resource specified.
			foreach (TriggerParameters tp in _triggerParamsByTag.Values)
			{
				// A null resource matches only registrations with a null resource.
				if ((tp.DexResource == null && dexResource == null) || (tp.DexResource != null && tp.DexResource.Equals(dexResource)))
				{
					// Iterate through the list of event handlers for the matching resource, and queue up those event delegates that
					// map to the specified event target object for removal.
					foreach (Delegate del in tp.EventHandlers.GetInvocationList())
					{
						if (del.Target != null && del.Target.Equals(eventTarget))
						{
							removeEventQueue.Enqueue(new object[]{tp, del});
						}
					}
				}
			}

			// Dequeue our queue of queued event triggers and event handlers and deregister those event handlers
			// that are mapped to the specified event target object.
			while (removeEventQueue.Count > 0)
			{
				object[] nextPair = (object[])removeEventQueue.Dequeue();
				TriggerParameters nextTrigger = (TriggerParameters)nextPair[0];
				Delegate nextEvtHandler = (Delegate)nextPair[1];
				this.RemoveEventHandler(nextTrigger, nextEvtHandler);
			}
		}

		// Dispose the trigger dispatcher and clean up.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (IsDisposed) return;
			// If the object is getting finalized, attempt to do the work thru DexApplication in case it's not yet disposed.
			// Note that the chances of attempting a finalize of this object if DexApplication isn't yet disposed is slim in this case
			// since DexApplication isn't finalizable but instead maintains a reference to this object.  The only case it can happen
			// is if an exception is thrown in the constructor of this object after the assignment of the member variables.
			if (!disposing && !_dexApp.IsDisposed) disposing = true;
			if (disposing)
			{
				// De-register all triggers.
				foreach (short tagId in _triggerTagsByParams.Values)
				{
					// A SanscriptException from a trigger that is already unregistered is ignored,
					// so one failure does not stop the rest.
					try {_dexApp.UnRegisterTrigger(tagId);}
					catch (SanscriptException) {} // Don't worry, it might have already been invalidly unregistered, but it's not a fatal problem.
				}
				_triggerTagsByParams = null;

				// Un-reference all event handler sets.
				foreach (TriggerParameters tp in _triggerParamsByTag.Values)
				{
					// Handler registrations are dropped per tag after the runtime triggers are
					// gone.
					_dexApp.UnregisterTriggerHandler(tp.TriggerTag);
					tp.EventHandlers = null;
				}
				_triggerParamsByTag = null;

				// Un-register app-wide trigger events.

				// Windows hook triggers.
				if (_windowCreateHandler != null || _windowDestroyHandler != null) 
				{
					_dexApp.UnRegisterWindowsHookTriggerHandler(this);
					_windowCreateHandler = null;
					_windowDestroyHandler = null;
				}

				// Shutdown trigger.
				if (_shutdownHandler != null) 
				{
					_dexApp.UnRegisterShutdownTriggerHandler(this);
					_shutdownHandler = null;
				}

				// Help Trigger.
				if (_helpRequestHandler != null) 
				{
					_dexApp.UnRegisterHelpTriggerHandler(this);
					_helpRequestHandler = null;
				}
			}

			// Mark object as disposed.
			_dexApp = null;
		}
	}
}

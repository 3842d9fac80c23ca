/*
 * Stores a delegate with its argument array so a later parameterless Invoke runs it late-bound,
 * surfacing the delegate's own exception.
 */
using System;
using System.Reflection;
namespace Jalvanix.DexToNET {
	internal sealed class DelegateInvoker : IDelegateInvoker {
		Delegate _delegate;
		object[] _args;
		internal DelegateInvoker(Delegate target, object[] args) {
			_delegate = target;
			_args = args;
		}
		void IDelegateInvoker.Invoke() {
			try {
				_delegate.DynamicInvoke(_args);
			} catch(TargetInvocationException ex) {
				throw ex.InnerException;
			}
		}
	}
}

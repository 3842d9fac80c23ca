/*
 * Registers a menu trigger on a named form by building and running a sanscript call to
 * D2N_RegisterFormMenuTrigger, then reads back the trigger type and tag that the script returns. A
 * nonzero tag marks success. Only then is the instance registered with the application, so menu
 * hits can reach OnFormMenuTrigger, which raises Triggered to each subscriber.
 */
using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET {
    internal sealed class DexFormMenuTrigger : DexTrigger, IFormMenuTriggerHandler {
        public DexFormMenuTrigger(DexProduct product, string formName, string menuText, string acceleratorKey) : base(product.Application) {
            if (formName == null || formName.Length == 0) {
                throw new System.ArgumentNullException("formName");
            }
            // A null menu text or accelerator key becomes an empty string. Only the form name is
            // required.
            if (menuText == null) {
                menuText = "";
            }
            if (acceleratorKey == null) {
                acceleratorKey = "";
            }
            // Holds two integers in the order of the return statements below: the trigger type
            // first, then the tag, or 0 when registration failed.
            Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(2);
            using (DexScript script = _dexApp.CreateScript(dataHandler)) {
                // need to encapuslate 'success' variable within sanscript in order to determine return values
                script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);
                script.Locals.Add("lType", DexPrimitiveDataType.Integer);
                script.Locals.Add("lTag", DexPrimitiveDataType.Integer);
                script.Append("lIntResult = D2N_RegisterFormMenuTrigger(");
                script.Append(product.IdString);
                script.Append(", ");
                script.AppendEscapedString(formName);
                script.Append(", ");
                script.AppendEscapedString(menuText);
                script.Append(", ");
                script.AppendEscapedString(acceleratorKey);
                script.Append(", lType, lTag);\r\n");
                script.AddIntegerReturnStatement("lType");
                script.Append("if lIntResult = 0 then\r\n");
                script.AddIntegerReturnStatement("lTag");
                script.Append("else\r\n");
                script.AddIntegerReturnStatement("0");
                script.Append("end if;\r\n");
                script.Execute(_dexApp.DexToNETProductId);
                // If lIntResult is nonzero, the script returns the type followed by 0, so entry 1
                // is 0 and the exception below is thrown.
                _triggerType = (DexTriggerType)dataHandler.Array[0];
                _triggerTag = dataHandler.Array[1];
                // 'success' = 'tag'
                if (_triggerTag == 0) {
                    throw new Exception("Failed to register form menu trigger.");
                }
            }
            // Registration with the application is reached only after a nonzero tag, so a failed
            // constructor never registers a handler.
            _dexApp.RegisterTriggerHandler(this);
        }

        internal event EventHandler Triggered {
            add {
                _eventHandlers = Delegate.Combine(_eventHandlers, value);
            }
            remove {
                _eventHandlers = Delegate.Remove(_eventHandlers, value);
            }
        }

        bool IFormMenuTriggerHandler.OnFormMenuTrigger(short triggerTagId) {
            // we reject the message since we can't afford the possability of
            // our DICT event handlers doing something unsuspecting while the
            // user is potentialy in the middle of something.
            // Not to mention the fact, we do not actually represent the form window.
            EventArgs e = new EventArgs();
            foreach (EventHandler handler in _eventHandlers.GetInvocationList()) {
                handler.Invoke(this, e);
            }
            return false;
        }
    }
}

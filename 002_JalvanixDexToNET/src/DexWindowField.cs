using System;
using System.Drawing;
using Jalvanix.DexToNET.Handlers;
using System.ComponentModel;
using System.Collections;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// Provides the ability to reference an existing DICT form window field.
    /// </summary>
    public sealed class DexWindowField : DexFieldReference, IDexModifiableField {
        /// <summary>
        /// Owning window; every script and trigger call goes through its form's product and
        /// application.
        /// </summary>
        private DexWindowBase _window;
        /// <summary>
        /// Set only after a successful probe and never reset. A failed probe leaves it false, so an
        /// unreferenceable field runs a failing script on every access.
        /// </summary>
        private bool _isReferenceable = false;
        /// <summary>
        /// ValueChanging subscribers are kept here. The dispatcher only ever holds the single
        /// InternalChangingHandler wrapper, however many subscribers there are.
        /// </summary>
        private CancelEventHandler _valueChangingHandler;

        internal DexWindowField(DexWindowBase window, IDexField baseField) : base(window.Form.Product, baseField) {
            _window = window;
        }

        /// <summary>
        /// Represents a method that will stop the specified focus of the field from changing until field validation is successful.
        /// </summary>
        public event CancelEventHandler Entering {
            // Entering maps to the pre-focus trigger, attached before, so a subscriber can set
            // Cancel.
            add {
                _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value);
            }
            remove {
                _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value);
            }
        }

        /// <summary>
        /// Represents a method that will execute when the specified focus of the field has shifted to the field.
        /// </summary>
        public event EventHandler Entered {
            // Entered uses the same pre-focus trigger, attached after, so it cannot cancel.
            add {
                _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value);
            }
            remove {
                _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value);
            }
        }

        /// <summary>
        /// Represents a method that will put the field into change mode and stop the specified focus of the field from changing until field validation is successful.
        /// </summary>
        public event CancelEventHandler ValueChanging {
            add {
                // The wrapper is registered only when the first subscriber arrives. A non-null
                // delegate always has at least one invocation entry, so this test amounts to a
                // null check.
                if (_valueChangingHandler == null || _valueChangingHandler.GetInvocationList().Length == 0) {
                    // A fresh wrapper delegate is built here and again at removal. Removal still
                    // matches because delegates to the same instance method on the same target
                    // compare equal.
                    _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.Before, new CancelEventHandler(InternalChangingHandler));
                }
                _valueChangingHandler += value;
            }
            remove {
                // The subscriber is removed first, so the wrapper is unregistered only when the
                // last subscriber leaves.
                _valueChangingHandler -= value;
                if (_valueChangingHandler == null || _valueChangingHandler.GetInvocationList().Length == 0) {
                    _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.Before, new CancelEventHandler(InternalChangingHandler));
                }
            }
        }

        /// <summary>
        /// Represents a method that will put the field into change mode.
        /// </summary>
        public event EventHandler ValueChanged {
            add {
                // ValueChanged is the change trigger attached after, registered directly with no
                // wrapper.
                _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.After, value);
            }
            remove {
                _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.After, value);
            }
        }

        /// <summary>
        /// Represents a method that will stop the specified focus of the field from changing until field validation is successful.
        /// </summary>
        public event CancelEventHandler Exiting {
            add {
                // Exiting is the post-focus trigger attached before, so leaving the field can be
                // cancelled.
                _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value);
            }
            remove {
                _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value);
            }
        }

        /// <summary>
        /// Represents a method that will execute when the specified focus of the field has shifted away from the field.
        /// </summary>
        public event EventHandler Exited {
            add {
                // Exited is the post-focus trigger attached after.
                _window.Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value);
            }
            remove {
                _window.Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(_window.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value);
            }
        }

        /// <summary>
        /// Dispatcher entry point that fans out to every ValueChanging subscriber. They share one
        /// CancelEventArgs, so the Cancel value tested afterwards is whatever the last subscriber
        /// left it as.
        /// </summary>
        private void InternalChangingHandler(object sender, System.ComponentModel.CancelEventArgs e) {
            // invoke the registered event handlers
            _valueChangingHandler.Invoke(sender, e);
            // clear out the field if the value change is cancelled
            if (e.Cancel) {
                // A cancelled change clears the field and moves focus out of it.
                Restart();
            }
        }

        /// <summary>
        /// Gets the DICT form window under which the field belongs.
        /// </summary>
        public DexWindowBase Window {
            get {
                return _window;
            }
        }

        /// <summary>
        /// Gets a qualifying string for use within DICT sanscript referencing.
        /// </summary>
        public override string Qualifier {
            get {
                // Appended after a field name to scope it to this window, as " of window "
                // followed by the window's QualifiedName.
                return " of window " + _window.QualifiedName;
            }
        }

        /// <summary>
        /// Gets if the window field is a local field.
        /// </summary>
        public bool IsLocal {
            get {
                // A child component of a local field also counts as local.
                return (_baseField is DexLocalField) || (_baseField.ParentField != null && _baseField.ParentField is DexLocalField);
            }
        }

        /// <summary>
        /// Gets or sets the displayed label text for the field field.
        /// </summary>
        public string Caption {
            get {
                // return bogus value if the window field isn't referenceable
                if(!IsReferenceable) {
                    // An unreferenceable field reads as an empty caption, which callers cannot
                    // tell apart from a real empty caption.
                    return "";
                }
                // One slot, filled by the single string return at the end of the script.
                StringArrayDataHandler dataHandler = new StringArrayDataHandler(1);
                using (DexScript script = Window.Form.Product.Application.CreateScript(dataHandler)) {
                    // "field_getcaption()" only works in the runtime client DICT,
                    // so I make use of an intermediary local variable/return value.
                    script.Locals.Add("lResult", DexPrimitiveDataType.String);
                    script.Append("lResult = Field_GetCaption(" + QualifiedName + ");\r\n");
                    script.AddStringReturnStatement("lResult");
                    script.Execute(_window.Form.Product);
                }
                // Slot 0 holds the value returned by the AddStringReturnStatement call above.
                return dataHandler.Array[0];
            }
            set {
                if(!IsReferenceable) {
                    return;
                }
                using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                    script.Append("Field_SetCaption(" + QualifiedName + ", ");
                    // The caption text goes through the escaping helper; the field's QualifiedName
                    // is inserted as it stands.
                    script.AppendEscapedString(value);
                    script.Append(");");
                    script.Execute(_window.Form.Product);
                }
            }
        }

        /// <summary>
        /// Gets or sets the displayed tool tip text for the field field.
        /// </summary>
        public string ToolTip {
            get {
                // return bogus value if the window field isn't referenceable
                if (!IsReferenceable) {
                    return "";
                }
                // One slot, filled by the single string return at the end of the script.
                StringArrayDataHandler dataHandler = new StringArrayDataHandler(1);
                using (DexScript script = Window.Form.Product.Application.CreateScript(dataHandler)) {
                    // "field_gettooltip()" only works in the runtime client DICT,
                    // so I make use of an intermediary local variable/return value.
                    script.Locals.Add("lResult", DexPrimitiveDataType.String);
                    script.Append("lResult = Field_GetToolTip(" + QualifiedName + ");\r\n");
                    script.AddStringReturnStatement("lResult");
                    script.Execute(_window.Form.Product);
                }
                return dataHandler.Array[0];
            }
            set {
                if (!IsReferenceable) {
                    return;
                }
                using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                    script.Append("Field_SetToolTip(" + QualifiedName + ", ");
                    script.AppendEscapedString(value);
                    script.Append(");");
                    script.Execute(_window.Form.Product);
                }
            }
        }

        /// <summary>
        /// Gets or sets if the field is visible to the user.
        /// </summary>
        public bool Visible {
            get {
                // Every boolean property returns false and ignores writes when the field is
                // unreferenceable.
                return GetBooleanProprety("FIELD_PROP_VISIBLE");
            }
            set {
                SetBooleanProprety("FIELD_PROP_VISIBLE", value);
            }
        }

        /// <summary>
        /// Gets or sets if the field is enabled for user interaction.
        /// </summary>
        public bool Enabled {
            get {
                // The runtime exposes a disabled flag, so both get and set invert. An
                // unreferenceable field therefore reads Enabled as true, because the false
                // fallback is inverted.
                return !GetBooleanProprety("FIELD_PROP_DISABLED");
            }
            set {
                SetBooleanProprety("FIELD_PROP_DISABLED", !value);
            }
        }

        /// <summary>
        /// Gets or sets if the field is locked from user interaction.
        /// </summary>
        public bool Locked {
            get {
                return GetBooleanProprety("FIELD_PROP_LOCKED");
            }
            set {
                SetBooleanProprety("FIELD_PROP_LOCKED", value);
            }
        }

        /// <summary>
        /// Gets if the field is editable.
        /// </summary>
        public bool Editable {
            get {
                return GetBooleanProprety("FIELD_PROP_EDITABLE");
            }
        }

        /// <summary>
        /// Gets if the field has user-interface focus.
        /// </summary>
        public bool Focused {
            get {
                return GetBooleanProprety("FIELD_PROP_FOCUS");
            }
        }

        /// <summary>
        /// Gets or sets if the field can receive user-interface focus.
        /// </summary>
        public bool TabStop {
            get {
                return GetBooleanProprety("FIELD_PROP_TAB_STOP");
            }
            set {
                SetBooleanProprety("FIELD_PROP_TAB_STOP", value);
            }
        }

        /// <summary>
        /// Gets or sets if the field will automatically complete the field's text value.
        /// </summary>
        public bool AutoComplete {
            get {
                return GetBooleanProprety("FIELD_PROP_AUTOCOMPLETE");
            }
            set {
                SetBooleanProprety("FIELD_PROP_AUTOCOMPLETE", value);
            }
        }

        /// <summary>
        /// Gets or sets if the field is the default button in the current form window.
        /// </summary>
        public bool DefaultButton {
            get {
                return GetBooleanProprety("FIELD_PROP_DEFAULT");
            }
            set {
                SetBooleanProprety("FIELD_PROP_DEFAULT", value);
            }
        }

        /// <summary>
        /// Gets or sets if the field is the cancel button in the current form window.
        /// </summary>
        public bool CancelButton {
            get {
                return GetBooleanProprety("FIELD_PROP_CANCEL");
            }
            set {
                SetBooleanProprety("FIELD_PROP_CANCEL", value);
            }
        }

        /// <summary>
        /// Gets or sets if a table hyperspace list window is activated when the user works in an enabled, editable field.
        /// </summary>
        /// <remarks>
        /// Hyperspace fields <b>must</b> contain an editable component.
        /// </remarks>
        public bool Hyperspace {
            get {
                return GetBooleanProprety("FIELD_PROP_HYPERSPACE");
            }
            set {
                SetBooleanProprety("FIELD_PROP_HYPERSPACE", value);
            }
        }

        /// <summary>
        /// Maps FIELD_PROP_REQUIRED. Reads false and ignores writes when unreferenceable.
        /// </summary>
        public bool Required {
            get {
                return GetBooleanProprety("FIELD_PROP_REQUIRED");
            }
            set {
                SetBooleanProprety("FIELD_PROP_REQUIRED", value);
            }
        }

        /// <summary>
        /// Gets or sets the pixel coordinates of the field's upper left corner relative to the upper left corner of the client area of the current form window.
        /// </summary>
        public Point Location {
            get {
                // return bogus value if the window field isn't referenceable
                if (!IsReferenceable) {
                    // (0,0) is also a valid position, so the fallback is indistinguishable from a
                    // field at the origin.
                    return Point.Empty;
                }
                // Two slots, X then Y, in the order of the return statements below. Each is an
                // Int16, so coordinates outside the short range cannot come back.
                Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(2);
                using (DexScript script = Window.Form.Product.Application.CreateScript(dataHandler)) {
                    // "field_getposition()" only works in the runtime client DICT,
                    // so I make use of an intermediary local variable/return value.
                    script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
                    script.Locals.Add("lX", DexPrimitiveDataType.Integer);
                    script.Locals.Add("lY", DexPrimitiveDataType.Integer);
                    script.Append("lResult = Field_GetPosition(" + QualifiedName + ", lX, lY);\r\n");
                    script.AddIntegerReturnStatement("lX");
                    script.AddIntegerReturnStatement("lY");
                    script.Execute(_window.Form.Product);
                }
                return new Point(dataHandler.Array[0], dataHandler.Array[1]);
            }
            set {
                if (!IsReferenceable) {
                    return;
                }
                using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                    // Builds "move field <name> to X, Y;"; the numbers are appended directly.
                    script.Append("move field " + QualifiedName + " to ");
                    script.Append(value.X);
                    script.Append(", ");
                    script.Append(value.Y);
                    script.Append(";");
                    script.Execute(_window.Form.Product);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pixel dimensions of the field relative to the current form window.
        /// </summary>
        public Size Size {
            get {
                // return bogus value if the window field isn't referenceable
                if (!IsReferenceable) {
                    // Size.Empty (0x0) is returned when the field cannot be referenced.
                    return Size.Empty;
                }
                Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(2);
                using (DexScript script = Window.Form.Product.Application.CreateScript(dataHandler)) {
                    // "field_getsize()" only works in the runtime client DICT,
                    // so I make use of an intermediary local variable/return value.
                    script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
                    script.Locals.Add("lX", DexPrimitiveDataType.Integer);
                    script.Locals.Add("lY", DexPrimitiveDataType.Integer);
                    script.Append("lResult = Field_GetSize(" + QualifiedName + ", lX, lY);\r\n");
                    script.AddIntegerReturnStatement("lX");
                    script.AddIntegerReturnStatement("lY");
                    script.Execute(_window.Form.Product);
                }
                // Here lX and lY hold width and height.
                return new Size(dataHandler.Array[0], dataHandler.Array[1]);
            }
            set {
                if (!IsReferenceable) {
                    return;
                }
                using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                    // Builds "resize field <name> to W, H;".
                    script.Append("resize field " + QualifiedName + " to ");
                    script.Append(value.Width);
                    script.Append(", ");
                    script.Append(value.Height);
                    script.Append(";");
                    script.Execute(_window.Form.Product);
                }
            }
        }

        /// <summary>
        /// Provides the ability to reference child field components by their child index.
        /// </summary>
        public new DexModifiableChildField this[int childIndex] {
            get {
                // The cast depends on children being created through CreateChildField below.
                return (DexModifiableChildField)((IDexField)this)[childIndex];
            }
        }
        /// <summary>
        /// Provides the ability to reference child field components by their field component name.
        /// </summary>
        public new DexModifiableChildField this[string componentName] {
            get {
                return (DexModifiableChildField)((IDexField)this)[componentName];
            }
        }

        /// <summary>
        /// Gets or sets the DICT internal (non-percieved) value of a field.
        /// </summary>
        public object Value {
            get {
                // sanity check
                if (DataType.ControlType == DexControlType.RadioButton) {
                    throw new InvalidOperationException("Get value operation invalid for window field with control type \"" + DataType.ControlType.ToString() + "\".");
                }
                // return bogus value if the window field isn't referenceable
                if(!IsReferenceable) {
                    // null is the fallback for an unreferenceable field.
                    return null;
                }
                return DexField.GetValue(this);
            }
            set {
                // sanity check
                if (DataType.ControlType == DexControlType.RadioButton) {
                    throw new InvalidOperationException("Set value operation invalid for window field with control type \"" + DataType.ControlType.ToString() + "\".");
                }
                // return bogus value if the window field isn't referenceable
                if (!IsReferenceable) {
                    return;
                }
                // The radio button check above applies to writes as well.
                DexField.SetValue(this, value);
            }
        }

        /// <summary>
        /// Probes the running client by reading the editable property of this field. Any exception,
        /// of any type, means the field is not referenceable.
        /// </summary>
        internal bool IsReferenceable {
            get {
                if (!_isReferenceable) {
                    // 'Field_GetBooleanProperty()' doesn't raise
                    // exceptions, so I must make use of an intermediary
                    // local variable/return value in order to detect
                    // whether an exception occurs.
                    try {
                        using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                            script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
                            script.Append("lResult = Field_GetBooleanProperty(" + QualifiedName + ", FIELD_PROP_EDITABLE);\r\n");
                            script.Execute(_window.Form.Product);
                        }
                        // Reached only if Execute did not throw.
                        _isReferenceable = true;
                    } catch {
                    }
                }
                return _isReferenceable;
            }
        }

        /// <summary>
        /// Directs the DICT client to move user focus to the current run-time DICT form window field.
        /// </summary>
        public void Focus() {
            using (DexScript script = _window.Form.Product.Application.CreateScript()) {
                script.Append("focus field " + QualifiedName + ";");
                script.Execute(_window.Form.Product);
            }
        }

        /// <summary>
        /// Directs the DICT client to clear and focus out of the current run-time DICT form window field.
        /// </summary>
        public void Restart() {
            using (DexScript script = _window.Form.Product.Application.CreateScript()) {
                // "restart field" names no field, so the form and window defaults must be set
                // first in the same script.
                script.Append("default form to '" + _window.Form.Name + "';\r\n");
                script.Append("default window to '" + _window.Name + "';\r\n");
                script.Append("restart field;");
                script.Execute(_window.Form.Product);
            }
        }

        /// <summary>
        /// Directs the DICT client to clear the current run-time DICT form window field.
        /// </summary>
        public void Clear() {
            // sanity check
            if (DataType.ControlType == DexControlType.RadioButton) {
                // Radio button fields reject Clear, just as they reject Value.
                throw new InvalidOperationException("Clear operation invalid for window field with control type \"" + DataType.ControlType.ToString() + "\".");
            }
            DexField.Clear(this);
        }

        /// <summary>
        /// Directs the DICT client to fill the current run-time DICT form window field with downstream fields.
        /// </summary>
        public void Fill() {
            // sanity check
            if (DataType.ControlType == DexControlType.RadioButton) {
                // Radio button fields reject Fill as well.
                throw new InvalidOperationException("Fill operation invalid for window field with control type \"" + DataType.ControlType.ToString() + "\".");
            }
            DexField.Fill(this);
        }

        /// <summary>
        /// Safely unmaps all event handler methods of the registered event target instance.
        /// </summary>
        /// <param name="eventTarget">The instance where event handling methods are defined.</param>
        public void UnMapEvents(object eventTarget) {
            // manually remove 'ValueChanging' event handlers
            ArrayList removeEvents = new ArrayList();
            // Matching ValueChanging handlers are collected first, then removed through the event
            // accessor. Removing them that way unregisters the dispatcher wrapper once none
            // remain.
            if (_valueChangingHandler != null) {
                foreach (CancelEventHandler handler in _valueChangingHandler.GetInvocationList()) {
                    // Handlers are matched by the instance they were bound to.
                    if (handler.Target != null && handler.Target.Equals(eventTarget)) {
                        removeEvents.Add(handler);
                    }
                }
            }
            foreach (CancelEventHandler handler in removeEvents) {
                ValueChanging -= handler;
            }
            // All other events are registered directly with the dispatcher, so it removes them for
            // this field and target.
            _window.Form.Product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
        }

        /// <summary>
        /// Directs the DICT client exectute the current run-time DICT form window field's "on change" handler.
        /// </summary>
        public void OnChange() {
            using (DexScript script = _window.Form.Product.Application.CreateScript()) {
                // Runs the field's own change script.
                script.Append("run script " + QualifiedName + ";");
                script.Execute(_window.Form.Product);
            }
        }

        /// <summary>
        /// Provides a hash key for the instance of this class.
        /// </summary>
        public override int GetHashCode() {
            return QualifiedName.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is DexWindowField) {
                DexWindowField rType;
                rType = (DexWindowField)obj;
                // Two instances are equal when the field name and the owning window match.
                return this.Name.Equals(rType.Name) && this._window.Equals(rType._window);
            }
            return false;
        }

        /// <summary>
        /// Creates a Child DexField and returns it.
        /// </summary>
        protected override IDexField CreateChildField(IDexField parentField, int childIndex) {
            // Children are modifiable so the two indexers above can cast them.
            return new DexModifiableChildField(parentField, childIndex);
        }

        /// <summary>
        /// Shared reader behind the boolean properties. It returns false without running a script
        /// when the field is unreferenceable.
        /// </summary>
        private bool GetBooleanProprety(string propertyNameConstant) {
            // return bogus value if the window field isn't referenceable
            if (!IsReferenceable) {
                return false;
            }
            BoolArrayDataHandler dataHandler = new BoolArrayDataHandler(1);
            using (DexScript script = Window.Form.Product.Application.CreateScript(dataHandler)) {
                // "field_getbooleanproperty()" only works in the runtime client DICT,
                // so I make use of an intermediary local variable/return value.
                script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
                script.Append("lResult = Field_GetBooleanProperty(" + QualifiedName + ", " + propertyNameConstant + ");\r\n");
                script.AddBooleanReturnStatement("lResult");
                script.Execute(_window.Form.Product);
            }
            return dataHandler.Array[0];
        }

        private void SetBooleanProprety(string propertyNameConstant, bool value) {
            // Writes are silently dropped for an unreferenceable field.
            if (!IsReferenceable) {
                return;
            }
            using (DexScript script = Window.Form.Product.Application.CreateScript()) {
                script.Append("Field_SetBooleanProperty(" + QualifiedName + ", " + propertyNameConstant + ", ");
                script.Append(value);
                script.Append(");");
                script.Execute(_window.Form.Product);
            }
        }
    }
}

using System;
using System.ComponentModel;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a Dexterity form.
	/// </summary>
	public sealed class DexForm : IDexResource
	{
		private DexProduct _product;
		private short _resourceId;
		private string _name;
		private DexWindowCollection _windows;
		private DexScrollingWindowCollection _scrollingWindows;
		private DexFormTableCollection _tables;
		private DexLocalFieldCollection _localFields;
		private DexFormMenuItemCollection _menuItems;

		/// <summary>
		/// formData[0] must be a boxed short and formData[1] a string, otherwise the casts throw
		/// InvalidCastException. An ID below 1, an empty name or "[not found]" in any case throws
		/// ArgumentOutOfRangeException. The collections catch exactly that type to fall back to
		/// another product.
		/// </summary>
		internal DexForm(DexProduct product, object[] formData)
		{
			_product = product;
			_resourceId = (short)formData[0];
			_name = (string)formData[1];

			if (_resourceId < 1 || _name == null || _name.Length == 0 ||
				_name.ToLower().Equals("[not found]"))
			{
				throw new ArgumentOutOfRangeException("formData", "Form not found.");
			}

			// The child collections are created only after validation passes, so a rejected form
			// allocates none.
			_windows = new DexWindowCollection(this);
			_scrollingWindows = new DexScrollingWindowCollection(this);
			_tables = new DexFormTableCollection(this);
			_localFields = new DexLocalFieldCollection(this);
			_menuItems = new DexFormMenuItemCollection(this);
		}

		/// <summary>
		/// Each of these two constructors runs a script against the product before the checks in
		/// the main constructor apply.
		/// </summary>
		internal DexForm(DexProduct product, string name) :
			this(product, GetDexFormData(product, name))
		{
		}

		internal DexForm(DexProduct product, short resourceId) :
			this(product, GetDexFormData(product, resourceId))
		{
		}

		#region Event Declarations

		/// <summary>
		/// Occurs before the form is about to be loaded.
		/// </summary>
		public event CancelEventHandler Loading
		{
			// The four events map onto the focus trigger pairs as follows: Loading is Pre/Before,
			// Loaded is Pre/After, Closing is Post/Before and Closed is Post/After. Remove must
			// pass the same pair as add, or it does not find the handler.
			add
			{
				_product.Application.TriggerDispatcher.AddFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Pre,
					TriggerAttachType.Before,
					value);
			}
			remove
			{
				_product.Application.TriggerDispatcher.RemoveFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Pre,
					TriggerAttachType.Before,
					value);
			}
		}

		/// <summary>
		/// Occurs when the form is loaded.
		/// </summary>
		public event EventHandler Loaded
		{
			add
			{
				_product.Application.TriggerDispatcher.AddFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Pre,
					TriggerAttachType.After,
					value);
			}
			remove
			{
				_product.Application.TriggerDispatcher.RemoveFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Pre,
					TriggerAttachType.After,
					value);
			}
		}

		/// <summary>
		/// Occurs before the form is about to be closed.
		/// </summary>
		public event CancelEventHandler Closing
		{
			add
			{
				_product.Application.TriggerDispatcher.AddFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Post,
					TriggerAttachType.Before,
					value);
			}
			remove
			{
				_product.Application.TriggerDispatcher.RemoveFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Post,
					TriggerAttachType.Before,
					value);
			}
		}

		/// <summary>
		/// Occurs when the form is closed.
		/// </summary>
		public event EventHandler Closed
		{
			add
			{
				_product.Application.TriggerDispatcher.AddFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Post,
					TriggerAttachType.After,
					value);
			}
			remove
			{
				_product.Application.TriggerDispatcher.RemoveFocusEventHandler(
					_product,
					this,
					TriggerFocusType.Post,
					TriggerAttachType.After,
					value);
			}
		}

		#endregion Event Declarations

		#region Public Instance Properties

		/// <summary>
		/// Gets the name of the Dexterity form.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Gets a Dexterity script fragment that qualifies the form's name.
		/// </summary>
		public string QualifiedName
		{
			get
			{
				// The name is wrapped in single quotes for use in script text, with no escaping.
				// For example, Customer Maintenance becomes 'Customer Maintenance'.
				return "'" + _name + "'";
			}
		}

		/// <summary>
		/// Gets the resource ID of the Dexterity form.
		/// </summary>
		public short ResourceId
		{
			get
			{
				return _resourceId;
			}
		}

		/// <summary>
		/// Gets the resource type (Dexterity form).
		/// </summary>
		public DexResourceType ResourceType
		{
			get
			{
				return DexResourceType.Form;
			}
		}

		/// <summary>
		/// Gets the Dexterity product that owns this form.
		/// </summary>
		public DexProduct Product
		{
			get
			{
				return _product;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the Dexterity form is currently open.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				// A script runs on every access, and nothing is cached, so the result reflects the
				// current state.
				ArrayDataHandler handler = new ArrayDataHandler((short)1);
				
				using (DexScript script = _product.Application.CreateScript(handler))
				{
					script.AddBooleanReturnStatement("isopen(form " + this.QualifiedName + ")");
					script.Execute(_product);
				}

				return handler.GetBoolean(0);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the Dexterity form contains unsaved edits.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				BoolArrayDataHandler handler = new BoolArrayDataHandler((short)1);
				
				using (DexScript script = _product.Application.CreateScript(handler))
				{
					script.AddBooleanReturnStatement("changed(form " + this.QualifiedName + ")");
					script.Execute(_product);
				}

				return handler.Array[0];
			}
			set
			{
				using (DexScript script = this.Product.Application.CreateScript())
				{
					// true forces the form into the changed state, and false discards its change
					// flag.
					if (value)
					{
						script.Append("force changes form " + this.QualifiedName + ";");
					}
					else
					{
						script.Append("clear changes form " + this.QualifiedName + ";");
					}

					script.Execute(_product);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this is a DexToNET container form.
		/// </summary>
		public bool IsDexToNETContainer
		{
			get
			{
				string name = this.Name;
				// The length test runs first, so Substring(0, 12) never sees a name shorter than
				// 12 characters. Each prefix is 12 characters, which leaves exactly 3 after it.
				// For example, D2N_Windows_ plus 3 more characters passes only when the form
				// belongs to the DexToNET product. Prefix comparison ignores case.
				return name.Length == 15 &&
					((this.Product == this.Product.Application.DexToNETProduct &&
					string.Compare(name.Substring(0, 12), "D2N_Windows_", true) == 0) ||
					(this.Product.Id == 3023 &&
					string.Compare(name.Substring(0, 12), "EBS_Windows_", true) == 0));
			}
		}

		/// <summary>
		/// Gets the collection of Dexterity windows on the form.
		/// </summary>
		public DexWindowCollection Windows
		{
			get
			{
				return _windows;
			}
		}

		/// <summary>
		/// Gets the collection of Dexterity scrolling windows on the form.
		/// </summary>
		public DexScrollingWindowCollection ScrollingWindows
		{
			get
			{
				return _scrollingWindows;
			}
		}

		/// <summary>
		/// Gets the collection of Dexterity tables on the form.
		/// </summary>
		public DexFormTableCollection Tables
		{
			get
			{
				return _tables;
			}
		}

		/// <summary>
		/// Gets the collection of menu items on the Extras menu.
		/// </summary>
		public DexFormMenuItemCollection MenuItems
		{
			get
			{
				return _menuItems;
			}
		}

		#endregion Public Instance Properties

		#region Public Instance Methods

		/// <summary>
		/// Opens the Dexterity form.
		/// </summary>
		public void Open()
		{
			using (DexScript script = this.Product.Application.CreateScript())
			{
				script.Append("open form " + this.QualifiedName + ";");
				script.Execute(_product);
			}
		}

		/// <summary>
		/// Closes the form, if open, and then reopens it.
		/// </summary>
		public void ReOpen()
		{
			using (DexScript script = this.Product.Application.CreateScript())
			{
				// The close is guarded by isopen, so calling this on a form that is not open just
				// opens it.
				script.Append("if isopen(form " + this.QualifiedName + ") then\r\n");
				script.Append("close form " + this.QualifiedName + ";");
				script.Append("end if;\r\n");
				script.Append("open form " + this.QualifiedName + ";");
				script.Execute(_product);
			}
		}

		/// <summary>
		/// Closes the Dexterity form.
		/// </summary>
		public void Close()
		{
			using (DexScript script = this.Product.Application.CreateScript())
			{
				script.Append("close form " + this.QualifiedName + ";");
				script.Execute(_product);
			}
		}

		/// <summary>
		/// Removes all event handlers registered for a particular event target. This
		/// will also unregister triggers for all fields as well as for source and
		/// destination array conversions and all scrolling window columns and
		/// available options.
		/// </summary>
		/// <param name="eventTarget">The object that is associated with the
		/// event handlers that are to be removed, as passed to one of the IDexResource.Map
		/// methods.</param>
		public void UnMapEvents(object eventTarget)
		{
			// Form-level handlers are removed first, then the handlers of each window in Windows
			// and in ScrollingWindows.
			Product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);

			foreach (DexWindow window in Windows)
			{
				window.UnMapEvents(eventTarget);
			}
			foreach (DexScrollingWindow window in ScrollingWindows)
			{
				window.UnMapEvents(eventTarget);
			}
		}

		/// <summary>
		/// Gets the name of the Dexterity form.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Gets the unique hash code, the resource ID.
		/// </summary>
		public override int GetHashCode()
		{
			// Equal forms share a resource ID, so this agrees with Equals. Forms from different
			// products with the same ID share a hash code, and Equals tells them apart by product.
			return _resourceId;
		}

		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare with this instance.</param>
		/// <returns>true if the parameter is a DexForm object and it represents the same resource, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is DexForm)
			{
				DexForm dexForm = (DexForm)obj;
				// QualifiedName comparison is ordinal and case-sensitive.
				return _product.Equals(dexForm._product) &&
					this.QualifiedName.Equals(dexForm.QualifiedName);
			}

			return false;
		}
		
		#endregion Public Instance Methods

		#region Internal Instance Properties

		internal DexLocalFieldCollection LocalFields
		{
			get
			{
				return _localFields;
			}
		}
		
		#endregion Internal Instance Properties

		#region Internal Instance Methods

		/// <summary>
		/// Lists the window names by driving the Script Explorer form. The script closes and
		/// reopens it to start from a known state, selects "All" in the series list and runs that
		/// field's script, then selects this form and runs that field's script so the window list
		/// fills. It reads the list with countitems and itemname, which are 1-based. The script
		/// runs in product 1 while holding the application lock.
		/// </summary>
		internal void EnumerateWindows()
		{
			DexApplication dexApp = this.Product.Application;
			StringArrayDataHandler stringHandler = new StringArrayDataHandler();
			BoolArrayDataHandler boolHandler;
			string[] windowNames;
			bool[] windowIsScrolling;
			int nonScrollingCount;
			int scrollingCount;

			using (DexScript script = dexApp.CreateScript(stringHandler))
			{
				script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
				script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);

				script.Append("system 5737, " + _product.IdString + ";\r\n");
				script.Append("close form 'Script Explorer';\r\n");
				script.Append("open form 'Script Explorer';\r\n");
				script.Append("'Form Series DDL' of window 'Script Explorer' ");
				script.Append("of form 'Script Explorer' = finditem(");
				script.Append("'Form Series DDL' of window 'Script Explorer' ");
				script.Append("of form 'Script Explorer', \"All\");\r\n");
				script.Append("run script 'Form Series DDL' of window ");
				script.Append("'Script Explorer' of form 'Script Explorer';\r\n");
				script.Append("'(L) FormNames' of window 'Script Explorer' of form ");
				script.Append("'Script Explorer' = finditem('(L) FormNames' ");
				script.Append("of window 'Script Explorer' of form 'Script Explorer', ");
				script.Append(DexApplication.EscapeString(this.Name) + ");\r\n");
				script.Append("run script '(L) FormNames' of window ");
				script.Append("'Script Explorer' of form 'Script Explorer';\r\n");
				script.Append("lCount = countitems('(L) WindowNames' of window ");
				script.Append("'Script Explorer' of form 'Script Explorer');\r\n");
				script.AddIntegerReturnStatement("lCount");
				script.Append("for lIndex = 1 to lCount do\r\n");
				script.AddStringReturnStatement("itemname('(L) WindowNames' of window 'Script Explorer' of form 'Script Explorer', lIndex)");
				script.Append("end for;\r\n");

				using (dexApp.Lock())
				{
					script.Execute(1);
				}
			}

			windowNames = stringHandler.Array;

			// Filling with empty arrays still marks both collections as filled when a form has no
			// windows.
			if (windowNames.Length == 0)
			{
				this.Windows.Fill(new DexWindow[0]);
				this.ScrollingWindows.Fill(new DexScrollingWindow[0]);
				return;
			}

			// One boolean comes back per name, so boolHandler.Array lines up index for index with
			// windowNames.
			boolHandler = new BoolArrayDataHandler((short)(windowNames.Length));

			using (DexScript script = dexApp.CreateScript(boolHandler))
			{
				script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
				// Names are passed in a 1-based string array, each escaped. Element i + 1 holds
				// windowNames[i].
				script.Locals.Add("lNames", DexPrimitiveDataType.String, windowNames.Length);
				script.Locals.Add("lIsScrolling", DexPrimitiveDataType.Boolean);
				script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
				script.Locals.Add("lTag", DexPrimitiveDataType.Integer);
				script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);

				for (int i=0; i<windowNames.Length; i++)
				{
					script.Append("lNames[" + System.Convert.ToString(i + 1) + "] = " + DexApplication.EscapeString(windowNames[i]) + ";\r\n");
				}

				script.Append("for lIndex = 1 to " + System.Convert.ToString(windowNames.Length) + " do\r\n");
				// A window counts as scrolling when registering a fill-focus trigger on it returns
				// SY_NOERR. That trigger is unregistered at once, so the probe leaves no
				// registration behind.
				script.Append("lIntResult = Trigger_RegisterFocusByName(" + _product.IdString + ", \"window '\" + lNames[lIndex] + \"' of form " + this.QualifiedName + "\", TRIGGER_FOCUS_FILL, TRIGGER_AFTER_ORIGINAL, script Trigger_Focus, lTag);\r\n");
				script.Append("if lIntResult = SY_NOERR then\r\n");
				script.Append("lIsScrolling = true;\r\n");
				script.Append("lBoolResult = Trigger_Unregister(lTag);\r\n");
				script.Append("else\r\n");
				script.Append("lIsScrolling = false;\r\n");
				script.Append("end if;");
				script.AddBooleanReturnStatement("lIsScrolling");
				script.Append("end for;\r\n");
				script.Execute(dexApp.DexToNETProduct);
			}

			windowIsScrolling = boolHandler.Array;
			nonScrollingCount = 0;
			scrollingCount = 0;

			// This counting pass sizes the two arrays exactly before they are filled.
			for (int i=0; i<windowIsScrolling.Length; i++)
			{
				if (!windowIsScrolling[i])
					nonScrollingCount++;
				else scrollingCount++;
			}
			
			DexWindow[] windows = new DexWindow[nonScrollingCount];
			DexScrollingWindow[] scrollingWindows = new DexScrollingWindow[scrollingCount];
			int windowCount = 0;
			int scrollingWindowCount = 0;

			// Within each array, windows keep the order Script Explorer listed them in.
			for (int i = 0; i<windowNames.Length; i++)
			{
				if (!windowIsScrolling[i])
				{
					windows[windowCount] = new DexWindow(this, new object[] { windowNames[i] });
					windowCount++;
				}
				else
				{
					scrollingWindows[scrollingWindowCount] = new DexScrollingWindow(this, new object[] { windowNames[i] });
					scrollingWindowCount++;
				}
			}

			this.Windows.Fill(windows);
			this.ScrollingWindows.Fill(scrollingWindows);
		}
		
		#endregion Internal Instance Methods

		#region Private Static Methods

		/// <summary>
		/// Returns the single row [resourceId, name]. The constructor's checks decide whether the
		/// row names a real form.
		/// </summary>
		private static object[] GetDexFormData(DexProduct product, string formName)
		{
			MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

			using (DexScript script = product.Application.CreateScript(handler))
			{
				script.AddIntegerReturnStatement("1");
				script.Append("lFormName = ");
				script.Append(DexApplication.EscapeString(formName));
				script.Append(";\r\n");
				script.Append("lResourceId = Resource_GetID(");
				script.Append(product.IdString);
				script.Append(", ");
				script.Append(2); // Form Type
				script.Append(", lFormName);\r\n");
				AppendCommonDataReturnLogic(script);
				script.Execute(product);
			}

			return handler.DataRows[0];
		}

		private static object[] GetDexFormData(DexProduct product, short resourceId)
		{
			MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

			using (DexScript script = product.Application.CreateScript(handler))
			{
				script.AddIntegerReturnStatement("1");
				script.Append("lResourceId = ");
				script.Append(resourceId);
				script.Append(";\r\n");
				script.Append("lFormName = ");
				script.Append("Resource_GetResourceName(");
				script.Append(product.IdString);
				script.Append(", ");
				script.Append(2); // Form Type
				script.Append(", lResourceId);\r\n");
				AppendCommonDataReturnLogic(script);
				script.Execute(product);
			}

			return handler.DataRows[0];
		}

		#endregion Private Static Methods

		#region Internal Static Methods

		/// <summary>
		/// Declares lResourceId and lFormName and returns them as one row. Callers must assign
		/// these exact local names. The row order, ID then name, is what the constructor reads.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexScript script)
		{
			script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
			script.Locals.Add("lFormName", DexPrimitiveDataType.String);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lFormName");
		}

		#endregion Internal Static Methods
	}
}

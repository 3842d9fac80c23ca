using System;
using System.Drawing;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Super class for classes within Dexterity that are collections such as scrolling windows and Dexterity windows
	/// </summary>
	public abstract class DexWindowBase : IDexResource
	{
		private DexForm _form;
		private string _name;
        private DexWindowFieldCollection _fields;

		/// <summary>	
		/// Returns true if this window is a scrolling window.
		/// </summary>	
		public abstract bool IsScrollingWindow				
		{
			get;
		}
        		
		/// <summary>
		/// Returns true if the window is open.
		/// </summary>
		public virtual bool IsOpen
		{
			get
			{
				BoolArrayDataHandler dataHandler = new BoolArrayDataHandler(1);
				using( DexScript script = this._form.Product.Application.CreateScript(dataHandler) )
				{
					script.AddBooleanReturnStatement( "isopen(window " + this.QualifiedName + ")" );
					script.Execute( this._form.Product );
				}
				return dataHandler.Array[0];
			}
		}
		
		/// <summary>
		/// Gets or sets whether the window has changes.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				BoolArrayDataHandler dataHandler = new BoolArrayDataHandler(1);
				using( DexScript script = this._form.Product.Application.CreateScript(dataHandler) )
				{
					script.AddBooleanReturnStatement( "changed(window " + this.QualifiedName + ")" );
					script.Execute( this.Form.Product );
				}
				return dataHandler.Array[0];
			}
			set
			{
				using( DexScript script = this._form.Product.Application.CreateScript() )
				{
					if( value )
						script.Append( "force changes window " + this.QualifiedName + ";" );
					else
						script.Append( "clear changes window " + this.QualifiedName + ";" );
					script.Execute( this._form.Product );
				}
			}
		}

		/// <summary>
		/// Gets a reference to the Dexterity field that currently has focus.
		/// </summary>
		public DexWindowField ActiveField
		{
			get
			{
				int index;
				Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(1);
				DexScript script = Form.Product.Application.CreateScript( dataHandler );
				try
				{
					int countToTest = 0;
					script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
					// Checks field focus in batches of up to 25 fields per script, stopping at the
					// first field that has focus. For example, 60 eligible fields need at most 3
					// runs: 25, 25 and 10.
					for( index=0; index < Fields.Count; index++ )
					{
						DexWindowField field = this.Fields[index];
						// Skips fields that cannot be referenced and radio buttons, presumably
						// because the focus property cannot be queried on them.
						if( field.IsReferenceable && field.DataType.ControlType != DexControlType.RadioButton )
						{
							if( countToTest == 0 )
								script.Append( "while true do\r\n" );
							script.Append( "if Field_GetBooleanProperty(" + Fields[index].QualifiedName + ", FIELD_PROP_FOCUS) then\r\nlIndex = " + Convert.ToString(index) + ";\r\nexit while;\r\nend if;\r\n");
							countToTest++;
						}
						// Ends and runs the current batch once it is full or the last field is
						// reached. A batch with no tests is not run.
						if( countToTest == 25 || (index == Fields.Count - 1 && countToTest > 0) )
						{
							script.Append("lIndex = -1;\r\nexit while;\r\n");
							script.Append("end while;\r\n");
							script.AddIntegerReturnStatement( "lIndex" );							
							script.Execute( this.Form.Product );
							// The index returned is the position in the whole Fields collection,
							// not within the batch.
							if( dataHandler.Array[0] >= 0 )
								return Fields[dataHandler.Array[0]];
							else
							{
								// Resets the script body and results so the next batch starts
								// clean. The declared local stays in place.
								script.ClearBody();
								dataHandler.Reset();
								countToTest = 0;
							}
						}
					}		
				}
				finally
				{
					script.Dispose();
				}
				// Returns null when there are no fields or no eligible field has focus.
				return null;
			}
		}//ActiveField

		/// <summary>
		/// Returns the Dexterity window ordinal within its container.
		/// </summary>
		/// <exception cref="NotSupportedException">Thrown whenever ResourceId is accessed on a DexWindow.</exception> 
		public short ResourceId
		{
            get
            {
                throw new NotSupportedException("ResourceId property is currently not supported for Dexterity windows.");
            }
		}//ResourceId

		/// <summary>
		/// Returns <see cref="DexResourceType"/>.<see cref="DexResourceType.Window"/>
		/// </summary>
		public DexResourceType ResourceType
		{
			get
			{
				return DexResourceType.Window;
			}

		}//ResourceType

		/// <summary>
		/// Retrieves a reference to the parent Form object.
		/// </summary>
		public DexForm Form
		{
			get
			{
				return _form;
			}

		}//Form

		/// <summary>
		/// Returns the name of the DexWindow.
		/// </summary>
		public string Name
		{
			get{ return this._name; }
		}//Name

		/// <summary>
		/// Retrieves the qualified name of this object which is required to generate
		/// certain dexterity commands.
		/// </summary>
		/// <value>
		/// String - The qualified name of this object.
		/// </value>
		public string QualifiedName
		{
			// Example: for a window Main in a form whose qualified name is F, this gives "'Main'
			// of form F".
			get{ return "'" + _name + "' of form " + _form.QualifiedName; }
		}//QualifiedName
		
		/// <summary>
		/// Returns a reference to the collection of <see cref="DexWindowField"/> objects.
		/// </summary>
        public DexWindowFieldCollection Fields
		{
			get{ return _fields; }
		}//Fields

		/// <summary>
		/// Compels a Dexterity window to immediately relinquish field-level focus.
		/// </summary>
		public void PullFocus()
		{
			using( DexScript script = _form.Product.Application.CreateScript() )
			{
				script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
				script.Append("lBoolResult = Window_PullFocus(window ");
				script.Append(this.QualifiedName);
				script.Append(");");
				script.Execute( _form.Product );
			}
		}//PullFocus

		/// <summary>
		/// Unmaps event handlers to this window that were mapped to the given target.
		/// </summary>
		/// <param name="eventTarget">The object that was mapped as an event target.</param>
		public abstract void UnMapEvents(object eventTarget);
        
        /// <summary>
		/// Adds Null event handlers for this field's events so these events fire even before creating or opening a window.
		/// </summary>
		public abstract void MonitorEvents();

		/// <summary>
		/// Removes Null event handlers for this field's events and all event handlers that have been mapped to this field.
		/// </summary>
		public abstract void UnMonitorEvents();

		#region Protected Functions
		internal DexWindowBase(DexForm form, object[] windowData)
		{
			_form = form;
			// The first element of the window data must be the name as a string.
			_name = (string)windowData[0];
			this._fields = new DexWindowFieldCollection( this );
		}

		/// <see cref="DexWindow.Location"/>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception>
		protected System.Drawing.Point GetLocation()
		{
			if( !IsOpen ) 
				throw new InvalidOperationException("Location cannot be accessed because window is not open.");

			// The host returns integers as Int16, so coordinates outside the Int16 range cannot
			// come back.
			Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(2);
			using( DexScript script = Form.Product.Application.CreateScript(dataHandler) )
			{
				script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
				script.Locals.Add("lX", DexPrimitiveDataType.Integer);
				script.Locals.Add("lY", DexPrimitiveDataType.Integer);
				script.Append("lResult = Window_GetPosition(window "+QualifiedName+", lX, lY);\r\n");
				script.AddIntegerReturnStatement("lX");
				script.AddIntegerReturnStatement("lY");
				script.Execute( Form.Product );
			}
			return new Point(dataHandler.Array[0], dataHandler.Array[1]);
		}//GetLocation

		/// <see cref="DexWindow.Location"/>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception>
		protected void SetLocation(System.Drawing.Point value)
		{
			if( !IsOpen ) 
				throw new InvalidOperationException("Location cannot be set because window is not open.");

			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				script.Append("move window "+QualifiedName+" to ");
				script.Append(value.X);
				script.Append(", ");
				script.Append(value.Y);
				script.Append(";");
				script.Execute( Form.Product );
			}
		}//SetLocation

		/// <see cref="DexWindow.ClientSize"/>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception>
		protected System.Drawing.Size GetSize()
		{
			if( !IsOpen )
				throw new InvalidOperationException("Size cannot be accessed because window is not open.");
			// Gets the working area size through the host script, unlike DexWindow.Size, which
			// reads the outer native bounds.
			Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(2);
			using( DexScript script = _form.Product.Application.CreateScript(dataHandler) )
			{
				script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
				script.Locals.Add("lX", DexPrimitiveDataType.Integer);
				script.Locals.Add("lY", DexPrimitiveDataType.Integer);
				script.Append("lResult = Window_GetSize(window ");
				script.Append( QualifiedName );
				script.Append(", lX, lY);\r\n");
				script.AddIntegerReturnStatement( "lX" );
				script.AddIntegerReturnStatement( "lY" );
				script.Execute( _form.Product );
			}
			return new Size(dataHandler.Array[0], dataHandler.Array[1]);
		}

		/// <see cref="DexWindow.ClientSize"/>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception>
		protected void SetSize( System.Drawing.Size value )
		{
			if( !IsOpen )
				throw new InvalidOperationException("Size cannot be set because window is not open.");
			using( DexScript script = _form.Product.Application.CreateScript() )
			{
				script.Append("resize window "+QualifiedName+" to ");
				script.Append(value.Width);
				script.Append(", ");
				script.Append(value.Height);
				script.Append(";");
				script.Execute( _form.Product );
			}
		}

		/// <summary>
		/// Returns the name of the Window.
		/// </summary>
		public override string ToString()
		{
			return this._name;
		}//ToString

		/// <summary>
		/// Retrieves the hashcode of this object for hash table usage.
		/// </summary>
		public override int GetHashCode()
		{
			// Includes the product id, so windows with the same name in different products get
			// different hashes. Equals compares the form instead, and that form comparison may
			// already cover the product.
			return (_form.Product.IdString + this.QualifiedName).GetHashCode();
		}//GetHashCode
		
		/// <summary>
		/// Returns true if the object is equal to this object.
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			if( obj is DexWindowBase )
			{
				DexWindowBase _tempWindow = (DexWindowBase) obj;
				return _name.Equals( _tempWindow._name ) && _form.Equals( _tempWindow._form );
			}
			return false;
		}//Equals
		#endregion 
		
	}//DexWindowBase
}//Namespace Jalvanix.DexToNET

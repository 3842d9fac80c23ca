using System;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// Provides the ability to reference a run-time DICT form table.
    /// </summary>
    public sealed class DexFormTable : DexTableReference {
        private DexForm _form;

        /// <summary>
        /// A table is tied to one form; null is rejected.
        /// </summary>
        internal DexFormTable(DexForm form, DexTable baseTable) : base(baseTable) {
            if (form == null) {
                throw new ArgumentNullException("form");
            }
            _form = form;
        }

        /// <summary>
        /// Represents a method that will receive execute prior to read access to a table in a DICT form.
        /// </summary>
        public event DatabaseEventHandler Read {
            add {
                // Every event registers this table, its form and one operation with the
                // dispatcher. Read maps to a read without a lock.
                _form.Product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, _form, DexTableOperations.ReadWithoutLock, value);
            }
            remove {
                _form.Product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, _form, DexTableOperations.ReadWithoutLock, value);
            }
        }

        /// <summary>
        /// Represents a method that will receive execute prior to read access to a table in a DICT form while obtaining a write lock on the table.
        /// </summary>
        public event DatabaseEventHandler ReadLock {
            add {
                // ReadLock maps to a read that takes a lock.
                _form.Product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, _form, DexTableOperations.ReadWithLock, value);
            }
            remove {
                _form.Product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, _form, DexTableOperations.ReadWithLock, value);
            }
        }

        /// <summary>
        /// Represents a method that will receive execute prior to a DICT form's ability to add a record the file.
        /// </summary>
        public event DatabaseEventHandler Add {
            add {
                _form.Product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, _form, DexTableOperations.Add, value);
            }
            remove {
                _form.Product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, _form, DexTableOperations.Add, value);
            }
        }

        /// <summary>
        /// Represents a method that will receive execute prior to a DICT form's ability to update the file.
        /// </summary>
        public event DatabaseEventHandler Update {
            add {
                _form.Product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, _form, DexTableOperations.Update, value);
            }
            remove {
                _form.Product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, _form, DexTableOperations.Update, value);
            }
        }

        /// <summary>
        /// Represents a method that will receive execute prior to a DICT form's ability to delete a record the file.
        /// </summary>
        public event DatabaseEventHandler Delete {
            add {
                _form.Product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, _form, DexTableOperations.Delete, value);
            }
            remove {
                _form.Product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, _form, DexTableOperations.Delete, value);
            }
        }

        /// <summary>
        /// Gets the form this instance is associated with.
        /// </summary>
        public DexForm Form {
            get {
                return _form;
            }
        }

        /// <summary>
        /// Safely unmaps all event handler methods of the registered event target instance.
        /// </summary>
        /// <param name="eventTarget">The instance where event handling methods are defined.</param>
        public void UnMapEvents(object eventTarget) {
            // Removes every handler on this table whose target is eventTarget.
            _form.Product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Provides a hash key for the instance of this class.
        /// </summary>
        public override int GetHashCode() {
            // Tables from different forms with the same resource id share a hash; Equals then
            // tells them apart by form.
            return ResourceId;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is DexFormTable) {
                DexFormTable rTable = (DexFormTable)obj;
                // Two instances are equal when the table name and the form match.
                return this.Name.Equals(rTable.Name) && this._form.Equals(rTable._form);
            }
            return false;
        }
    }
}

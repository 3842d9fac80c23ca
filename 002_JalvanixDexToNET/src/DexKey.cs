using System;
using System.CodeDom;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// Provides the ability to reference a Database Team Modeling Tools table key.
    /// </summary>
    public sealed class DexKey {
        private DexTable _table;
        private DexKeyFieldCollection _fields;
        private string _name;
        private short _number;

        internal DexKey(DexTable table, string name, short number) {
            _table = table;
            _name = name;
            _number = number;
            // The field collection is created eagerly and bound to this key.
            _fields = new DexKeyFieldCollection(this);
        }

        /// <summary>
        /// Gets the name of the key.
        /// </summary>
        public string Name {
            get {
                return _name;
            }
        }

        /// <summary>
        /// Gets a qualifying string for use within DICT sanscript referencing.
        /// </summary>
        public string QualifiedName {
            get {
                // Wraps the name in single quotes; for example Key1 becomes 'Key1'.
                return "'" + Name + "'";
            }
        }

        /// <summary>
        /// Gets the table the key belongs to.
        /// </summary>
        public DexTable Table {
            get {
                return _table;
            }
        }

        /// <summary>
        /// Gets the number of the key.
        /// </summary>
        public short Number {
            get {
                return _number;
            }
        }

        /// <summary>
        /// Gets a collection of object representing the key's fields.
        /// </summary>
        public DexKeyFieldCollection Fields {
            get {
                return _fields;
            }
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
            // Hashes the table's qualified name joined with the key name.
            return (_table.QualifiedName + _name).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is DexKey) {
                DexKey rKey = (DexKey)obj;
                // Two keys are equal only when name, number and table all match.
                return this._name.Equals(rKey._name) && this._number == rKey._number && this._table.Equals(rKey._table);
            }
            return false;
        }
    }
}

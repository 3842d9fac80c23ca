using System;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// An application exception representing a sanscript exception.
    /// </summary>
    [Serializable]
    public class SanscriptException : System.ApplicationException {
        /// <summary>
        /// These keys must match between GetObjectData and the serialization constructor.
        /// </summary>
        private const string KEY_SANSCRIPT = "SANSCRIPT";
        private const string KEY_CLASS = "EXCLASS";
        private const string KEY_SUBCLASS = "EXSUBCLASS";
        private string _sanscript;
        private int _class;
        private int _subClass;

        /// <summary>
        /// Class and SubClass stay 0 when the runtime did not report them.
        /// </summary>
        internal SanscriptException(string sanscript) {
            _sanscript = sanscript;
            _class = 0;
            _subClass = 0;
        }

        internal SanscriptException(string sanscript, string message) : base(message) {
            _sanscript = sanscript;
            _class = 0;
            _subClass = 0;
        }

        /// <summary>
        /// Serialization constructor for the <see cref="SanscriptException"/> class.
        /// </summary>
        /// <param name="info">Serialiation info.</param>
        /// <param name="context">Serialiation context.</param>
        public SanscriptException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
            // SerializationInfo throws SerializationException if any of these keys is missing from
            // the stream.
            _sanscript = info.GetString(KEY_SANSCRIPT);
            _class = info.GetInt32(KEY_CLASS);
            _subClass = info.GetInt32(KEY_SUBCLASS);
        }

        internal SanscriptException(string sanscript, string message, int exceptionClass, int exceptionSubClass) : base(message) {
            _sanscript = sanscript;
            _class = exceptionClass;
            _subClass = exceptionSubClass;
        }

        internal SanscriptException(string sanscript, string message, System.Exception innerException) : base(message, innerException) {
            _sanscript = sanscript;
            _class = 0;
            _subClass = 0;
        }

        internal SanscriptException(string sanscript, string message, int exceptionClass, int exceptionSubClass, System.Exception innerException) : base(message, innerException) {
            _sanscript = sanscript;
            _class = exceptionClass;
            _subClass = exceptionSubClass;
        }

        /// <summary>
        /// Gets the sanscript code that generated the exception.
        /// </summary>
        public string Sanscript {
            get {
                return _sanscript;
            }
        }

        /// <summary>
        /// Gets the general reason of the exception, as reported by the DICT/Sanscript API.
        /// </summary>
        public int Class {
            // 0 when the exception was created without a runtime class.
            get {
                return _class;
            }
        }

        /// <summary>
        /// Gets the specific reason of the exception, as reported by the DICT/Sanscript API.
        /// </summary>
        public int SubClass {
            // 0 when the exception was created without a runtime subclass.
            get {
                return _subClass;
            }
        }

        /// <summary>
        /// Serializes the exception.
        /// </summary>
        /// <param name="info">Serialiation info.</param>
        /// <param name="context">Serialiation context.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            // The base call first stores message and inner exception; the three extra fields
            // follow.
            base.GetObjectData(info, context);
            info.AddValue(KEY_SANSCRIPT, _sanscript);
            info.AddValue(KEY_CLASS, _class);
            info.AddValue(KEY_SUBCLASS, _subClass);
        }
    }
}

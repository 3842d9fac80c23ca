using System;
using System.IO;
using System.Windows.Forms;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Write-only stream that buffers bytes and sends each full buffer to the database store as one
    /// numbered, Base64-encoded chunk through a generated script. Reading, seeking and length are
    /// not supported.
    /// </summary>
    public class DbStorageOutputStream : Stream
    {
        /// <summary>
        /// Chunk size in bytes. A full buffer of 23800 bytes encodes to 31734 Base64 characters,
        /// which become 127 literal segments of 250 characters each in the script.
        /// </summary>
        private byte[] _buffer = new byte[23800];
        private DbStorage _dbStorage;
        private DbStorageScope _scope;
        private string _storeType;
        private string _storeId;
        private int _bufferPos;
        private int _chunkSequence;

        internal DbStorageOutputStream(DbStorage dbStorage, DbStorageScope storageScope, Guid storeType, Guid storeId)
            : base()
        {
            if (dbStorage == null)
            {
                throw new ArgumentNullException("dbStorage");
            }
            // UserClass and User are flags that must not be combined. Either one alone, or
            // neither, is accepted.
            if ((storageScope & DbStorageScope.UserClass) == DbStorageScope.UserClass &&
                (storageScope & DbStorageScope.User) == DbStorageScope.User)
            {
                throw new ArgumentException("Invalid storage scope.", "storageScope");
            }
            if (storeType == Guid.Empty)
            {
                throw new ArgumentException("Parameter value cannot be empty.", "storeType");
            }
            if (storeId == Guid.Empty)
            {
                throw new ArgumentException("Parameter value cannot be empty.", "storeId");
            }
            _dbStorage = dbStorage;
            _scope = storageScope;
            // The GUIDs are kept as 32 hex digits without dashes, the form passed to the script.
            // StoreType and StoreId parse them back into Guid values.
            _storeType = storeType.ToString().Replace("-", "");
            _storeId = storeId.ToString().Replace("-", "");
        }
        public DbStorageScope Scope
        {
            get
            {
                return _scope;
            }
        }
        public Guid StoreType
        {
            get
            {
                return new Guid(_storeType);
            }
        }
        public Guid StoreId
        {
            get
            {
                return new Guid(_storeId);
            }
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return _buffer != null;
            }
        }
        /// <summary>
        /// Nothing is sent here. Only a full buffer or Close writes a chunk, so a partial chunk
        /// stays buffered until the stream is closed.
        /// </summary>
        public override void Flush()
        {
        }
        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (_buffer == null)
            {
                throw new ObjectDisposedException(null, "Cannot write to a closed stream.");
            }
            // Negative offset and count are not checked here. They fail later, in Array.Copy.
            if (offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if (count > (buffer.Length - offset))
            {
                throw new ArgumentOutOfRangeException("count");     
            }
            // The capacity check runs once per call, before any copying. A single large write can
            // therefore carry the sequence past Int16.MaxValue within this call.
            if (_chunkSequence > Int16.MaxValue)
            {
                throw new IOException("DbStorage write error: Database store has reached maximum capacity.");
            }
            while (count > 0)
            {
                int temp;
                // Copies at most the space left in the buffer, then flushes when the buffer is
                // full. A 50000-byte write into an empty buffer gives chunks of 23800 and 23800,
                // and leaves 2400 bytes buffered.
                if (count < (_buffer.Length - _bufferPos))
                {
                    temp = count;
                }
                else
                {
                    temp = (_buffer.Length - _bufferPos);
                }
                Array.Copy(buffer, offset, _buffer, _bufferPos, temp);
                _bufferPos += temp;
                offset += temp;
                count -= temp;
                if (_bufferPos == _buffer.Length)
                {
                    InternalFlush();
                }
            }
        }
        /// <summary>
        /// Flushes the final partial chunk before closing. An empty buffer sends nothing. A closed
        /// stream takes no more writes.
        /// </summary>
        public override void Close()
        {
            InternalFlush();
            _buffer = null;
            base.Close();
        }
        /// <summary>
        /// Sends the buffered bytes as chunk number _chunkSequence. The buffer position and
        /// sequence are advanced only after the script reports success, so a failed write leaves
        /// the same data and number in place.
        /// </summary>
        private void InternalFlush()
        {
            if (_bufferPos == 0)
            {
                return;
            }
            Int16ArrayDataHandler arrayHandler = new Int16ArrayDataHandler(1);
            using (DexScript script = _dbStorage.DexApplication.CreateScript(arrayHandler))
            {
                script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);
                script.Locals.Add("lData", DexPrimitiveDataType.Text);
                script.Append("lData = lData + \"");
                string encoded = Convert.ToBase64String(_buffer, 0, _bufferPos);
                for (int i = 0; i < encoded.Length; i++)
                {
                    // Breaks the Base64 literal into 250-character string pieces joined with +.
                    // Index 0 also matches, so the script opens with an empty "" piece.
                    if (i % 250 == 0)
                    {
                        script.Append("\"\r\n+ \"");
                    }
                    script.Append(encoded[i]);
                }
                script.Append("\";\r\n");
                script.Append("lIntResult = D2N_DbStoreWrite(\"");
                script.Append(_storeType);
                script.Append("\", \"");
                script.Append(_storeId);
                script.Append("\", ");
                // The scope is passed to the script as its Int16 value.
                script.Append((Int16)_scope);
                script.Append(", ");
                script.Append(_chunkSequence);
                script.Append(", lData);");
                script.AddIntegerReturnStatement("lIntResult");
                script.Execute(_dbStorage.DexApplication.DexToNETProduct);
            }
            // The script returns 0 on success. Any other value is read as a DexTableError and
            // raised as an IOException.
            if (arrayHandler.Array[0] != 0)
            {
                throw new IOException("DbStorage write error: " +
                    ((DexTableError)arrayHandler.Array[0]).ToString());
            }
            _bufferPos = 0;
            _chunkSequence++;
        }
    }
}

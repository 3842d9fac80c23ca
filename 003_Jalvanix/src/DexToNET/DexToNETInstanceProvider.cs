using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Finds this runtime's instance by an empty id or by its instance id as a string.
    /// </summary>
    [Guid("42515542-1f0f-4579-a0de-1bad28089217")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETInstanceProvider : IDexToNETInstanceProvider
    {
        private DexToNETInstance _instance;

        internal DexToNETInstanceProvider(DexToNETInstance instance)
        {
            _instance = instance;
        }

        public IDexToNETInstance GetInstance(string id)
        {
            if (string.IsNullOrEmpty(id) || id == _instance.GetInstanceId().ToString())
                return _instance;
            return null;
        }
    }
}

// Stand-in for the client's COM helpers that the document trackers call. COM is not here: no
// ProgID is registered (Type.GetTypeFromProgID gives null), so GetRunningObjectTable finds no
// running object and throws the COMException a missing running object gives (MK_E_UNAVAILABLE);
// where a ProgID is registered it asks the system for the running object. Wrap hands back a
// dynamic view of what it is handed that reads its members by reflection.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public abstract partial class DocumentRetreiverBase
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>The running instance registered under the ProgID.</summary>
        protected static object GetRunningObjectTable(string progId)
        {
            var type = Type.GetTypeFromProgID(progId);
            if (type == null)
                throw new COMException($"No running object is registered for {progId}.", MK_E_UNAVAILABLE);
            var clsid = type.GUID;
            GetActiveObject(ref clsid, IntPtr.Zero, out var instance);
            return instance;
        }

        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic Wrap(object target) => new ReflectionDynamicWrapper(target);

        private sealed class ReflectionDynamicWrapper : DynamicObject
        {
            private readonly object _target;

            public ReflectionDynamicWrapper(object target) => _target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = _target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, _target, null);
                return true;
            }
        }
    }
}

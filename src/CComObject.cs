using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Zalvalin.Basics {

    /// <summary>
    /// CComObject class, wrapper for a COM object
    /// </summary>
    public class CComObject : IDisposable {

        #region Properties

        private readonly Type mType;

        private object mComObject;

        /// <summary>
        /// True, if a COM object is held
        /// </summary>
        public bool Succeeded {
            get { return mComObject != null; }
        }

        /// <summary>
        /// The wrapped COM object
        /// </summary>
        public object ComObject {
            get { return mComObject; }
        }

        /// <summary>
        /// Type of the wrapped COM object
        /// </summary>
        public Type ObjectType {
            get { return mType; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="progid"></param>
        /// <param name="bTryGet"></param>
        public CComObject(string progid, bool bTryGet) {
            // With an unknown ProgID this returns null, and the creation below then fails with
            // InvalidOperationException.
            mType = Type.GetTypeFromProgID(progid);
            if(bTryGet) {
                try {
                    // An object that cannot be fetched is ignored here; the code falls back to
                    // creating a new instance.
                    mComObject = Marshal.GetActiveObject(progid);
                }
                catch {
                    mComObject = null;
                }
            }
            if(mComObject == null) {
                try {
                    mComObject = Activator.CreateInstance(mType);
                }
                catch(Exception ex) {
                    throw new InvalidOperationException("Fehler beim Erzeugen des COM-Objekts mit der ProgID: " + progid + " aufgetreten!", ex);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clsid"></param>
        public CComObject(Guid clsid) {
            // The Type may come back without a registered class; any creation failure is wrapped
            // with the CLSID in the message.
            mType = Type.GetTypeFromCLSID(clsid);
            try {
                mComObject = Activator.CreateInstance(mType);
            }
            catch(Exception ex) {
                throw new InvalidOperationException("Fehler beim Erzeugen des COM-Objekts mit der GUID: " + clsid + " aufgetreten!", ex);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="comobj"></param>
        public CComObject(object comobj) {
            mComObject = comobj;
            // comobj must not be null; GetType on null throws NullReferenceException.
            mType = comobj.GetType();
        }

        /// <summary>
        /// Releases the reference to the COM object
        /// </summary>
        public void Dispose() {
            // Only the managed reference is dropped; Marshal.ReleaseComObject is not called, so
            // the COM object is freed only when the runtime collects it. Later member calls pass a
            // null target.
            mComObject = null;
        }

        /// <summary>
        /// Invoke
        /// </summary>
        /// <param name="method"></param>
        /// <param name="prms"></param>
        /// <returns></returns>
        public object Invoke(string method, params object[] prms) {
            // Late-bound call by name; the number and order of prms must match the COM method.
            return mType.InvokeMember(method, BindingFlags.InvokeMethod, null, mComObject, prms);
        }

        /// <summary>
        /// InvokeComObject
        /// </summary>
        /// <param name="method"></param>
        /// <param name="prms"></param>
        /// <returns></returns>
        public CComObject InvokeComObject(string method, params object[] prms) {
            object obj = Invoke(method, prms);
            // The result must not be null, or the wrapping constructor throws.
            return new CComObject(obj);
        }

        /// <summary>
        /// GetProp
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public object GetProp(string prop) {
            return mType.InvokeMember(prop, BindingFlags.GetProperty, null, mComObject, null);
        }

        /// <summary>
        /// GetProp
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="prms"></param>
        /// <returns></returns>
        public object GetProp(string prop, params object[] prms) {
            return mType.InvokeMember(prop, BindingFlags.Instance | BindingFlags.GetProperty, null, mComObject, prms);
        }

        /// <summary>
        /// GetInt
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public int GetInt(string prop) {
            object value = mType.InvokeMember(prop, BindingFlags.GetProperty, null, mComObject, null);
            // Convert.ToInt32 returns 0 for a null value and throws for values that cannot be
            // converted.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// GetBool
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public bool GetBool(string prop) {
            object value = mType.InvokeMember(prop, BindingFlags.GetProperty, null, mComObject, null);
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// GetString
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public string GetString(string prop) {
            object value = mType.InvokeMember(prop, BindingFlags.GetProperty, null, mComObject, null);
            // Non-string values, and null, give null instead of throwing.
            return value as string;
        }

        /// <summary>
        /// GetDate
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public DateTime GetDate(string prop) {
            object value = mType.InvokeMember(prop, BindingFlags.GetProperty, null, mComObject, null);
            // A null value gives DateTime.MinValue.
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// GetComObject
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public CComObject GetComObject(string prop) {
            object obj = GetProp(prop);
            return new CComObject(obj);
        }

        /// <summary>
        /// SetProp
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="value"></param>
        public void SetProp(string prop, object value) {
            // The value is passed as a single argument, so indexed properties cannot be set with
            // this method.
            mType.InvokeMember(prop, BindingFlags.SetProperty, null, mComObject, new[] { value });
        }

        #endregion

    }
}

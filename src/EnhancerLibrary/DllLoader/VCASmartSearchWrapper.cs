/*
 * Wraps one native smart-search context from libvcawrapper.dll behind a managed, disposable class.
 * The constructor creates the context, and its handle is stored in m_libCtx. Every SetCriteria and
 * CheckRule method then passes that same handle to the native library. There are four checker
 * kinds (intrusion, line crossing, loitering, smart motion), each with a SetCriteria and a
 * CheckRule call. Criteria structs go in by ref, and CheckRule takes a metadata string and fills a
 * SearchResultData. A nonzero native return code becomes false; only a return of 0 counts as
 * success. Dispose, or the finalizer, hands the handle back to the native release call once.
 */
using System;
using System.Runtime.InteropServices;

namespace EnhancerLibrary.DllLoader
{
    internal class VCASmartSearchWrapper : IDisposable
    {
        #region DLL API

        /// <summary>
        /// Every entry point below binds to this module name. The runtime loads the DLL on the
        /// first call to any of them, so a missing DLL shows up as an exception at that call, not
        /// when the class loads.
        /// </summary>
        private const string MODULE_LIBVCAWRAPPER = "libvcawrapper.dll";

        /// <summary>
        /// Takes a pointer to the handle so the native side can write the new context into the
        /// caller's variable.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int LibvcaWrapper_SmartSearch_Initial(IntPtr* phContext);

        /// <summary>
        /// Also takes a pointer to the handle, so the native side can reach the caller's variable
        /// while releasing.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int LibvcaWrapper_SmartSearch_Release(IntPtr* phContext);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_IntrusionCheckerSetCriteria(IntPtr hContext, ref IntrusionCriteria criteria);

        /// <summary>
        /// The bool flag crosses as an int (1 or 0). The result struct is passed by ref for the
        /// native code to fill.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_IntrusionCheckerCheckRule(IntPtr hContext, string strMetadata, int straight, ref SearchResultData result);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_LineCrossingCheckerSetCriteria(IntPtr hContext, ref LineCrossingCriteria criteria);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_LineCrossingCheckerCheckRule(IntPtr hContext, string strMetadata, int straight, ref SearchResultData result);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_LoiteringCheckerSetCriteria(IntPtr hContext, ref LoiteringCriteria criteria);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_LoiteringCheckerCheckRule(IntPtr hContext, string strMetadata, int straight, ref SearchResultData result);

        /// <summary>
        /// Smart motion is the only checker whose criteria call takes a second struct.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_SmartMotionCheckerSetCriteria(IntPtr hContext, ref MotionCriteria criteria, ref SpeedOption speedOption);

        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        static extern int LibvcaWrapper_SmartSearch_SmartMotionCheckerCheckRule(IntPtr hContext, string strMetadata, int straight, ref SearchResultData result);

        #endregion

        /// <summary>
        /// The native context handle owned by this instance. It stays IntPtr.Zero until Initial
        /// writes it.
        /// </summary>
        IntPtr m_libCtx = IntPtr.Zero;
        /// <summary>
        /// Set after the first Dispose pass, so the native release runs at most once per instance.
        /// </summary>
        private bool m_bDisposed = false;
        public VCASmartSearchWrapper()
        {
            try
            {
                Initial();
            }
            catch (Exception exp) { throw exp; }
        }

        /// <summary>
        /// Any nonzero code makes this throw, so the constructor fails and the caller never gets an
        /// instance.
        /// </summary>
        private unsafe void Initial()
        {
            try
            {
                int iRes;
                // fixed pins the field's address, so the GC cannot move this object while native
                // code writes through the pointer.
                fixed (IntPtr* pObj = &m_libCtx)
                {
                    iRes = (LibvcaWrapper_SmartSearch_Initial(pObj));
                }
                if (iRes != 0) { throw new ArgumentNullException("Fail to initiate vca SmartSearch."); }
            }
            catch (Exception exp) { throw exp; }

        }
        /// <summary>
        /// Passes true like the public Dispose, so the native context is released on the finalizer
        /// path too, if Dispose was never called.
        /// </summary>
        ~VCASmartSearchWrapper()
        {         
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
            // The context is already released, so the finalizer is taken off the queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both callers pass true, so the first call on either path reaches the native release.
        /// </summary>
        private unsafe void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (bDisposing)
                {
                    // The handle is pinned again for the same reason as in Initial.
                    fixed (IntPtr* pObj = &m_libCtx)
                    {
                        int iRes = (LibvcaWrapper_SmartSearch_Release(pObj));
                    }
                }
                m_bDisposed = true;
            }
        }

        /// <summary>
        /// criteria is a by-value copy, so the ref passed to native code cannot change the caller's
        /// struct.
        /// </summary>
        public bool IntrusionCheckerSetCriteria(IntrusionCriteria criteria)
        {
            int iRes = LibvcaWrapper_SmartSearch_IntrusionCheckerSetCriteria(m_libCtx, ref criteria);
            if (iRes != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert.ToInt32 maps true to 1 and false to 0 before the call. Only a native return of 0
        /// gives true.
        /// </summary>
        public bool IntrusionCheckerCheckRule(string strMetadata, bool straight, ref SearchResultData result)
        {
            int iRes = LibvcaWrapper_SmartSearch_IntrusionCheckerCheckRule(m_libCtx, strMetadata, Convert.ToInt32(straight), ref result);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Same pattern as the intrusion checker: criteria is a local copy, and any nonzero code
        /// gives false.
        /// </summary>
        public bool LineCrossingCheckerSetCriteria(LineCrossingCriteria criteria)
        {
            int iRes = LibvcaWrapper_SmartSearch_LineCrossingCheckerSetCriteria(m_libCtx, ref criteria);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Same as IntrusionCheckerCheckRule, but calls the line-crossing entry point with the
        /// shared context.
        /// </summary>
        public bool LineCrossingCheckerCheckRule(string strMetadata, bool straight, ref SearchResultData result)
        {
            int iRes = LibvcaWrapper_SmartSearch_LineCrossingCheckerCheckRule(m_libCtx, strMetadata, Convert.ToInt32(straight), ref result);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Loitering criteria are passed as a local copy by ref, and any nonzero code gives false.
        /// </summary>
        public bool LoiteringCheckerSetCriteria(LoiteringCriteria criteria)
        {
            int iRes = LibvcaWrapper_SmartSearch_LoiteringCheckerSetCriteria(m_libCtx, ref criteria);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Same flag conversion and result handling as the other CheckRule methods.
        /// </summary>
        public bool LoiteringCheckerCheckRule(string strMetadata, bool straight, ref SearchResultData result)
        {
            int iRes = LibvcaWrapper_SmartSearch_LoiteringCheckerCheckRule(m_libCtx, strMetadata, Convert.ToInt32(straight), ref result);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Both structs are by-value copies, so changes the native side makes through the refs stay
        /// local.
        /// </summary>
        public bool SmartMotionCheckerSetCriteria(MotionCriteria criteria, SpeedOption speedOption)
        {
            int iRes = LibvcaWrapper_SmartSearch_SmartMotionCheckerSetCriteria(m_libCtx, ref criteria, ref speedOption);
            if (iRes != 0) { return false; }
            return true;
        }

        /// <summary>
        /// Uses the same handle as SmartMotionCheckerSetCriteria and fills result by ref.
        /// </summary>
        public bool SmartMotionCheckerCheckRule(string strMetadata, bool straight, ref SearchResultData result)
        {
            int iRes = LibvcaWrapper_SmartSearch_SmartMotionCheckerCheckRule(m_libCtx, strMetadata, Convert.ToInt32(straight), ref result);
            if (iRes != 0) { return false; }
            return true;
        }
    }
}

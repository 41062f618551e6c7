/*
 * Wraps a native window that displays agxSDK simulations, holding its pointer and ownership flag
 * and disposing them exactly as GraphicsNode does. The parameterless constructor creates and owns
 * a new native window, while wrappers built from an existing pointer follow the cMemoryOwn
 * argument. Simulations are attached with setActiveSimulation and detached with removeSimulation.
 * Visuals for rigid bodies and geometries come back as GraphicsNode wrappers that never own the
 * native node, so disposing them does not delete it.
 */
namespace agxOSG
{
    public class GraphicsWindow : agx.CSBase, System.IDisposable
    {
        private System.Runtime.InteropServices.HandleRef swigCPtr;
        protected bool swigCMemOwn;

        public GraphicsWindow(System.IntPtr cPtr, bool cMemoryOwn) : base(false)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public static System.Runtime.InteropServices.HandleRef getCPtr(GraphicsWindow obj)
        {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
        }

        public static System.Runtime.InteropServices.HandleRef swigRelease(GraphicsWindow obj)
        {
            if (obj == null)
                return new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);

            if (!obj.swigCMemOwn)
                throw new System.ApplicationException("Cannot release ownership as memory is not owned");

            System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
            obj.swigCMemOwn = false;
            // Dispose runs with ownership already off, so it neither deletes nor unreferences the
            // native window.
            obj.Dispose();
            return ptr;
        }

        ~GraphicsWindow()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                // Referenced classes drop a reference through unreference(); others are deleted
                // through delete_GraphicsWindow, in both cases only while owned and non-null.
                if (isReferencedClass())
                {
                    if (swigCMemOwn && swigCPtr.Handle != System.IntPtr.Zero)
                    {
                        swigCMemOwn = false;
                        try
                        {
                            unreference();
                        }
                        catch (System.AccessViolationException)
                        {
                        }
                    }
                }
                else if (swigCMemOwn && swigCPtr.Handle != System.IntPtr.Zero)
                {
                    swigCMemOwn = false;
                    agxOSGSWIGPINVOKE.delete_GraphicsWindow(swigCPtr);
                }
            }
        }

        private static void checkPendingException()
        {
            if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending)
                throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The native window is created first and handed to the main constructor with ownership
        /// true, so disposing this wrapper frees it; pending errors are checked after construction.
        /// </summary>
        public GraphicsWindow() : this(agxOSGSWIGPINVOKE.new_GraphicsWindow(), true)
        {
            checkPendingException();
        }

        /// <summary>
        /// disabledFunctions is a plain int, so a WindowFunctionDisable value has to be cast to
        /// pass it here.
        /// </summary>
        public bool init(long handle, int disabledFunctions)
        {
            bool result = agxOSGSWIGPINVOKE.GraphicsWindow_init__SWIG_0(swigCPtr, handle, disabledFunctions);
            checkPendingException();
            return result;
        }

		public bool init(long handle)
		{
			bool result = agxOSGSWIGPINVOKE.GraphicsWindow_init__SWIG_1(swigCPtr, handle);
			checkPendingException();
			return result;
		}

		public void frame()
		{
			agxOSGSWIGPINVOKE.GraphicsWindow_frame(swigCPtr);
			checkPendingException();
		}

		public void setActiveSimulation(agxSDK.Simulation simulation)
		{
			// A null simulation reaches the native call as a zero pointer through getCPtr.
			agxOSGSWIGPINVOKE.GraphicsWindow_setActiveSimulation(swigCPtr, agxSDK.Simulation.getCPtr(simulation));
			checkPendingException();
		}

		public agxSDK.Simulation getActiveSimulation()
		{
			System.IntPtr cPtr = agxOSGSWIGPINVOKE.GraphicsWindow_getActiveSimulation(swigCPtr);
			// A zero pointer yields null; otherwise a new non-owning Simulation wrapper is built
			// on every call, so two calls give distinct C# objects for one native simulation.
			agxSDK.Simulation simulation = (cPtr == System.IntPtr.Zero) ? null : new agxSDK.Simulation(cPtr, false);
			checkPendingException();
			return simulation;
		}

		public void removeSimulation(agxSDK.Simulation simulation)
		{
			agxOSGSWIGPINVOKE.GraphicsWindow_removeSimulation(swigCPtr, agxSDK.Simulation.getCPtr(simulation));
			checkPendingException();
		}

		public void fitSceneIntoView()
		{
			agxOSGSWIGPINVOKE.GraphicsWindow_fitSceneIntoView(swigCPtr);
			checkPendingException();
		}

		public GraphicsNode getVisual(agx.RigidBody rb)
		{
			System.IntPtr cPtr = agxOSGSWIGPINVOKE.GraphicsWindow_getVisual__SWIG_0(swigCPtr, agx.RigidBody.getCPtr(rb));
			// A zero pointer from the native side yields null; any other result is wrapped with
			// ownership false, so Dispose on the returned node never deletes it.
			GraphicsNode node = (cPtr == System.IntPtr.Zero) ? null : new GraphicsNode(cPtr, false);
			checkPendingException();
			return node;
		}

		public GraphicsNode getOrCreateVisual(agx.RigidBody rb)
		{
			System.IntPtr cPtr = agxOSGSWIGPINVOKE.GraphicsWindow_getOrCreateVisual__SWIG_0(swigCPtr, agx.RigidBody.getCPtr(rb));
			// Wrapped the same way as getVisual; null comes back only when the native call returns
			// a zero pointer.
			GraphicsNode node = (cPtr == System.IntPtr.Zero) ? null : new GraphicsNode(cPtr, false);
			checkPendingException();
			return node;
		}

		public GraphicsNode getVisual(agxCollide.Geometry geometry)
		{
			System.IntPtr cPtr = agxOSGSWIGPINVOKE.GraphicsWindow_getVisual__SWIG_1(swigCPtr, agxCollide.Geometry.getCPtr(geometry));
			// The Geometry overload calls a separate native entry point but wraps its result
			// identically.
			GraphicsNode node = (cPtr == System.IntPtr.Zero) ? null : new GraphicsNode(cPtr, false);
			checkPendingException();
			return node;
		}

        public GraphicsNode getOrCreateVisual(agxCollide.Geometry geometry)
        {
            System.IntPtr cPtr = agxOSGSWIGPINVOKE.GraphicsWindow_getOrCreateVisual__SWIG_1(swigCPtr, agxCollide.Geometry.getCPtr(geometry));
            // Like the rigid-body overload, a zero pointer gives null and any node is returned
            // without ownership.
            GraphicsNode node = (cPtr == System.IntPtr.Zero) ? null : new GraphicsNode(cPtr, false);
            checkPendingException();
            return node;
        }

        /// <summary>
        /// NONE is 0 and FULLSCREEN is 1; being nested, the enum is referenced as
        /// GraphicsWindow.WindowFunctionDisable.
        /// </summary>
        public enum WindowFunctionDisable : int
        {
            NONE = 0,
            FULLSCREEN = 1,
        }
    }
}

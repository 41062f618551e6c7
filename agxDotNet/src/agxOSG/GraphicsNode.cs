/*
 * Wraps a native graphics node behind a HandleRef and forwards texture and material settings to
 * native functions in agxOSGSWIGPINVOKE. Every setter passes the stored pointer and then calls
 * checkPendingException, so an error recorded during the native call surfaces as a managed
 * exception. Only a wrapper whose swigCMemOwn is true frees the native node, either through
 * unreference() or delete_GraphicsNode.
 */
namespace agxOSG
{
    public class GraphicsNode : agx.CSBase, System.IDisposable
	{
		private System.Runtime.InteropServices.HandleRef swigCPtr;
		/// <summary>
		/// True while this wrapper must free the native node; Dispose and swigRelease clear it, so
		/// this wrapper frees the node at most once.
		/// </summary>
		protected bool swigCMemOwn;

		public GraphicsNode(System.IntPtr cPtr, bool cMemoryOwn) : base(false)
		{
			swigCMemOwn = cMemoryOwn;
			// HandleRef keeps this wrapper reachable during each native call that receives
			// swigCPtr, so the finalizer cannot run mid-call.
			swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
		}

		public static System.Runtime.InteropServices.HandleRef getCPtr(GraphicsNode obj)
		{
			// A null wrapper maps to a zero pointer, so null can be passed straight to native
			// functions.
			return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
		}

		public static System.Runtime.InteropServices.HandleRef swigRelease(GraphicsNode obj)
		{
			if (obj == null)
				return new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero);

			if (!obj.swigCMemOwn)
				throw new System.ApplicationException("Cannot release ownership as memory is not owned");

			// Ownership is cleared before Dispose, so Dispose leaves the native node alive and the
			// caller takes over freeing it.
			System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
			obj.swigCMemOwn = false;
			obj.Dispose();
			return ptr;
		}

		~GraphicsNode()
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
			// The lock serializes an explicit Dispose with the finalizer; since ownership is
			// cleared before freeing, a repeated call skips both branches.
			lock (this)
			{
				// For referenced classes the native node is released through unreference() instead
				// of delete, and an AccessViolationException from that call is ignored.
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
					agxOSGSWIGPINVOKE.delete_GraphicsNode(swigCPtr);
				}
			}
		}

		private static void checkPendingException()
		{
			if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending)
				throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
		}

		public bool setTexture(string imagePath, bool repeat, TextureMode textureMode, float scaleX, float scaleY)
		{
			// The path is sent as UTF-8 bytes and the mode as its int value; the native result is
			// returned only after any pending error has been thrown.
			bool result = agxOSGSWIGPINVOKE.GraphicsNode_setTexture__SWIG_0(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(imagePath), repeat, (int)textureMode, scaleX, scaleY);
			checkPendingException();
			return result;
		}

        /// <summary>
        /// Each shorter overload calls its own native entry point with fewer arguments.
        /// </summary>
        public bool setTexture(string imagePath, bool repeat, TextureMode textureMode, float scaleX)
        {
			bool result = agxOSGSWIGPINVOKE.GraphicsNode_setTexture__SWIG_1(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(imagePath), repeat, (int)textureMode, scaleX);
			checkPendingException();
			return result;
        }

		public bool setTexture(string imagePath, bool repeat, TextureMode textureMode)
		{
			bool result = agxOSGSWIGPINVOKE.GraphicsNode_setTexture__SWIG_2(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(imagePath), repeat, (int)textureMode);
			checkPendingException();
			return result;
		}

		public bool setTexture(string imagePath, bool repeat)
		{
			bool result = agxOSGSWIGPINVOKE.GraphicsNode_setTexture__SWIG_3(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(imagePath), repeat);
			checkPendingException();
			return result;
		}

        public bool setTexture(string imagePath)
        {
			bool result = agxOSGSWIGPINVOKE.GraphicsNode_setTexture__SWIG_4(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(imagePath));
			checkPendingException();
			return result;
        }

		public void setSpecularColor(agx.Vec4f color)
		{
			agxOSGSWIGPINVOKE.GraphicsNode_setSpecularColor(swigCPtr, color);
			checkPendingException();
		}

		public void setShininess(float shininess)
		{
			agxOSGSWIGPINVOKE.GraphicsNode_setShininess(swigCPtr, shininess);
			checkPendingException();
		}

		public void setAmbientColor(agx.Vec4f color)
		{
			agxOSGSWIGPINVOKE.GraphicsNode_setAmbientColor(swigCPtr, color);
			checkPendingException();
		}

		public void setAlpha(float alpha)
		{
			agxOSGSWIGPINVOKE.GraphicsNode_setAlpha(swigCPtr, alpha);
			checkPendingException();
		}

		public void setDiffuseColor(agx.Vec4f color)
		{
			agxOSGSWIGPINVOKE.GraphicsNode_setDiffuseColor(swigCPtr, color);
			checkPendingException();
		}
    }
}
